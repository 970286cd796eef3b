/*
 * Exits at once if another process with this executable's name is already running; otherwise it
 * calls CommonData.Initialize before the WPF application starts.
 */
using System;
using System.Windows;

namespace Elrevio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            if (System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                Environment.Exit(0);
            }

            CommonData.Initialize();
        }
    }
}
