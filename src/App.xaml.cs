using System.Windows;

namespace AppV_Manage
{
    public partial class App : Application
    {
        // The start-up arguments, kept for MainWindow's constructor to parse (/S, /R, /? or an .appv path).
        public static string[] CommandLineArguments = new string[0];

        // Runs before StartupUri makes the main window; the splash minimises itself on its timer.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            CommandLineArguments = e.Args;
            new SplashScreen1().Show();
        }
    }
}
