using System;
using System.Windows;
using System.Windows.Navigation;
using AstraSW.DesignCenter;
using AstraSW.UI.WPF;

namespace BuildingDesign
{
    /// <summary>
    /// The program: shows the main page in a window and sets BuildingDesign up on it.
    /// </summary>
    public class App : ApplicationBase
    {
        [STAThread]
        public static void Main()
        {
            var app = new App();
            app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/BuildingDesign;component/GenericResourceDictionary.xaml", UriKind.Relative) });
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var page = new MainPage();
            AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Init(page);
            // The page is shown in a navigation window, where the print preview page replaces it
            // until Back.
            var window = new NavigationWindow { Title = ApplicationInfo.Instance.Name, WindowState = WindowState.Maximized };
            window.Navigate(page);
            MainWindow = window;
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Clear();
            base.OnExit(e);
        }
    }
}
