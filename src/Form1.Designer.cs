using Microsoft.VisualBasic.CompilerServices;

namespace music
{
    [DesignerGenerated()]
    public partial class Form1 : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        // Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is object)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            TextBox1 = new System.Windows.Forms.TextBox();
            Button3 = new System.Windows.Forms.Button();
            Timer1 = new System.Windows.Forms.Timer(components);
            Timer2 = new System.Windows.Forms.Timer(components);
            Label1 = new System.Windows.Forms.Label();
            TrackBar1 = new System.Windows.Forms.TrackBar();
            Label2 = new System.Windows.Forms.Label();
            make = new System.Windows.Forms.Button();
            Label3 = new System.Windows.Forms.Label();
            Button1 = new System.Windows.Forms.Button();
            Button2 = new System.Windows.Forms.Button();
            Button4 = new System.Windows.Forms.Button();
            Button5 = new System.Windows.Forms.Button();
            u = new System.Windows.Forms.Label();
            Label4 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)TrackBar1).BeginInit();
            SuspendLayout();
            // 
            // TextBox1
            // 
            TextBox1.Location = new System.Drawing.Point(12, 12);
            TextBox1.Name = "TextBox1";
            TextBox1.Size = new System.Drawing.Size(456, 20);
            TextBox1.TabIndex = 2;
            // 
            // Button3
            // 
            Button3.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            Button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            Button3.Location = new System.Drawing.Point(111, 38);
            Button3.Name = "Button3";
            Button3.Size = new System.Drawing.Size(134, 23);
            Button3.TabIndex = 3;
            Button3.Text = "Играть";
            Button3.UseVisualStyleBackColor = false;
            // 
            // Timer1
            // 
            Timer1.Interval = 500;
            // 
            // Timer2
            // 
            Timer2.Enabled = true;
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Location = new System.Drawing.Point(9, 62);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(51, 13);
            Label1.TabIndex = 4;
            Label1.Text = "Быстрее";
            // 
            // TrackBar1
            // 
            TrackBar1.Location = new System.Drawing.Point(12, 78);
            TrackBar1.Maximum = 800;
            TrackBar1.Minimum = 200;
            TrackBar1.Name = "TrackBar1";
            TrackBar1.Size = new System.Drawing.Size(480, 45);
            TrackBar1.TabIndex = 5;
            TrackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
            TrackBar1.Value = 250;
            // 
            // Label2
            // 
            Label2.AutoSize = true;
            Label2.Location = new System.Drawing.Point(428, 62);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(64, 13);
            Label2.TabIndex = 6;
            Label2.Text = "Медленнее";
            // 
            // make
            // 
            make.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            make.Location = new System.Drawing.Point(151, 119);
            make.Name = "make";
            make.Size = new System.Drawing.Size(64, 38);
            make.TabIndex = 7;
            make.Text = "Алгоритм 1";
            make.UseVisualStyleBackColor = true;
            // 
            // Label3
            // 
            Label3.AutoSize = true;
            Label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)(204));
            Label3.Location = new System.Drawing.Point(5, 126);
            Label3.Name = "Label3";
            Label3.Size = new System.Drawing.Size(140, 24);
            Label3.TabIndex = 8;
            Label3.Text = "Генерировать";
            // 
            // Button1
            // 
            Button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            Button1.Location = new System.Drawing.Point(221, 119);
            Button1.Name = "Button1";
            Button1.Size = new System.Drawing.Size(64, 38);
            Button1.TabIndex = 9;
            Button1.Text = "Алгоритм 2";
            Button1.UseVisualStyleBackColor = true;
            // 
            // Button2
            // 
            Button2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            Button2.Location = new System.Drawing.Point(291, 119);
            Button2.Name = "Button2";
            Button2.Size = new System.Drawing.Size(64, 38);
            Button2.TabIndex = 10;
            Button2.Text = "Алгоритм 3";
            Button2.UseVisualStyleBackColor = true;
            // 
            // Button4
            // 
            Button4.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            Button4.Location = new System.Drawing.Point(361, 119);
            Button4.Name = "Button4";
            Button4.Size = new System.Drawing.Size(64, 38);
            Button4.TabIndex = 11;
            Button4.Text = "Алгоритм 4";
            Button4.UseVisualStyleBackColor = true;
            // 
            // Button5
            // 
            Button5.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            Button5.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            Button5.Location = new System.Drawing.Point(251, 38);
            Button5.Name = "Button5";
            Button5.Size = new System.Drawing.Size(134, 23);
            Button5.TabIndex = 12;
            Button5.Text = "Стоп";
            Button5.UseVisualStyleBackColor = false;
            // 
            // u
            // 
            u.AutoSize = true;
            u.BackColor = System.Drawing.Color.White;
            u.Font = new System.Drawing.Font("Tahoma", 26.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)(204));
            u.ForeColor = System.Drawing.Color.Green;
            u.Location = new System.Drawing.Point(469, -1);
            u.Name = "u";
            u.Size = new System.Drawing.Size(37, 42);
            u.TabIndex = 13;
            u.Text = "0";
            // 
            // Label4
            // 
            Label4.AutoSize = true;
            Label4.ForeColor = System.Drawing.Color.Green;
            Label4.Location = new System.Drawing.Point(12, 158);
            Label4.Name = "Label4";
            Label4.Size = new System.Drawing.Size(13, 13);
            Label4.TabIndex = 14;
            Label4.Text = "0";
            // 
            // Form1
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(502, 175);
            Controls.Add(u);
            Controls.Add(Button5);
            Controls.Add(Button4);
            Controls.Add(Button2);
            Controls.Add(Button1);
            Controls.Add(Label3);
            Controls.Add(make);
            Controls.Add(Label2);
            Controls.Add(TrackBar1);
            Controls.Add(Label1);
            Controls.Add(Button3);
            Controls.Add(TextBox1);
            Controls.Add(Label4);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Name = "Form1";
            Text = "Музыка цифр";
            ((System.ComponentModel.ISupportInitialize)TrackBar1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private System.Windows.Forms.TextBox _TextBox1;

        internal virtual System.Windows.Forms.TextBox TextBox1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _TextBox1;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                var eventHandler = new System.Windows.Forms.KeyPressEventHandler(TextBox1_KeyPress);
                if (_TextBox1 is object)
                {
                    _TextBox1.KeyPress -= eventHandler;
                }

                _TextBox1 = value;
                if (_TextBox1 is object)
                {
                    _TextBox1.KeyPress += eventHandler;
                }
            }
        }

        private System.Windows.Forms.Button _Button3;

        internal virtual System.Windows.Forms.Button Button3
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button3;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                var eventHandler = new System.EventHandler(Button3_Click);
                if (_Button3 is object)
                {
                    _Button3.Click -= eventHandler;
                }

                _Button3 = value;
                if (_Button3 is object)
                {
                    _Button3.Click += eventHandler;
                }
            }
        }

        private System.Windows.Forms.Timer _Timer1;

        internal virtual System.Windows.Forms.Timer Timer1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Timer1;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                var eventHandler = new System.EventHandler(Timer1_Tick);
                if (_Timer1 is object)
                {
                    _Timer1.Tick -= eventHandler;
                }

                _Timer1 = value;
                if (_Timer1 is object)
                {
                    _Timer1.Tick += eventHandler;
                }
            }
        }

        private System.Windows.Forms.Timer _Timer2;

        internal virtual System.Windows.Forms.Timer Timer2
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Timer2;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                var eventHandler = new System.EventHandler(Timer2_Tick);
                if (_Timer2 is object)
                {
                    _Timer2.Tick -= eventHandler;
                }

                _Timer2 = value;
                if (_Timer2 is object)
                {
                    _Timer2.Tick += eventHandler;
                }
            }
        }

        private System.Windows.Forms.Label _Label1;

        internal virtual System.Windows.Forms.Label Label1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label1;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label1 = value;
            }
        }

        private System.Windows.Forms.TrackBar _TrackBar1;

        internal virtual System.Windows.Forms.TrackBar TrackBar1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _TrackBar1;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _TrackBar1 = value;
            }
        }

        private System.Windows.Forms.Label _Label2;

        internal virtual System.Windows.Forms.Label Label2
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label2;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label2 = value;
            }
        }

        private System.Windows.Forms.Button _make;

        internal virtual System.Windows.Forms.Button make
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _make;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                var eventHandler = new System.EventHandler(make_Click);
                if (_make is object)
                {
                    _make.Click -= eventHandler;
                }

                _make = value;
                if (_make is object)
                {
                    _make.Click += eventHandler;
                }
            }
        }

        private System.Windows.Forms.Label _Label3;

        internal virtual System.Windows.Forms.Label Label3
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label3;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label3 = value;
            }
        }

        private System.Windows.Forms.Button _Button1;

        internal virtual System.Windows.Forms.Button Button1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button1;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                var eventHandler = new System.EventHandler(Button1_Click);
                if (_Button1 is object)
                {
                    _Button1.Click -= eventHandler;
                }

                _Button1 = value;
                if (_Button1 is object)
                {
                    _Button1.Click += eventHandler;
                }
            }
        }

        private System.Windows.Forms.Button _Button2;

        internal virtual System.Windows.Forms.Button Button2
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button2;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                var eventHandler = new System.EventHandler(Button2_Click);
                if (_Button2 is object)
                {
                    _Button2.Click -= eventHandler;
                }

                _Button2 = value;
                if (_Button2 is object)
                {
                    _Button2.Click += eventHandler;
                }
            }
        }

        private System.Windows.Forms.Button _Button4;

        internal virtual System.Windows.Forms.Button Button4
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button4;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                var eventHandler = new System.EventHandler(Button4_Click);
                if (_Button4 is object)
                {
                    _Button4.Click -= eventHandler;
                }

                _Button4 = value;
                if (_Button4 is object)
                {
                    _Button4.Click += eventHandler;
                }
            }
        }

        private System.Windows.Forms.Button _Button5;

        internal virtual System.Windows.Forms.Button Button5
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button5;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                var eventHandler = new System.EventHandler(Button5_Click);
                if (_Button5 is object)
                {
                    _Button5.Click -= eventHandler;
                }

                _Button5 = value;
                if (_Button5 is object)
                {
                    _Button5.Click += eventHandler;
                }
            }
        }

        private System.Windows.Forms.Label _Label4;

        internal virtual System.Windows.Forms.Label Label4
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label4;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label4 = value;
            }
        }

        private System.Windows.Forms.Label _u;

        internal virtual System.Windows.Forms.Label u
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _u;
            }

            [System.Diagnostics.DebuggerNonUserCode()]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _u = value;
            }
        }
    }
}
