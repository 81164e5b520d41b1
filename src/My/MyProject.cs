using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.Devices;

namespace music.My
{
    // The start that Visual Basic's application framework would generate for the My namespace:
    // the computer's devices, and the application that runs Form1 as its main form.
    internal static class MyProject
    {
        internal static readonly Computer Computer = new Computer();
        internal static readonly MyApplication Application = new MyApplication();
    }

    internal sealed class MyApplication : WindowsFormsApplicationBase
    {
        [System.STAThread]
        internal static void Main(string[] args)
        {
            MyProject.Application.Run(args);
        }

        protected override void OnCreateMainForm()
        {
            MainForm = new Form1();
        }
    }
}
