/*
 * Plays a string of digits as a sequence of sounds. Button3 checks the text box and copies it into
 * o, and Timer1 then takes one digit per tick, shows it in the big label u and plays the matching
 * N.wav from the application folder, with 0 as a silent step. Timer2 runs from startup, copying
 * the track bar value into Timer1's interval and showing the rest of the queue in Label4, so tempo
 * changes take effect during playback. Four generator buttons build digit strings from free
 * memory, the clock, the mouse position and VBMath.Rnd, but they only write into the text box.
 * Button5 clears the queue and stops, and typing in the text box plays each key's sound at once.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using music.My;

namespace music
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// The form-level KeyPress is attached here. The control handlers are attached by the
        /// designer property setters as InitializeComponent assigns each control, so they are live
        /// only after that call.
        /// </summary>
        public Form1()
        {
            KeyPress += Form1_KeyPress;

            // This call is required by the designer.
            InitializeComponent();
        }

        private string l; // вводимый текст
        /// <summary>
        /// o works as a queue that is used up as it plays. Each Timer1 tick removes its first
        /// character, Button5 and errors reset it to "", and Timer2 shows whatever remains in
        /// Label4.
        /// </summary>
        private string o; // воспроизводимый в текущий момент текст

        private void Button3_Click(object sender, EventArgs e)
        {
            l = TextBox1.Text;
            // Both checks are needed. All(char.IsDigit) alone is true for an empty string, and
            // IsNumeric rejects "" but would accept text such as " 12" or "1.5".
            if (Information.IsNumeric(l) && l.All(char.IsDigit))
            {
                // Playback reads o, not the text box, so editing the text box during playback
                // changes nothing until Play is pressed again.
                o = l;
                Timer1.Start();
            }
            else
            {
                Interaction.MsgBox("Вводить можно только цифры!", MsgBoxStyle.Critical, "Музыка цифр");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private void Timer1_Tick(object sender, EventArgs e)
        {
            // Each tick handles exactly one character. At the default slider value of 250 ms,
            // "120" plays 1.wav, then 2.wav, then gives a silent tick for 0, and the fourth tick
            // finds o empty and stops, about one second in all.
            try
            {
                // просматриваем песенку
                if (o.StartsWith("1"))
                {
                    u.Text = Conversions.ToString(1);
                    // Strings.Mid(o, 2) drops the first character and returns "" when one digit is
                    // left, which the empty branch handles on the next tick. Play runs in the
                    // background by default, so the tick returns at once and a longer sound is cut
                    // off by the next Play.
                    o = Strings.Mid(o, 2);
                    MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\1.wav");
                }
                else if (o.StartsWith("2"))
                {
                    u.Text = Conversions.ToString(2);
                    o = Strings.Mid(o, 2);
                    MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\2.wav");
                }
                else if (o.StartsWith("3"))
                {
                    u.Text = Conversions.ToString(3);
                    o = Strings.Mid(o, 2);
                    MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\3.wav");
                }
                else if (o.StartsWith("4"))
                {
                    u.Text = Conversions.ToString(4);
                    o = Strings.Mid(o, 2);
                    MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\4.wav");
                }
                else if (o.StartsWith("5"))
                {
                    u.Text = Conversions.ToString(5);
                    o = Strings.Mid(o, 2);
                    MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\5.wav");
                }
                else if (o.StartsWith("6"))
                {
                    u.Text = Conversions.ToString(6);
                    o = Strings.Mid(o, 2);
                    MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\6.wav");
                }
                else if (o.StartsWith("7"))
                {
                    u.Text = Conversions.ToString(7);
                    o = Strings.Mid(o, 2);
                    MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\7.wav");
                }
                else if (o.StartsWith("8"))
                {
                    u.Text = Conversions.ToString(8);
                    o = Strings.Mid(o, 2);
                    MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\8.wav");
                }
                else if (o.StartsWith("9"))
                {
                    u.Text = Conversions.ToString(9);
                    o = Strings.Mid(o, 2);
                    MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\9.wav");
                }
                else if (o.StartsWith("0"))
                {
                    // There is no sound for zero. This branch only advances the queue and shows 0,
                    // which acts as a one-tick rest.
                    o = Strings.Mid(o, 2);
                    u.Text = Conversions.ToString(0);
                }
                else if ((o ?? "") == (""))
                {
                    // Reached when the queue runs out, and null also matches through ?? "". This
                    // is the only place the tick stops the timer without an error.
                    u.Text = "0";
                    Timer1.Stop();
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing .wav file, resets the display and the queue and
                // stops the timer before the modal message. That way the message appears once
                // instead of on every tick.
                u.Text = Conversions.ToString(0);
                o = "";
                Timer1.Stop();
                Interaction.MsgBox("Произошла ошибка! Похоже, Вы распаковали не весь архив!", MsgBoxStyle.OkOnly);
            }
        }

        private void Timer2_Tick(object sender, EventArgs e)
        {
            // Timer2 is enabled in the designer with no interval set, so it fires every 100 ms,
            // the WinForms default. Moving the slider (200–800) therefore changes Timer1's period
            // within a tenth of a second, even mid-song.
            Timer1.Interval = TrackBar1.Value;  // Синхронизируем скорость песенки с ползунком
            // Label4 shows the digits not yet played, one fewer after each Timer1 tick.
            Label4.Text = o;
        }

        private void make_Click(object sender, EventArgs e)
        {
            // алгоритм 1
            string to = "";
            // Algorithm 1 joins four parts. The first is free physical memory in bytes as text,
            // and Substring(4) keeps the digits from the fifth on, so 8589934592 gives "934592".
            string d = Conversions.ToString(MyProject.Computer.Info.AvailablePhysicalMemory);
            d = d.Substring(4);
            to += d;

            // Milliseconds (0–999) plus two random offsets (0–22 and 0–44), then squared twice,
            // which is the fourth power. For example, 500+10+20=530 gives 78904810000.
            d = Conversions.ToString(MyProject.Computer.Clock.LocalTime.Millisecond);
            d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 23f));
            d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 45f));
            d = Conversions.ToString(Conversions.ToDouble(d) * Conversions.ToDouble(d));
            d = Conversions.ToString(Conversions.ToDouble(d) * Conversions.ToDouble(d));
            to += d;

            d = Conversions.ToString(Control.MousePosition.X);
            // This drops the two leading digits of the screen coordinate, so 1234 gives "34" and
            // 5 gives "".
            d = Strings.Mid(d, 3);
            to += d;

            d = Conversions.ToString(Control.MousePosition.Y);
            // As for X, the first two characters are dropped. For a negative coordinate the minus
            // sign is one of them, so -120 gives "20" and the part stays digits only.
            d = Strings.Mid(d, 3);
            to += d;

            // The generators only fill the text box; nothing plays until Play checks it.
            TextBox1.Text = to;
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            // алгоритм 2
            string to = "";
            string d;
            // Algorithm 2 joins the full free-memory digits, a fixed 0 (a rest during playback),
            // and milliseconds times a random whole number from 0 to 49. For example, 300 × 7
            // gives "2100", and a factor of 0 gives "0".
            d = Conversions.ToString(MyProject.Computer.Info.AvailablePhysicalMemory);
            to += d;
            to += "0";
            d = Conversions.ToString(MyProject.Computer.Clock.LocalTime.Millisecond);
            d = Conversions.ToString(Conversions.ToDouble(d) * Conversion.Int(VBMath.Rnd() * 50f));
            to += d;
            TextBox1.Text = to;
        }

        private void Button2_Click(object sender, EventArgs e)
        {
            // алгоритм 3
            string to = "";
            string d;
            // Algorithm 3 reads the clock four times: two millisecond readings cut to their first
            // two digits (457 gives "45", 7 gives "7"), a 0, and then the seconds twice. At 8 s
            // and 457 ms the result is "4545088".
            d = Conversions.ToString(MyProject.Computer.Clock.LocalTime.Millisecond);
            if (d.Length > 2)
                d = Strings.Left(d, 2);
            to += d;
            d = Conversions.ToString(MyProject.Computer.Clock.LocalTime.Millisecond);
            if (d.Length > 2)
                d = Strings.Left(d, 2);
            to += d;
            to += "0";
            d = Conversions.ToString(MyProject.Computer.Clock.LocalTime.Second);
            if (d.Length > 2)
                d = Strings.Left(d, 2);
            to += d;
            d = Conversions.ToString(MyProject.Computer.Clock.LocalTime.Second);
            if (d.Length > 2)
                d = Strings.Left(d, 2);
            to += d;
            TextBox1.Text = to;
        }

        private void Button4_Click(object sender, EventArgs e)
        {
            // алгоритм 4
            string to = "";
            try
            {
                string d;
                // Algorithm 4 starts from the first digit of the current milliseconds (734 gives
                // 7). It then takes seven random-walk steps and appends the value after each, so
                // the result has eight chunks.
                d = Conversions.ToString(MyProject.Computer.Clock.LocalTime.Millisecond);
                if (d.Length > 1)
                    d = Strings.Left(d, 1);
                to += d;
                // Each step picks up or down with even odds and moves by 0, 1 or 2. The value can
                // climb past 9 and then add more than one digit.
                if (Conversion.Int(VBMath.Rnd() * 2f) == 1f)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 3f));
                }
                else
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) - Conversion.Int(VBMath.Rnd() * 3f));
                }

                // A negative value gets a random 0–8 added, which can still leave it negative,
                // e.g. -2 + 1 = -1. Such chunks are appended with their sign.
                if (Conversions.ToDouble(d) < 0)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 9f));
                }

                to += d;
                if (Conversion.Int(VBMath.Rnd() * 2f) == 1f)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 3f));
                }
                else
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) - Conversion.Int(VBMath.Rnd() * 3f));
                }

                if (Conversions.ToDouble(d) < 0)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 9f));
                }

                to += d;
                if (Conversion.Int(VBMath.Rnd() * 2f) == 1f)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 3f));
                }
                else
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) - Conversion.Int(VBMath.Rnd() * 3f));
                }

                if (Conversions.ToDouble(d) < 0)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 9f));
                }

                to += d;
                if (Conversion.Int(VBMath.Rnd() * 2f) == 1f)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 3f));
                }
                else
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) - Conversion.Int(VBMath.Rnd() * 3f));
                }

                if (Conversions.ToDouble(d) < 0)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 9f));
                }

                to += d;
                if (Conversion.Int(VBMath.Rnd() * 2f) == 1f)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 3f));
                }
                else
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) - Conversion.Int(VBMath.Rnd() * 3f));
                }

                if (Conversions.ToDouble(d) < 0)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 9f));
                }

                to += d;
                if (Conversion.Int(VBMath.Rnd() * 2f) == 1f)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 3f));
                }
                else
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) - Conversion.Int(VBMath.Rnd() * 3f));
                }

                if (Conversions.ToDouble(d) < 0)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 9f));
                }

                to += d;
                if (Conversion.Int(VBMath.Rnd() * 2f) == 1f)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 3f));
                }
                else
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) - Conversion.Int(VBMath.Rnd() * 3f));
                }

                if (Conversions.ToDouble(d) < 0)
                {
                    d = Conversions.ToString(Conversions.ToDouble(d) + Conversion.Int(VBMath.Rnd() * 9f));
                }

                to += d;
            }
            catch (Exception ex)
            {
                // Any exception replaces the whole result with a fixed digit string and skips the
                // sign stripping below.
                TextBox1.Text = "12341234";
                return;
            }

            // Removing "-" turns negative chunks into plain digits, so "…-1…" becomes "…1…" and
            // the text passes the Play check.
            to = to.Replace("-", "");
            TextBox1.Text = to;
        }

        private void Button5_Click(object sender, EventArgs e)
        {
            u.Text = Conversions.ToString(0);
            // Clearing o also empties Label4 on the next Timer2 tick, and the next Play reloads
            // the queue from the text box.
            o = "";
            Timer1.Stop();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private void Form1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // KeyPreview keeps its default in the designer, so this handler sees only key presses
            // sent to the form itself, not those typed into TextBox1.
            if ((Conversions.ToString(e.KeyChar) ?? "") == ("1"))
                MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\1.wav");
        }

        private void TextBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // The path is built from the typed character, so digit keys map to their N.wav
                // files. Keys with no matching file, such as letters or Backspace, make Play
                // throw, and the empty catch ignores it. The character still reaches the text box
                // because e.Handled is not set.
                MyProject.Computer.Audio.Play(MyProject.Application.Info.DirectoryPath + @"\" + Conversions.ToString(e.KeyChar) + ".wav");  // играет клавиша, нажатая в текстбоксе
            }
            catch (Exception ex)
            {
            }
        }
    }
}
