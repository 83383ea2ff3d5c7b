using System.Windows;

namespace AppV_Manage
{
    public partial class App : Application
    {
        // The start-up arguments, kept for MainWindow's constructor to parse (/S, /R, /? or an .appv path).
        public static string[] CommandLineArguments = new string[0];

        // The splash minimises itself on its timer; the process ends when the main window closes.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CommandLineArguments = e.Args;
            new SplashScreen1().Show();
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
