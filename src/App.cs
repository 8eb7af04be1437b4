using System;
using System.Windows;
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
            MainWindow = new Window { Title = ApplicationInfo.Instance.Name, Content = page, WindowState = WindowState.Maximized };
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Clear();
            base.OnExit(e);
        }
    }
}
