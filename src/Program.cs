/*
 * Creates the application and the main window, shows the window, and runs the WPF message loop on
 * an STA thread.
 */
using System;
using System.Windows;

namespace FilterKernelGenerator
{
    public class Program : Application
    {
        private MainWindow wnd_main = new MainWindow();

        [STAThread()]
        private static void Main()
        {
            Program program = new Program();
            program.wnd_main.Show();
            program.Run();
        }
    }
}
