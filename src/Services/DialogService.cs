/*
 * Builds small modal WPF windows in code for details, text input, confirmation, messages and list
 * selection. Create makes the shared themed window and picks its owner, and AddActions appends the
 * cancel and accept buttons. Each method fills a StackPanel before showing it with ShowDialog.
 * Prompt, Confirm and Choose read their result from DialogResult, which is set to true only by
 * their accept callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using music.Models;

namespace music.Services;

public static class DialogService
{
    /// <summary>
    /// Lays out one two-column grid per property, with a fixed 128-pixel label column and a
    /// wrapping value column, inside a scrollable panel.
    /// </summary>
    public static void ShowAudioDetails(Track track)
    {
        var audio = track.Audio;
        var panel = new StackPanel { Width = 460 };
        panel.Children.Add(new TextBlock { Text = track.Title, FontSize = 22, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
        panel.Children.Add(new TextBlock { Text = track.Artist, Margin = new Thickness(0, 0, 0, 22), TextWrapping = TextWrapping.Wrap });
        // A year of 0 and blank strings are shown as a placeholder; gains use a format with
        // separate positive, negative and zero sections, so 1.5 shows as "+1.50 dB", -3.2 as
        // "-3.20 dB" and 0 as "0.00 dB".
        var rows = new[]
        {
            ("专辑", track.Album), ("专辑艺术家", Empty(audio.AlbumArtist)), ("年份", audio.Year == 0 ? "未知" : audio.Year.ToString()),
            ("流派", Empty(audio.Genres)), ("时长", track.DurationText), ("文件格式", track.Format), ("音频编码", Empty(audio.Codec)),
            ("采样率", audio.SampleRateText), ("位深", audio.BitDepthText), ("声道", audio.ChannelsText), ("比特率", audio.BitrateText),
            ("文件大小", audio.SizeText), ("音质", audio.LosslessText), ("歌曲 ReplayGain", audio.TrackGain is { } trackGain ? $"{trackGain:+0.00;-0.00;0.00} dB" : "无标签"),
            ("专辑 ReplayGain", audio.AlbumGain is { } albumGain ? $"{albumGain:+0.00;-0.00;0.00} dB" : "无标签"), ("完整路径", track.FilePath)
        };
        foreach (var row in rows)
        {
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(128) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var label = new TextBlock { Text = row.Item1 };
            label.SetResourceReference(TextBlock.ForegroundProperty, "SecondaryBrush");
            var value = new TextBlock { Text = row.Item2, TextWrapping = TextWrapping.Wrap };
            Grid.SetColumn(value, 1);
            grid.Children.Add(label);
            grid.Children.Add(value);
            panel.Children.Add(grid);
        }
        var scroll = new StackPanel();
        // The scroll height is capped at 65% of the work area but never below 260; a 1040-pixel
        // work area gives 676.
        scroll.Children.Add(new ScrollViewer { Content = panel, MaxHeight = Math.Max(260, SystemParameters.WorkArea.Height * 0.65), VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        var dialog = Create("歌曲详细信息", scroll);
        var close = new Button { Content = "关闭", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 20, 0, 0), IsDefault = true };
        close.Click += (_, _) => dialog.Close();
        // The close button goes in the outer panel, outside the ScrollViewer, so it stays visible
        // while the details scroll.
        scroll.Children.Add(close);
        dialog.ShowDialog();
    }

    /// <summary>
    /// Substitutes a placeholder text for null, empty or whitespace values.
    /// </summary>
    static string Empty(string value) => string.IsNullOrWhiteSpace(value) ? "未知" : value;

    public static string? Prompt(string title, string label, string initial = "")
    {
        var input = new TextBox { Text = initial, MinWidth = 300, Margin = new Thickness(0, 14, 0, 20) };
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = label, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(input);
        var dialog = Create(title, panel);
        // Accept does nothing while the box is blank, so the window stays open; setting
        // DialogResult on a modal window closes it.
        AddActions(dialog, panel, "确定", () => { if (!string.IsNullOrWhiteSpace(input.Text)) dialog.DialogResult = true; });
        // Focusing and selecting on Loaded lets the user replace the initial text by typing at
        // once.
        dialog.Loaded += (_, _) => { input.Focus(); input.SelectAll(); };
        // Cancel or closing the window returns null; an accepted value is returned trimmed.
        return dialog.ShowDialog() == true ? input.Text.Trim() : null;
    }

    public static bool Confirm(string title, string text)
    {
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 24) });
        var dialog = Create(title, panel);
        // Only the accept button yields true; cancel and the close box both yield false.
        AddActions(dialog, panel, "确定", () => dialog.DialogResult = true);
        return dialog.ShowDialog() == true;
    }

    public static void Information(string title, string text)
    {
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 24) });
        var dialog = Create(title, panel);
        // With no cancel button, this close button is the only action and returns nothing.
        var button = new Button { Content = "关闭", IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };
        button.Click += (_, _) => dialog.Close();
        panel.Children.Add(button);
        dialog.ShowDialog();
    }

    public static T? Choose<T>(string title, IEnumerable<T> choices, string displayPath) where T : class
    {
        var panel = new StackPanel();
        var list = new ListBox { ItemsSource = choices, DisplayMemberPath = displayPath, MinHeight = 180, MaxHeight = 360, Margin = new Thickness(0, 0, 0, 20) };
        panel.Children.Add(list);
        var dialog = Create(title, panel);
        // Accept is ignored until an item is selected, so a true result always comes with a
        // selection; the as cast still returns null for a selection that is not a T.
        AddActions(dialog, panel, "确定", () => { if (list.SelectedItem is not null) dialog.DialogResult = true; });
        return dialog.ShowDialog() == true ? list.SelectedItem as T : null;
    }

    static Window Create(string title, FrameworkElement content)
    {
        // Prefers whichever application window is active, so a dialog opened from another dialog
        // stacks on it, and falls back to the main window.
        var owner = System.Windows.Application.Current.Windows.Cast<Window>().FirstOrDefault(w => w.IsActive) ?? System.Windows.Application.Current.MainWindow;
        var dialog = new Window
        {
            Title = title, SizeToContent = SizeToContent.WidthAndHeight, MinWidth = 360, MaxWidth = 560, ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = owner?.IsVisible == true ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            FontFamily = new FontFamily("Segoe UI, Microsoft YaHei UI"), FontSize = 14, Content = new Border { Child = content, Padding = new Thickness(28) },
            ShowInTaskbar = false
        };
        // WPF throws when Owner is set to a window that has not been shown, so an invisible owner
        // is skipped and the dialog is centred on the screen instead.
        if (owner?.IsVisible == true) dialog.Owner = owner;
        // Resource references rather than fixed brushes let the dialog follow theme brush changes
        // while it is open.
        dialog.SetResourceReference(Control.BackgroundProperty, "SurfaceBrush");
        dialog.SetResourceReference(Control.ForegroundProperty, "TextBrush");
        return dialog;
    }

    /// <summary>
    /// Cancel uses IsCancel, so Escape closes with a false result; the accept button uses
    /// IsDefault, so Enter runs the accept callback.
    /// </summary>
    static void AddActions(Window dialog, Panel panel, string acceptLabel, Action accept)
    {
        var actions = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        var cancel = new Button { Content = "取消", IsCancel = true, Margin = new Thickness(0, 0, 10, 0) };
        // FindResource throws if the PrimaryButton style is missing from application resources.
        var ok = new Button { Content = acceptLabel, IsDefault = true, Style = (Style)System.Windows.Application.Current.FindResource("PrimaryButton") };
        ok.Click += (_, _) => accept();
        actions.Children.Add(cancel);
        actions.Children.Add(ok);
        panel.Children.Add(actions);
    }
}
