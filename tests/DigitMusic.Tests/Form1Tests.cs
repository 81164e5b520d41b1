/*
 * Drives Form1 in-process through its controls: each test gets a newly created and shown form,
 * sets TextBox1, clicks buttons and pumps Windows messages so Timer1 can tick, then reads u,
 * Label4 and the timer. Dispose closes the form after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace music.Tests
{
    // Form1 is shown as its start shows it, and its own timers run while the tests pump messages.
    public class Form1Tests : IDisposable
    {
        private readonly Form1 form = new Form1();

        public Form1Tests()
        {
            form.Show();
        }

        public void Dispose()
        {
            form.Close();
        }

        /// <summary>
        /// Runs the message loop until done returns true or the time limit passes; hitting the
        /// limit is silent, so the assertions afterward decide the outcome.
        /// </summary>
        private static void Pump(int milliseconds, Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void PlaysOneDigitATickAndStopsAtTheEnd()
        {
            var shown = new List<string> { form.u.Text };
            var left = new List<string>();
            form.TextBox1.Text = "305";
            form.Button3.PerformClick();
            // Samples on every pump so each change of u and Label4 is recorded once, in order, and
            // stops once Timer1 has turned itself off.
            Pump(4000, () =>
            {
                if (shown.Last() != form.u.Text) shown.Add(form.u.Text);
                if (left.LastOrDefault() != form.Label4.Text) left.Add(form.Label4.Text);
                return !form.Timer1.Enabled;
            });
            Pump(300, () => false);

            // For "305" the display starts at 0, shows 3, 0 and 5 in turn, then returns to 0,
            // while Label4 passes through the remaining digits "05" and "5" and ends empty.
            Assert.Equal(new[] { "0", "3", "0", "5", "0" }, shown);
            Assert.False(form.Timer1.Enabled);
            Assert.Contains("05", left);
            Assert.Contains("5", left);
            Assert.Equal("", form.Label4.Text);
            Assert.Equal("305", form.TextBox1.Text);
        }

        [Theory]
        [InlineData("")]
        [InlineData("7a")]
        [InlineData("1.5")]
        public void RefusesAnythingButDigits(string text)
        {
            var messages = new List<string>();
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            // If the click opens a modal dialog, PerformClick does not return until that dialog
            // closes; this timer ticks inside the dialog's message loop, reads the string fields
            // of every form other than the main one, where the message text is looked for, and
            // then closes it.
            closer.Tick += (sender, e) =>
            {
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
                {
                    messages.AddRange(dialog.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                        .Select(field => field.GetValue(dialog)).OfType<string>());
                    dialog.Close();
                }
            };
            closer.Start();
            form.TextBox1.Text = text;
            form.Button3.PerformClick();
            closer.Dispose();

            Assert.Contains("Вводить можно только цифры!", messages);
            Assert.False(form.Timer1.Enabled);
            Assert.Equal("0", form.u.Text);
        }

        [Fact]
        public void StopClearsWhatIsLeft()
        {
            form.TextBox1.Text = "123456789";
            form.Button3.PerformClick();
            Pump(2000, () => form.u.Text != "0");
            form.Button5.PerformClick();
            Pump(300, () => false);

            Assert.False(form.Timer1.Enabled);
            Assert.Equal("0", form.u.Text);
            Assert.Equal("", form.Label4.Text);
        }

        [Fact]
        public void EachAlgorithmFillsTheBoxWithDigits()
        {
            // Algorithm 1 also reads the pointer, here less than 10 pixels from the screen's corner.
            Cursor.Position = new System.Drawing.Point(5, 5);
            // The box is cleared before each button so each match checks only that button's
            // output.
            foreach (var button in new[] { form.make, form.Button1, form.Button2, form.Button4 })
            {
                form.TextBox1.Text = "";
                button.PerformClick();
                Assert.Matches("^[0-9]+$", form.TextBox1.Text);
            }
        }

        [Fact]
        public void TheSliderSetsTheTickInterval()
        {
            form.TrackBar1.Value = 700;
            // Pumps up to a second so the form can carry the slider's new value over to Timer1.
            Pump(1000, () => form.Timer1.Interval == 700);

            Assert.Equal(700, form.Timer1.Interval);
        }
    }
}
