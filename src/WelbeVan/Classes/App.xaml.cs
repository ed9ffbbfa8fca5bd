/*
 * Startup creates the AppViewModel and hands the startup arguments to its Start. Exit forwards to
 * its Exit. An exception in either handler shuts the application down.
 */
using System.Windows;

namespace WelbeVan
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Stays null if the AppViewModel constructor throws; Application_Exit then throws on the
        /// null reference, and its catch shuts the application down.
        /// </summary>
        public AppViewModel ViewModel { get; private set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                ViewModel = new AppViewModel();

                ViewModel.Start(e);
            }
            catch
            {
                Application.Current.Shutdown();
                return;
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                ViewModel.Exit();
            }
            catch
            {
                Application.Current.Shutdown();
                return;
            }
        }
    }
}
