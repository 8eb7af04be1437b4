/*
 * Shows a centered popup while the executable installers in the deployment temp directory run one
 * after another on a background task. The welcome page is disabled and a wait cursor is shown
 * while they run. A continuation on the main thread undoes both, clears the temp directory, closes
 * the popup, reports any failure and raises InstalationCompleted.
 */
using AstraSW.Common.Collections;
using AstraSW.UI.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace BuildingDesign
{
    public class InstalationPopup : Popup
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(InstalationPopup), new PropertyMetadata(null));
        /// <summary>
        /// Raised from the main-thread continuation once installation ends, whether it succeeded or
        /// failed.
        /// </summary>
        public EventHandler InstalationCompleted;

        /// <summary>
        /// Holds the override cursor that was active before the wait cursor, so the continuation
        /// can restore it.
        /// </summary>
        private Cursor _cursor;

        public InstalationPopup()
            : base()
        {
            PlacementTarget = AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page;
            Placement = PlacementMode.Center;
            Child = new ContentPresenter { ContentTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "InstalationPopupTemplate")) as DataTemplate };
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public void InstallFiles()
        {
            var tempDir = DeploymentManager.Instance.TempDirectory;
            // With no temp directory, nothing opens and InstalationCompleted is not raised.
            if (!Directory.Exists(tempDir)) return;

            var files = Directory.EnumerateFiles(tempDir, "*.exe").Except(DeploymentManager.Instance.GetLocalBuildingDesignUpdateFilePath()).ToList();

            Task instalationTask = new Task((object userState) =>
            {
                List<string> filesToInstall = userState as List<string>;
                // Sorting by full path makes the installers run in name order.
                filesToInstall.Sort();
                // The task runs on the default scheduler, so the Header change is marshalled to
                // the UI thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Header = Properties.Resources.InstalationInProgress;
                }));
                foreach (var file in filesToInstall)
                {
                    // Each installer is waited for before the next one starts, so only one runs at
                    // a time.
                    using (Process installer = Process.Start(new ProcessStartInfo(file, "/VerySilent") { UseShellExecute = true }))
                    {
                        installer.WaitForExit();
                    }
                }
            }, files);

            // The continuation is attached with no options, so it also runs when an installer
            // throws.
            instalationTask.ContinueWith((Task t) =>
            {
                DeploymentManager.Instance.ClearTempDirectory();
                AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.WelcomePage.IsEnabled = true;
                Mouse.OverrideCursor = _cursor;
                IsOpen = false;
                if (t.Exception != null)
                    MessageBox.Show(t.Exception.InnerException.Message, Properties.Resources.Instalation, MessageBoxButton.OK, MessageBoxImage.Error);
                if (InstalationCompleted != null) InstalationCompleted(this, EventArgs.Empty);
            }, ApplicationBase.MainThreadTaskScheduler);

            AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.WelcomePage.IsEnabled = false;
            // The cursor is saved before the task starts, so the continuation always restores the
            // saved value.
            _cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            instalationTask.Start(TaskScheduler.Default);

            PopupHelper.OpenAndFocus(this);
        }
    }
}
