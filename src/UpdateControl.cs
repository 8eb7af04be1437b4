/*
 * Lists the available updates for each loaded plugin as Items whose Update checkbox the user can
 * toggle, sums the price of the selected paid items, and on the update command downloads the
 * chosen installers and restarts the application. Items are built lazily on first access, and each
 * mandatory-version item is watched through a weak PropertyChanged listener, so toggling Update
 * recomputes SumPrice and the button text. OnUpdate gathers remote URIs and local paths: the main
 * installer first if its version differs, then the version steps for each plugin. It then starts a
 * MultiDownloadProgressWindow. OnFileDownloadCompleted chooses between running the main installer
 * on exit and restarting with a marker file. Invisible updates are never shown as rows but can
 * still be downloaded.
 */
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.Contexts;
using AstraSW.Common.Prices;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.WPF.Converters;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.PropertyDefinitions;
using BuildingDesign.Plugin;
using BuildingDesign.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace BuildingDesign
{
    public class UpdateControl : NotifyPropertyChangeControl, IWeakEventListener
    {
        private IList<Item> _items;
        private ObservableCollection<IProperty> _properties;
        private IPrice _sumPrice;
        private string _memo;
        private string _buildingDesignInstalatorPath;
        /// <summary>
        /// Updates with no row in Items; OnUpdate downloads one of these for a plugin only when no
        /// selected Item exists for that plugin.
        /// </summary>
        private IList<PluginVersion> _invisibleUpdates = new List<PluginVersion>();

        /// <summary>
        /// Price column template: shows "value currency", or the Free resource text when the bound
        /// value is not an IPrice, such as a null price.
        /// </summary>
        public static DataTemplate PriceTemplate;

        static UpdateControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UpdateControl), new FrameworkPropertyMetadata(typeof(UpdateControl)));
            PriceTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, new Binding() { Converter = new DelegateConverter(v =>
            {
                IPrice p = v as IPrice;
                if (p == null)
                    return BuildingDesign.Properties.Resources.Free;
                return string.Format("{0} {1}", p.Value, p.Currency.Shortcut);
            }) });
            PriceTemplate.VisualTree.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            PriceTemplate.VisualTree.SetValue(TextBlock.MarginProperty, new Thickness(5, 0, 5, 0));
        }

        /// <summary>
        /// Columns appear in the order they are added here; the Update column may later be removed
        /// or re-added by the Items getter.
        /// </summary>
        public UpdateControl()
        {
            _properties = new ObservableCollection<IProperty>();
            Properties.Add(PluginBase.VersionProperty);
            Properties.Add(Item.DateOfPublicationProperty);
            Properties.Add(Item.ChangesProperty);
            // These metadata writes are keyed on the static property metadata, so they apply to
            // every view using these properties and are repeated on each construction.
            AstraSW.UI.WPF.PropertyDefinitions.Metadata.DirectViewerTemplateToDataGridColumn[Item.ChangesProperty.Metadata] = false;
            AstraSW.Common.WPF.Metadata.ViewerTemplate[Item.ChangesProperty.Metadata] = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "VersionChangesTemplate")) as DataTemplate;
            Properties.Add(Item.PriceProperty);
            Properties.Add(Item.UpdateProperty);

            CommandBindings.Add(new CommandBinding(DeploymentManager.UpdateCommand, OnUpdate));
            AstraSW.Common.WPF.Metadata.ViewerTemplate[Item.PriceProperty.Metadata] = PriceTemplate;
            AstraSW.UI.WPF.PropertyDefinitions.Metadata.DirectViewerTemplateToDataGridColumn[Item.PriceProperty.Metadata] = false;
        }

        public IEnumerable<Item> Items
        {
            get 
            {
                if (_items == null)
                {
                    //Creates a item for each installed plugin. The item can be the last update for the plugin or, if its not the last version, a free update to the next update.
                    _items = CreateItems();
                    // UpdatePrice reads Items again, but _items is already assigned, so the getter
                    // does not rebuild the list.
                    UpdatePrice();
                    // The Update column is hidden when there is a single item or nothing the user
                    // can meaningfully choose (every item mandatory or free); with zero items All
                    // returns true, so it is hidden too.
                    if(_items.Count == 1 || _items.All(i => i.IsMandatory || i.IsFree))
                        _properties.Remove(Item.UpdateProperty);
                    else
                        _properties.AddNotContained(Item.UpdateProperty);
                }
                return _items; 
            }
        }

        public ObservableCollection<IProperty> Properties
        {
            get { return _properties; }
        }

        public IPrice SumPrice
        {
            get { return _sumPrice; }
            // The != compares IPrice references, so a new Price with the same amount still counts
            // as a change.
            private set { SetValue("SumPrice", value != SumPrice, value, SumPrice, () => _sumPrice = value); }
        }

        /// <summary>
        /// A null SumPrice means no selected item carries a price, so the free-update text is
        /// shown.
        /// </summary>
        public string UpdateButtonText
        {
            get
            {
                if (SumPrice == null)
                    return BuildingDesign.Properties.Resources.UpdateControlDoFreeUpdate;
                else
                    return BuildingDesign.Properties.Resources.UpdateControlDoPayedUpdate;
            }
        }

        public string Memo
        {
            get { return _memo; }
        }
        
        /// <summary>
        /// Called by PropertyChangedEventManager when the Update property of a listened item
        /// changes; returning true reports the event as handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            UpdatePrice();
            return true;
        }

        private void OnUpdate(object sender, ExecutedRoutedEventArgs e)
        {
            // The hosting window is closed before the download work starts.
            Window w = (sender as Control).FindParent<Window>();
            if (w != null)
                w.Close();

            #region Ermittel Remoteuris und LocalPaths
            List<Uri> remoteUris = new List<Uri>();
            List<string> localPaths = new List<string>();
            // Plugin version steps are resolved against the available main version, not the
            // installed one.
            int bdVersion = DeploymentManager.Instance.AvailableBuildingDesignVersion;
            if (DeploymentManager.Instance.BuildingDesignVersion != DeploymentManager.Instance.AvailableBuildingDesignVersion)
            {
                remoteUris.Add(DeploymentManager.Instance.GetBuildingDesignUpdateFileUri());
                localPaths.Add(DeploymentManager.Instance.GetLocalBuildingDesignUpdateFilePath());
            }
            // Priority per loaded plugin: a selected paid item, then any selected item, then an
            // invisible update. If none of these exists while the main application version
            // changes, an exception is thrown instead of starting downloads.
            foreach (IPlugin plugin in PluginHost.Instance.LoadedPlugins)
            {
                // A plugin can have both a paid mandatory-version row and a free optional row; the
                // paid one is preferred when both are selected.
                var item = Items.FirstOrDefault(i => i.Id == plugin.Id && i.Price != null && i.Update);
                if(item != null)
                    AddPluginVersion(item.Id, item.Version, remoteUris, localPaths, bdVersion);
                else
                {
                     item = Items.FirstOrDefault(i => i.Id == plugin.Id && i.Update);
                    if(item != null)
                        AddPluginVersion(item.Id, item.Version, remoteUris, localPaths, bdVersion);
                    else
                    {
                        PluginVersion pv = _invisibleUpdates.FirstOrDefault(i => i.PluginId == plugin.Id);
                        if (pv != null)
                            AddPluginVersion(pv.PluginId, pv.Version, remoteUris, localPaths, bdVersion);
                        else if (DeploymentManager.Instance.BuildingDesignVersion != bdVersion)//e.g. update for PS1000, but user has not Plates, then installer is required to update BD, but not for the use of PS1000.
                            throw new InvalidOperationException();
                    }   
                }
            }
            #endregion

            #region Starte Dateidownload
            // The completion handler later searches TempDirectory for the downloaded .exe files,
            // so the directory is prepared before any download starts.
            DeploymentManager.Instance.PrepareTempDirectory();
            using (WebClient wc = new WebClient())
            {
                // The MultiDownloadProgressWindow snapshots these headers before the first file
                // and restores them for each following one.
                wc.Headers.Add(HttpRequestHeader.UserAgent, Helper.WebClientIdentifier); //Wichtig für GitHub! (siehe https://developer.github.com/v3/#user-agent-required)
                wc.Proxy = DeploymentManager.Instance.Proxy;
                // The welcome page stays disabled during the download; every failure path in
                // OnFileDownloadCompleted enables it again.
                AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.WelcomePage.IsEnabled = false;
                MultiDownloadProgressWindow progressWindow = new MultiDownloadProgressWindow();
                progressWindow.Header = BuildingDesign.Properties.Resources.UpdateHeader;
                progressWindow.ContentTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "UpdateDownloadProgressPopupTemplate")) as DataTemplate;
                progressWindow.WebClient = wc;
                // The handler unsubscribes itself when the batch completes.
                progressWindow.DownloadAllFilesCompleted += OnFileDownloadCompleted;
                progressWindow.DownloadFilesAsync(remoteUris, localPaths);
                progressWindow.Show();
            }
            #endregion
        }

        /// <summary>
        /// On success, the presence of the main installer among the downloaded .exe files decides
        /// the path. If it is present, the version file records the available version and the
        /// installer runs when the application exits. If it is absent, the version file records the
        /// current version and the application restarts. On failure, or when writing the version
        /// file fails, the temp directory is cleared and the welcome page is enabled again.
        /// </summary>
        private void OnFileDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            (sender as MultiDownloadProgressWindow).DownloadAllFilesCompleted -= OnFileDownloadCompleted;
            if (e.Error == null && !e.Cancelled)
            {
                string[] files = Directory.EnumerateFiles(DeploymentManager.Instance.TempDirectory, "*.exe").ToArray();
                // The index is -1 when the main installer was not downloaded, which happens when
                // the installed and available main versions are equal.
                int index = files.IndexOf(DeploymentManager.Instance.GetLocalBuildingDesignUpdateFilePath());
                //Erst BraicsCAD updaten, danach Plugin updaten
                if (index >= 0)
                {
                    if (DeploymentManager.Instance.CreateDeploymentVersionFile(DeploymentManager.Instance.AvailableBuildingDesignVersion))
                    {
                        _buildingDesignInstalatorPath = files[index];
                        // The installer path is stored and the Exit handler is attached before the
                        // process is closed, so OnApplicationExit can start it during shutdown.
                        Application.Current.Exit += OnApplicationExit;
                        ProcessHelper.CloseCurrentProcess();
                    }
                    else
                    {
                        DeploymentManager.Instance.ClearTempDirectory();
                        AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.WelcomePage.IsEnabled = true;
                    }
                }
                else//Updatedateien für BricsCAD sind nicht vorhanden
                {
                    if (DeploymentManager.Instance.CreateDeploymentVersionFile(DeploymentManager.Instance.BuildingDesignVersion))
                    {
                        // The empty file is named after the current version number; Dispose closes
                        // the handle that File.Create opens.
                        File.Create(Path.Combine(DeploymentManager.Instance.TempDirectory, DeploymentManager.Instance.BuildingDesignVersion.ToString())).Dispose(); //using this file the app can determine, that the temp directory contains update files.
                        ProcessHelper.RestartCurrentProcess();
                    }
                    else
                    {
                        DeploymentManager.Instance.ClearTempDirectory();
                        AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.WelcomePage.IsEnabled = true;
                    }
                }
            }
            else
            {
                // A cancelled download clears up silently; only a real error shows the message
                // box.
                if(!e.Cancelled)
                    MessageBox.Show(BuildingDesign.Properties.Resources.DownloadingFilesFailed);
                DeploymentManager.Instance.ClearTempDirectory();
                AppInitialization<AstraSW.DesignCenter.MainPage, BuildingDesignInitialization>.Instance.Page.WelcomePage.IsEnabled = true;
            }
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            // The installer is started with the flags /VerySilent and /overrideIfAlreadyInstalled
            // y, through the shell.
            Process.Start(new ProcessStartInfo(_buildingDesignInstalatorPath, "/VerySilent /overrideIfAlreadyInstalled y") { UseShellExecute = true });//startet die Installation des neues Building Design Updates 
        }

        /// <summary>
        /// Creates a item for each installed plugin. The item can be the last update for the plugin or, if its not the last version, a free update to the next update.
        /// </summary>
        private IList<Item> CreateItems()
        {
            // The memo collects one line per plugin whose update is mandatory, separated by line
            // breaks.
            List<Item> list = new List<Item>();
            StringBuilder memo = new StringBuilder();

            PluginVersion mandatory, optional, invisible;
            IPrice price;
            DeploymentManager dm = DeploymentManager.Instance;
            Item item;
            foreach (IPlugin plugin in PluginHost.Instance.LoadedPlugins)
            {
                // GetPossibleUpdates yields up to three versions, plus the price that belongs to
                // the mandatory-version item.
                dm.GetPossibleUpdates(plugin, out mandatory, out optional, out invisible, out price);
                // Every loaded plugin must have at least one possible update, or building the list
                // throws.
                if (mandatory == null && optional == null && invisible == null)
                    throw new InvalidOperationException(string.Format("Couldn't found update for plugin id : {0} and version : {1}", plugin.Id, plugin.Version));

                if (mandatory != null)
                {
                    // The mandatory version is flagged mandatory only when no optional or
                    // invisible alternative exists; only this item carries the price.
                    item = new Item(plugin, price, optional == null && invisible == null, mandatory);
                    if (item.IsMandatory)
                    {
                        if (memo.Length > 0)
                            memo.AppendLine();
                        memo.Append(string.Format(BuildingDesign.Properties.Resources.ModulUpdateIsMandatory, item.Name));
                    }
                    // A weak listener keeps the Item from holding this control alive; only these
                    // items are watched, because optional items have no price to add.
                    PropertyChangedEventManager.AddListener(item, this, "Update");
                    list.Add(item);
                }
                if (optional != null)
                    list.Add(new Item(plugin, null, true, optional));
                if (invisible != null)
                    _invisibleUpdates.Add(invisible);
            }

            // The memo is kept only when there is more than one item and at least one mandatory
            // update.
            if (list.Count > 1 && memo.Length > 0)
                _memo = memo.ToString();
            else
                _memo = null;

            return list;
        }

        private void UpdatePrice()
        {
            decimal price = 0;
            if (Items != null)
            {
                foreach (var item in Items)
                    if (item.Update && item.Price != null)
                        price += item.Price.Value;
                // Example: two selected items priced 40 and 60 give a SumPrice of 100 in the
                // deployment currency; a total of 0 gives null.
                if (price > 0)
                    SumPrice = new Price(price) { Currency = DeploymentManager.Instance.Currency };
                else
                    SumPrice = null;
                // The button text depends on SumPrice, so its change is announced after every
                // recalculation.
                OnPropertyChanged("UpdateButtonText");
            }
        }


        private static void AddPluginVersion(string id, Version version, List<Uri> remoteFiles, List<string> localFiles, int bdVersion)
        {
            // Expands the jump from the current to the target version into each intermediate
            // version. Each step adds one remote URI and one local path, keeping the two lists
            // paired by index for MultiDownloadProgressWindow.
            var versions = PluginHost.Instance.PluginVersionIncrementations(id, version, bdVersion);
            foreach (PluginVersion v in versions)
            {
                remoteFiles.Add(DeploymentManager.Instance.GetRemoteFileUri(v.PluginId, v.Version, v.BuildingDesignVersion));
                localFiles.Add(DeploymentManager.Instance.GetLocalFilePath(v.PluginId, v.Version));
            }
        }

        public class Item : AvailablePlugin
        {
            public static readonly IProperty UpdateProperty;
            public static readonly IProperty PriceProperty;
            public static readonly IProperty ChangesProperty;
            public static readonly IProperty DateOfPublicationProperty;

            static Item()
            {
                // Update is the only editable column: a right-aligned checkbox whose label comes
                // from its own IsChecked value and which is disabled when the row's IsMandatory is
                // true.
                UpdateProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Item>("Update", true);
                AstraSW.Common.Metadata.Name[UpdateProperty.Metadata] = BuildingDesign.Properties.Resources.InstallUpdate;
                AstraSW.Common.Metadata.IsReadOnly[UpdateProperty.Metadata] = false;
                AstraSW.Common.Metadata.IsReadOnlyValue[UpdateProperty.Metadata] = true;
                AstraSW.Common.Metadata.IsReadOnlyValueAccess[UpdateProperty.Metadata] = false;

                PriceProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Item>("Price", true);
                AstraSW.Common.Metadata.Name[PriceProperty.Metadata] = AstraSW.Common.Properties.Resources.PriceWithoutVAT;
                AstraSW.Common.Metadata.IsReadOnly[PriceProperty.Metadata] = true;

                ChangesProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Item>("Changes", true);
                AstraSW.Common.Metadata.Name[ChangesProperty.Metadata] = AstraSW.Common.Properties.Resources.ApplicationVersionChanges;
                AstraSW.Common.Metadata.IsReadOnly[ChangesProperty.Metadata] = true;

                DateOfPublicationProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Item>("DateOfPublication", true);
                AstraSW.Common.Metadata.Name[DateOfPublicationProperty.Metadata] = AstraSW.Common.Properties.Resources.DateOfPublication;
                AstraSW.Common.Metadata.IsReadOnly[DateOfPublicationProperty.Metadata] = true;

                DataTemplate dt = AstraSW.UI.WPF.Helper.CreateTemplate<CheckBox>(CheckBox.IsCheckedProperty, ValueControl.AssigningEditorBinding);
                dt.VisualTree.SetValue(CheckBox.MarginProperty, new Thickness(15, 2, 5, 2));
                dt.VisualTree.SetValue(CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                dt.VisualTree.SetBinding(CheckBox.ContentProperty, new Binding("IsChecked") { RelativeSource = new RelativeSource(RelativeSourceMode.Self), Converter = BoolToTextConverter.Instance });
                dt.VisualTree.SetBinding(CheckBox.IsEnabledProperty, PropertyControl.CreateOtherItemPropertyBinding("IsMandatory", BoolInvertConverter.Instance));

                AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[UpdateProperty.Metadata] = dt;
                AstraSW.UI.WPF.PropertyDefinitions.Metadata.DirectViewerTemplateToDataGridColumn[UpdateProperty.Metadata] = false;
                AstraSW.UI.WPF.PropertyDefinitions.Metadata.ShowEditorDirectly[UpdateProperty.Metadata] = true;
            }

            /// <summary>
            /// Every item starts selected for update.
            /// </summary>
            private bool _update = true;
            private bool _isMandatory;
            private IPrice _price;
            private IEnumerable<IMultiCulture<string>> _changes;
            private DateTime _dateOfPublication;

            public Item(IPlugin plugin, IPrice price, bool isMandatory, PluginVersion pluginVersion)
                : base(plugin.Id, (MultiCulture<string>)plugin.Name, (MultiCulture<string>)plugin.Description, (MultiCulture<string>)plugin.ShortDescription, null, plugin.Brush, pluginVersion.Version)
            {
                _price = price;
                _isMandatory = isMandatory;
                // The changes cover the range from the version of the loaded plugin with this Id
                // up to the offered version.
                _changes = DeploymentManager.Instance.GetChanges(plugin.Id, PluginHost.Instance.LoadedPlugins.First(p => p.Id == plugin.Id).Version, pluginVersion.Version);
                _dateOfPublication = pluginVersion.DateOfPublication;
            }

            public bool Update
            {
                get { return _update; }
                set { SetValue("Update", _update != value, value, _update, () => _update = value, true); }
            }

            public bool IsMandatory
            {
                get { return _isMandatory; }
            }

            public IPrice Price
            {
                get { return _price; }
            }

            public IEnumerable<IMultiCulture<string>> Changes
            {
                get { return _changes; }
            }

            public DateTime DateOfPublication
            {
                get { return _dateOfPublication; }
            }
        }
    }
}
