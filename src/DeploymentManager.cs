/*
 * Keeps one shared object that tracks which plugin versions the update server offers, how they are
 * priced, and how plugins are licensed and installed on this machine. UpdateServerData starts an
 * asynchronous download of a compressed XML data file. ReadServerData parses that file into
 * _availablePluginVersions and _pluginPriceList, sets ServerDataState, and may prompt the user to
 * update or install. Every version and price query below reads that list and price list, so they
 * return nothing useful until a download has been read. Paid plugins get their certification key
 * only after the licence server answers a registration request, which is sent again whenever the
 * user name or password changes. Keys, hashes and the AES cipher are all derived from hardware
 * data read through WMI, so their results are tied to this machine and, for the cipher, to this
 * user.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using AstraSW.Common;
using AstraSW.Common.Data.DBTableAttributes;
using AstraSW.Common.Events;
using AstraSW.Common.Exceptions;
using AstraSW.Common.XML;
using AstraSW.Data;
using AstraSW.Data.Query;
using AstraSW.Common.Encryption;
using AstraSW.DesignCenter;
using AstraSW.Physics;
using AstraSW.UI.WPF;
using AstraSW.Common.Collections;
using AstraSW.Common.Prices;
using BuildingDesign.Plugin;
using AstraSW.UI.WPF.UserSettings;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Windows.Input;
using AstraSW.Products;
using System.ComponentModel;
using System.Xml;
using System.Management;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace BuildingDesign
{
    #region Public Classes

    /// <summary>
    /// The constructor is private, so Instance is the only object of this type; creating it also
    /// creates the plugin data and user settings folders on disk.
    /// </summary>
    public class DeploymentManager : NotifyPropertyChange
    {
        #region Public Static Properties

        /// <summary>
        /// RegisterCommandBindings allows this command only while ServerDataState is
        /// UpdatesAvailable; executing it runs OnUpdate.
        /// </summary>
        public static readonly RoutedUICommandEx UpdateCommand = new RoutedUICommandEx(Properties.Resources.Update, null, "Update", typeof(PluginStatusControl));

        /// <summary>
        /// Built when the type is first used, which runs the constructor and its directory creation
        /// at that moment.
        /// </summary>
        public static readonly DeploymentManager Instance = new DeploymentManager();

        #endregion Public Static Properties

        #region Public Properties

        public User User
        {
            get { return _user; }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                // The DoOnPropertyChanged override reacts to this property name by re-registering
                // plugins once both credentials are non-empty.
                SetValue(nameof(UserName), value != _userName, value, _userName, () =>
                {
                    _userName = value;
                });
            }
        }

        public string UserPassword
        {
            get { return _userPassword; }
            set
            {
                // Handled in DoOnPropertyChanged in the same way as UserName.
                SetValue(nameof(UserPassword), value != _userPassword, value, _userPassword, () =>
                {
                    _userPassword = value;
                });
            }
        }

        public bool UserDataValid
        {
            // Checks only that both values are non-empty; the credentials are first tested against
            // the licence server in RegisterPlugin.
            get { return !UserName.IsNullOrEmpty() && !UserPassword.IsNullOrEmpty(); }
        }

        /// <summary>
        /// Cesta ke vzdálenému adresáři, kde se mají hledat aktualizace BuildingDesign.
        /// </summary>
        public string RemoteDataPath
        {
            get { return _remoteDataPath; }
        }

        public string RemoteDataDirectoryName
        {
            get { return _remoteDataDirectoryName; }
        }

        public string PluginDataDirectory
        {
            get { return _pluginDataDirectory; }
        }

        public string TempDirectory
        {
            // Derived on every read from the plugin data folder, so it always points to its "Temp"
            // subfolder.
            get { return Path.Combine(Instance.PluginDataDirectory, "Temp"); }
        }

        public string UserSettingsDirectory
        {
            get { return _userSettingsDirectory; }
        }

        public AstraSW.Common.Prices.ICurrency Currency
        {
            // Stays null until ReadServerData has loaded a price list from the server data.
            get { return _pluginPriceList?.Currency; }
        }

        #endregion Public Properties

        #region Public Properties

        public ServerDataState ServerDataState
        {
            get { return _serverDataState; }
            private set
            {
                SetValue(nameof(ServerDataState), value != _serverDataState, value, _serverDataState, () =>
                {
                    _serverDataState = value;
                });
            }
        }

        public string DeploymentId
        {
            get
            {
                if (_deploymentId == null)
                {
                    // Computed once and cached: baseboard WMI values joined with "-" as built by
                    // GetHardwareId.
                    _deploymentId = GetHardwareId("Win32_BaseBoard", "Model", "Manufacturer", "Name", "SerialNumber");
                    // If WMI gives none of the values, the current time text is cached instead, so
                    // the id stays fixed for this process only.
                    if (_deploymentId == null)
                    {
                        _deploymentId = DateTime.Now.ToString();
                    }
                }
                return _deploymentId;
            }
        }

        public int BuildingDesignVersion
        {
            // Compared with PluginVersion.BuildingDesignVersion in GetHighestInstallableVersion,
            // and also used as the file name of the marker that InstallDownloadedFiles looks for.
            get { return 29; }
        }

        public int AvailableBuildingDesignVersion
        {
            // Holds -1 until ReadServerData finds an installed plugin with a newer version; it
            // then takes that version's BuildingDesignVersion, and GetPossibleUpdates filters on
            // it.
            get { return _availableBuildingDesignVersion; }
        }

        public string ApplicationName
        {
            get { return _applicationName; }
        }

        /// <summary>
        /// Proxy for all updating communication.
        /// </summary>
        public IWebProxy Proxy
        {
            get { return _proxy; }
        }

        #endregion Public Properties

        #region Public Task Methods

        /// <summary>
        /// Completion is handled by ReadServerData, which may call this method again as a retry
        /// while _serverDataTryOuts lasts.
        /// </summary>
        public void UpdateServerData()
        {
            ServerDataState = ServerDataState.Updating;
            string localFilePath = Path.Combine(Instance.PluginDataDirectory, "ServerData.db");
            // RemoteDataPath ends in a slash, so Path.Combine appends the file name directly after
            // it.
            Uri remoteFileUri = new Uri(Path.Combine(Instance.RemoteDataPath, "ServerData.db"));
            try
            {
                // Removes the copy from an earlier run; any failure is ignored and the download
                // then overwrites the file.
                File.Delete(localFilePath);
            }
            catch { }

            using (WebClient webClient = new WebClient())
            {
                webClient.Headers.Add(HttpRequestHeader.UserAgent, Helper.WebClientIdentifier);
                webClient.Proxy = Instance.Proxy;
                webClient.DownloadFileCompleted += ReadServerData;
                // The third argument comes back to ReadServerData as UserState, which is how it
                // finds the downloaded file.
                webClient.DownloadFileAsync(remoteFileUri, localFilePath, localFilePath);
            }
        }

        public void RegisterPlugins()
        {
            // Register all avaiable plugins
            var plugins = PluginHost.Instance.LoadedPlugins.Where((p) => p.State == State.Installed || p.State == State.Purchased);
            // Free plugins get a local key straight away; paid ones need valid credentials and go
            // through the licence server.
            foreach (var plugin in plugins)
            {
                RegisterPlugin(plugin);
            }
        }

        /// <summary>
        /// Removes all existing update files from temporary directory
        /// and creates new directory if it does not already exist.
        /// </summary>
        public void PrepareTempDirectory()
        {
            var dir = TempDirectory;
            // For an existing folder only its files are deleted, and files that cannot be deleted
            // stay; subfolders are left as they are.
            if (Directory.Exists(dir))
            {
                // Delete existing files in temp directory
                foreach (var fileName in Directory.EnumerateFiles(dir))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch { }
                }
            }
            else
            {
                Directory.CreateDirectory(dir);
                Directory.CreateDirectory(dir).Attributes |= FileAttributes.Hidden;
            }
        }

        /// <summary>
        /// Removes all existing update files from temporary directory.
        /// </summary>
        public void ClearTempDirectory()
        {
            var dir = TempDirectory;
            if (Directory.Exists(dir))
            {
                // Files are deleted one at a time first, so files that can be deleted are gone
                // even if the recursive folder delete below fails.
                foreach (var file in Directory.EnumerateFiles(dir))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }

                try
                {
                    // Failures are ignored, so the folder may still exist afterwards.
                    Directory.Delete(dir, true);
                }
                catch { }
            }
        }

        public void RegisterCommandBindings(WelcomePage welcomePage)
        {
            // CanExecute is re-evaluated from ServerDataState, so the command turns on when
            // ReadServerData finds updates.
            welcomePage.CommandBindings.Add(new CommandBinding(UpdateCommand, OnUpdate, (s, e) => e.CanExecute = ServerDataState == ServerDataState.UpdatesAvailable));
        }

        public bool IsCertificationKeyValid(string certificationKey, string pluginId, Version pluginVersion)
        {
            return string.Equals(certificationKey, GenerateCertificationKey(pluginId, pluginVersion));
        }

        public void GetPossibleUpdates(IPlugin plugin, out PluginVersion payedUpdate, out PluginVersion freeUpdate, out PluginVersion invisibleUpdate, out IPrice priceOfPayedUpdate)
        {
            // Keeps only versions newer than the installed one that target
            // AvailableBuildingDesignVersion, highest first.
            var availableVersions = _availablePluginVersions.Where(p => p.PluginId == plugin.Id && p.BuildingDesignVersion == AvailableBuildingDesignVersion && p.Version > plugin.Version).OrderByDescending(p => p.Version).ToArray();
            priceOfPayedUpdate = null;
            freeUpdate = null;
            payedUpdate = null;
            invisibleUpdate = null;
            foreach (var availableVersion in availableVersions)
            {
                // GetUpdatePrice adds up the prices of every version between the installed one and
                // this one, so an unpriced version above a priced one still counts as paid; it
                // throws ArgumentException if no loaded plugin has this id.
                var price = GetUpdatePrice(availableVersion.PluginId, availableVersion.Version);
                if (price == null)
                {
                    if (IsInvisibleUpdate(plugin.Version, availableVersion.Version))
                    {
                        if (invisibleUpdate == null || invisibleUpdate.Version < availableVersion.Version)
                        {
                            invisibleUpdate = availableVersion;
                        }
                    }
                    else
                    {
                        if (freeUpdate == null || freeUpdate.Version < availableVersion.Version)
                        {
                            freeUpdate = availableVersion;
                        }
                    }
                }
                else
                {
                    // Because the list is sorted highest first, the first version in each category
                    // is kept and the later comparisons do not replace it.
                    if (payedUpdate == null || payedUpdate.Version < availableVersion.Version)
                    {
                        payedUpdate = availableVersion;
                        priceOfPayedUpdate = price;
                    }
                }
            }
        }

        public PluginVersion GetHighestAvailableVersion(string pluginId)
        {
            // Ignores BuildingDesignVersion, so the result may need a newer host than the one
            // running.
            var availableVersions = _availablePluginVersions.Where(p => p.PluginId == pluginId);
            if (availableVersions.IsNullOrEmpty())
            {
                return null;
            }
            return availableVersions.OrderByDescending(v => v.Version).First();
        }

        public PluginVersion GetHighestInstallableVersion(string pluginId)
        {
            // Only versions built for the running BuildingDesignVersion, as opposed to
            // GetHighestAvailableVersion.
            var availableVersions = _availablePluginVersions.Where(p => p.PluginId == pluginId && p.BuildingDesignVersion == BuildingDesignVersion);
            if (availableVersions.IsNullOrEmpty())
            {
                return null;
            }
            return availableVersions.OrderByDescending(v => v.Version).First();
        }

        public IEnumerable<PluginVersion> GetAllVersions(string pluginId)
        {
            // ToArray takes a copy, so a later Clear in ReadServerData does not change what
            // callers hold.
            return _availablePluginVersions.Where(p => p.PluginId == pluginId).ToArray();
        }

        public IPrice GetPrice(string pluginId)
        {
            if (_pluginPriceList == null)
            {
                return null;
            }

            var version = _availablePluginVersions.Where((p) => p.PluginId == pluginId).OrderBy((p) => p.Version).FirstOrDefault();
            decimal value = 0;
            if (version != null)
            {
                _pluginPriceList.Values.TryGetValue(PriceListKey(version.PluginId, version.Version), out value);
            }
            // A missing entry or a price of zero both mean free, returned as null.
            if (value > 0)
            {
                return new Price(value){ Currency = _pluginPriceList.Currency };
            }
            else
            {
                return null;
            }
        }

        public IPrice GetUpdatePrice(string pluginId, Version updateVersion)
        {
            if (_pluginPriceList == null)
            {
                return null;
            }             
            // The installed version is the lower bound of the range whose prices are added.
            var basePlugin = PluginHost.Instance.LoadedPlugins.FirstOrDefault(p => p.Id == pluginId);
            if (basePlugin == null)
            {
                throw new ArgumentException($"Plugin with id : {pluginId} is not installed", nameof(pluginId));
            }
            // Example: installed 1.0, priced 1.1 at 10, unpriced 1.2, priced 1.3 at 5; updating to
            // 1.3 costs 15.
            var updates = _availablePluginVersions.Where((p) => p.PluginId == pluginId && p.Version > basePlugin.Version && p.Version <= updateVersion); ;
            decimal value = 0;
            decimal updateValue;
            foreach (var update in updates)
            {
                if (_pluginPriceList.Values.TryGetValue(PriceListKey(update.PluginId, update.Version), out updateValue))
                {
                    value += updateValue;
                }
            }
            if (value > 0)
            {
                return new Price(value){ Currency = _pluginPriceList.Currency };
            }
            else
            {
                return null;
            }
        }

        public Uri GetRemoteFileUri(string pluginId, Version pluginVersion, int buildingDesignVersion)
        {
            // Remote layout: plugin id, "Setup", host version, then "<id>_<version>.exe".
            string urlString = Path.Combine(Instance.RemoteDataPath, pluginId, "Setup", buildingDesignVersion.ToString(), pluginId + "_" + pluginVersion.ToString() + ".exe");
            return new Uri(urlString);
        }

        public Uri GetBuildingDesignUpdateFileUri()
        {
            string urlString = Path.Combine(Instance.RemoteDataPath, "BuildingDesign.exe");
            return new Uri(urlString);
        }

        /// <summary>
        /// Vrací úplnou cestu k souboru s instalačním programem daného pluginu lokálně uloženého v adresáři TEMP.
        /// </summary>
        public string GetLocalFilePath(string pluginId, Version pluginVersion)
        {
            // Uses the same file name as the remote installer from GetRemoteFileUri.
            return Path.Combine(TempDirectory, $"{pluginId}_{pluginVersion.ToString()}.exe");
        }

        /// <summary>
        /// Vrací úplnou cestu k lokálnímu souboru s aktualizací BuildingDesignu
        /// </summary>
        public string GetLocalBuildingDesignUpdateFilePath()
        {
            return Path.Combine(TempDirectory, $"BuildingDesign.exe");
        }

        /// <summary>
        /// Installers run only when the marker file from CreateDeploymentVersionFile for the
        /// running host version exists; without it they are deleted unrun, because the temp folder
        /// is cleared at the end either way.
        /// </summary>
        public void InstallDownloadedFiles()
        {
            var tempDir = TempDirectory;
            if (!Directory.Exists(tempDir))
            {
                return;
            }

            var files = Directory.EnumerateFiles(tempDir, "*.exe");
            if (File.Exists(Path.Combine(tempDir, Instance.BuildingDesignVersion.ToString())))
            {
                var bdUpdatePath = GetLocalBuildingDesignUpdateFilePath();
                foreach (var file in files)
                {
                    // The host update installer is skipped here and is only removed by the
                    // clearing below.
                    if (file == bdUpdatePath)
                    {
                        // Skip building design update
                        continue;
                    }
                    using (new MouseCursor(Cursors.Wait))
                    {
                        try
                        {
                            // Each installer runs with "/VerySilent" and is awaited, so installers
                            // never run at the same time; a failure to start is ignored and the
                            // next file is tried.
                            using (Process process = Process.Start(new ProcessStartInfo(file, "/VerySilent") { UseShellExecute = true }))
                            {
                                process.WaitForExit();
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            ClearTempDirectory();
        }

        public IEnumerable<IMultiCulture<string>> GetChanges(string pluginId, Version installedVersion, Version availableVersion)
        {
            var changes = new List<IMultiCulture<string>>();
            // Collects change notes of each version in the range (installed, available], in the
            // order the server data listed them.
            foreach (PluginVersion availChange in _availablePluginVersions.Where(v => v.PluginId == pluginId && v.Version > installedVersion && v.Version <= availableVersion))
            {
                foreach (var change in availChange.Changes)
                {
                    // Entries with no text for the current culture are left out.
                    if (!string.IsNullOrEmpty(change.Current))
                    {
                        changes.Add(change);
                    }
                }
            }
            return changes;
        }

        public string CreatePurchasePluginEmailText(IPlugin plugin)
        {
            var user = this.User;
            var emailText = new StringBuilder();

            // A null price from GetPrice picks the resource text without a price.
            var price = GetPrice(plugin.Id);
            if (price == null)
            {
                emailText.Append(string.Format(Properties.Resources.PurchasePluginEmailText1, plugin.Name, plugin.Version));
            }
            else
            {
                emailText.Append(string.Format(Properties.Resources.PurchasePluginEmailText1WithPrice, plugin.Name, plugin.Version, price));
            }
            emailText.Append("\n");
            // Contact details come from the User object; the user name is added last from the
            // login property.
            emailText.Append(string.Format(Properties.Resources.PurchasePluginEmailText2, user.Name, user.Address, user.PhoneNumber, user.Email, user.CompanyRegistrationNumber, user.VATRegistrationNumber));
            emailText.Append("\n");
            if (user.UseDeliveryAddress)
            {
                emailText.Append($"{Properties.Resources.DeliveryAddress} : {user.DeliveryAddress}");
            }
            emailText.Append("\n");
            emailText.Append($"{Properties.Resources.UserName} : {Instance.UserName}");
            return emailText.ToString();
        }

        public bool CreateDeploymentVersionFile(int version)
        {
            // The file content does not matter; InstallDownloadedFiles only checks whether a file
            // with this name exists.
            string path = Path.Combine(TempDirectory, version.ToString());
            // File.Create replaces an existing marker and throws if the temp folder is missing, so
            // PrepareTempDirectory must run first.
            using (FileStream fs = File.Create(path))
            {
                byte[] info = new UTF8Encoding(true).GetBytes("This is some text in the file.");
                // Add some information to the file.
                fs.Write(info, 0, info.Length);
            }
            return File.Exists(path);
        }

        public void Clear()
        {
            // Disposes the cached crypto objects; the Aes and Sha properties create new ones on
            // next use, and the new AES gets the same key because the key is derived again from
            // the same inputs.
            if (_aes != null)
            {
                _aes.Dispose();
                _aes = null;
            }
            if (_sha512 != null)
            {
                _sha512.Dispose();
                _sha512 = null;
            }
        }

        /// <summary>
        /// Salted with the application name, hashed as UTF-16 with SHA-512, and returned as 128
        /// uppercase hex characters.
        /// </summary>
        public string HashString(string value)
        {
            // Null or empty input is returned unchanged, so no hash is made for it.
            if (value.IsNullOrEmpty())
            {
                return value;
            }

            value += _applicationName;

            var data = Encoding.Unicode.GetBytes(value);
            var hash = Sha.ComputeHash(data);
            for (int i = 0; i < hash.Length; i++)
            {
                // Uses the shared _stringBuilder, which is cleared after each call so it starts
                // empty next time.
                _stringBuilder.Append(hash[i].ToString("X2"));
            }
            value = _stringBuilder.ToString();
            _stringBuilder.Clear();
            return value;
        }

        public string EncryptString(string value)
        {
            if (value.IsNullOrEmpty())
            {
                return value;
            }

            // Only readable again by DecryptString for the same user on the same machine, since
            // the key and IV come from both; the fixed IV means equal inputs give equal outputs.
            var data = AstraSW.Common.Encryption.Helper.Encrypt(value, Aes, Encoding.UTF8);
            return Convert.ToBase64String(data);
        }

        public string DecryptString(string value)
        {
            if (value.IsNullOrEmpty())
            {
                return value;
            }
            // Throws FormatException if the text is not valid Base64.
            var valueBytes = Convert.FromBase64String(value);
            return AstraSW.Common.Encryption.Helper.Decrypt(valueBytes, Aes, Encoding.UTF8);
        }
        #endregion Public Task Methods

        #region Public Static Methods

        /// <summary>
        /// Builds the key from the salt plus optional user and baseboard WMI data, hashes it with
        /// SHA-512 (64 bytes), and returns the first size bytes; for default AES that is 32 bytes
        /// for the key and 16 for the IV.
        /// </summary>
        public static byte[] CreateKey(int size, string salt, bool userSpecific, bool machineSpecific)
        {
            string hashKey = salt;
            if (userSpecific)
            {
                string data = GetHardwareId("Win32_UserAccount", "Caption", "Name", "Domain", "InstallDate");
                // A null WMI result adds nothing, because concatenating null gives the same
                // string.
                hashKey += data;
            }

            if (machineSpecific)
            {
                string data = GetHardwareId("Win32_BaseBoard", "Model", "Manufacturer", "Name", "SerialNumber");
                hashKey += data;
            }

            using (var sha = System.Security.Cryptography.SHA512.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(hashKey));
                // Any size above 64 bytes ends in the exception below.
                if (hash.Length >= size)
                {
                    var key = new byte[size];
                    Array.Copy(hash, key, size);
                    return key;
                }
                else
                {
                    throw new NotImplementedException("Not able to make secure key longer than 64 bytes.");
                }
            }
        }

        public static bool IsInvisibleUpdate(Version installedVersion, Version availableVersion)
        {
            return installedVersion.Major == availableVersion.Major && installedVersion.Minor == availableVersion.Minor && installedVersion.Build == availableVersion.Build && installedVersion.Revision != availableVersion.Revision;
        }

        public static bool IsFreeUpdate(Version installedVersion, Version availableVersion)
        {
            return installedVersion.Major == availableVersion.Major && installedVersion.Minor == availableVersion.Minor && (installedVersion.Build != availableVersion.Build || installedVersion.Revision != availableVersion.Revision);
        }

        public static string PriceListKey(string pluginId, Version version)
        {
            // Key format in the price list, e.g. "Walls.1.2.0.0" with all four version parts.
            return $"{pluginId}.{version}";
        }

        public static string FormatPlugin(string pluginName, Version pluginVersion)
        {
            // Shows three version parts; the private overload below uses the id and only two parts
            // for the licence request.
            return $"{pluginName} {pluginVersion.Major}.{pluginVersion.Minor}.{pluginVersion.Build}";
        }

        #endregion Public Static Methods

        #region Protect Methods

        void OnUpdate(object sender, ExecutedRoutedEventArgs e)
        {
            // Every open project document must close first; if closing is cancelled, the update
            // dialog is not shown.
            if (!BuildingDesignInitialization.Instance.Page.ProjectsEditor.UIDocuments.CloseAll())
            {
                return;
            }

            var control = new UpdateControl();
            var window = AstraSW.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(control, Properties.Resources.UpdateHeader, null, null, null, true, 0, 0, ResizeMode.NoResize, WindowStyle.SingleBorderWindow, SizeToContent.WidthAndHeight, WindowStartupLocation.CenterScreen);
            window.SnapsToDevicePixels = true;
            // Modal, so the update runs before the user can return to the main window.
            window.ShowDialog();
        }

        protected override object DoClone()
        {
            throw new NotImplementedException();
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            // The base call runs first so listeners see the credential change before registration
            // starts.
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(UserName) || propertyName == nameof(UserPassword))
            {
                // Every change while both credentials are non-empty sends the registration
                // requests again.
                if (UserDataValid)
                {
                    RegisterPlugins();
                }
                OnPropertyChanged(nameof(UserDataValid));
            }
        }

        #endregion Protect Methods

        #region Private Methods

        System.Security.Cryptography.SymmetricAlgorithm Aes
        {
            get
            {
                // Created on first use with CBC and PKCS7; key and IV use different salts but the
                // same user and machine data.
                if (_aes == null)
                {
                    _aes = System.Security.Cryptography.Aes.Create();
                    _aes.Mode = CipherMode.CBC;
                    _aes.Padding = PaddingMode.PKCS7;
                    _aes.Key = CreateKey(_aes.KeySize / 8, "Key", true, true);
                    _aes.IV = CreateKey(_aes.BlockSize / 8, "Initialization vector", true, true);
                }
                return _aes;
            }
        }

        SHA512 Sha
        {
            get
            {
                if (_sha512 == null)
                {
                    _sha512 = SHA512.Create();
                }
                return _sha512;
            }
        }

        void ReadServerData(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).DownloadFileCompleted -= ReadServerData;

            // Cleared before the outcome is known, so after a failed download the version queries
            // return nothing.
            _availablePluginVersions.Clear();

            var localFilePath = e.UserState as string;

            if (!e.Cancelled && e.Error == null)
            {
                List<AvailablePlugin> availablePlugins = new List<AvailablePlugin>();
                // Read server data
                using (var xmlSource = new CompressedXmlDataSource(Guid.Empty, true))
                {
                    xmlSource.FileName = localFilePath;
                    xmlSource.Reader.AddXMLBasicTypeDeserializators();
                    AstraSW.Common.Helper.AddXMLActivators(xmlSource.Reader);
                    xmlSource.Reader.AddListActivator<IMultiCulture<string>>();
                    xmlSource.Reader.AddArrayActivator<MultiCulture<string>>();
                    Helper.AddXMLActivators(xmlSource.Reader);

                    try
                    {
                        // Any exception while reading marks the data Invalid and returns before
                        // the file is deleted below.
                        _pluginPriceList = xmlSource.Query<PriceList<string>>().FirstOrDefault();
                        _availablePluginVersions.Add(xmlSource.Query<PluginVersion>());
                        availablePlugins.Add(xmlSource.Query<AvailablePlugin>());
                    }
                    catch
                    {
                        ServerDataState = ServerDataState.Invalid;
                        return;
                    }
                }

                bool newUpdates = false;
                // Plugins not installed are offered through AddAvailablePlugin; installed ones are
                // compared with their highest version for any host version.
                foreach (var plugin in availablePlugins)
                {
                    var installedPlugin = PluginHost.Instance.LoadedPlugins.FirstOrDefault(p => p.Id == plugin.Id);
                    if (installedPlugin == null)
                    {
                        PluginHost.Instance.AddAvailablePlugin(plugin);
                    }
                    else
                    {
                        var update = GetHighestAvailableVersion(plugin.Id);

                        if (update != null && update.Version > installedPlugin.Version)
                        {
                            // With several updated plugins, the value from the last one checked is
                            // kept.
                            _availableBuildingDesignVersion = update.BuildingDesignVersion;
                            newUpdates = true;
                        }
                    }
                }
                if (newUpdates)
                {
                    ServerDataState = ServerDataState.UpdatesAvailable;
                }
                else
                {
                    ServerDataState = ServerDataState.Valid;
                }
            }
            else if (--_serverDataTryOuts > 0)
            {
                // _serverDataTryOuts starts at 3 and is decremented before the test, so a download
                // is tried at most three times in total.
                UpdateServerData();
                return;
            }
            else
            {
                // None of the retry attempts succeeded, show warning
                ServerDataState = ServerDataState.Invalid;
                // The connection warning is shown only if no plugin is enabled, since otherwise
                // the program can still be used.
                if (!PluginHost.Instance.HasEnabledPlugins)
                {
                    MessageBox.Show(Properties.Resources.InternetConnectionWarning, ApplicationInfo.Instance.Name, MessageBoxButton.OK, MessageBoxImage.Exclamation) ;
                }
                return;
            }

            // Delete server data
            try
            {
                File.Delete(localFilePath);
            }
            catch { }


            if (ServerDataState == ServerDataState.UpdatesAvailable)
            {
                if (MessageBox.Show(Properties.Resources.ShouldUpdate, ApplicationInfo.Instance.Name, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // CanExecute is true here because the state was just set to UpdatesAvailable,
                    // so this opens the update dialog through OnUpdate.
                    UpdateCommand.Execute(null, AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Page.WelcomePage);
                }
            }
            else if (ServerDataState == ServerDataState.Valid && PluginHost.Instance.HasPluginsAvailableForDownload)
            {
                string[] knownPluginIds = null;
                IEnumerable<IUserSettings> userSettings;
                // The ids of plugins the user already knows about come from the "KnownPlugins"
                // user setting; this method only reads that setting.
                if (AppInitialization<MainPage, BuildingDesignInitialization>.Instance.UserSettings.TryGetValue("KnownPlugins", out userSettings))
                {
                    var knownSettings = AstraSW.UI.WPF.UserSettings.Helper.GetSettings<ValueUserSettings<string[]>>(userSettings, "KnownPlugins");
                    if (knownSettings != null)
                    {
                        knownPluginIds = knownSettings.Value;
                    }
                }
                if (knownPluginIds == null)
                {
                    knownPluginIds = new string[0];
                }

                // The user is asked only when at least one downloadable plugin is missing from
                // that list.
                var newPlugins = PluginHost.Instance.PluginsAvailableForDownload.Where(p => !knownPluginIds.Contains(p.Id)).ToArray();

                if (newPlugins.Length > 0 && MessageBox.Show(Properties.Resources.InstallNewPlugins, ApplicationInfo.Instance.Name, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    PluginHost.Instance.InstallAllAvailablePlugins();
                }
            }
        }

        void RegisterPlugin(IPlugin plugin)
        {
            if (plugin.IsFree)
            {
                // A free plugin needs no server check: its key is computed locally from the
                // machine id.
                plugin.CertificationKey = Instance.GenerateCertificationKey(plugin.Id, plugin.Version);
            }
            else
            {
                // Without both credentials a paid plugin stays unregistered until
                // DoOnPropertyChanged calls this again.
                if (!UserDataValid)
                {
                    return;
                }

                using (var client = new WebClient())
                {
                    string svcCredentials = Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes("<SERVICE_USER>:<SERVICE_PASSWORD>"));
                    client.Proxy = Instance.Proxy;
                    client.Headers.Add(HttpRequestHeader.UserAgent, Helper.WebClientIdentifier);
                    client.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                    client.Headers.Add(HttpRequestHeader.Accept, "text/xml");
                    client.Headers.Add(HttpRequestHeader.Accept, "multipart/form-data");
                    client.Headers.Add(HttpRequestHeader.ContentType, "multipart/form-data");
                    client.Headers.Add(HttpRequestHeader.Authorization, "Basic " + svcCredentials);
                    // role_name is the plugin id with Major.Minor, and id_serial ties the licence
                    // to this machine's DeploymentId.
                    var data = $"user_name={UserName}&role_name={FormatPlugin(plugin)}&id_serial={DeploymentId}";
                    client.UploadDataCompleted += OnProcessPluginRegistration;
                    // The plugin id goes in as user state so OnProcessPluginRegistration knows
                    // which plugin the reply is for.
                    client.UploadDataAsync(new Uri("https://nordvale.example/licenses/license"), "POST", Encoding.UTF8.GetBytes(data), plugin.Id);
                }
            }
        }

        string GenerateCertificationKey(string pluginId, Version pluginVersion)
        {
            // Because DeploymentId is part of the text, a key computed on one machine does not
            // match on another.
            return HashString($"Deployment ID : {DeploymentId}, Plugin ID : {pluginId}, PluginVersion : {pluginVersion.Major}.{pluginVersion.Minor}");
        }

        void OnProcessPluginRegistration(object sender, UploadDataCompletedEventArgs e)
        {
            ((WebClient)sender).UploadDataCompleted -= OnProcessPluginRegistration;
            // A failed or cancelled request leaves the plugin without a key and unloaded.
            if (e.Error != null || e.Cancelled)
            {
                return;
            }

            // Plugin identifier, see RegisterPlugin
            var pluginId = e.UserState as string;

            using (var reader = new StringReader(Encoding.UTF8.GetString(e.Result)))
            {
                var doc = new XmlDocument();
                // External resources are not fetched while the reply is parsed.
                doc.XmlResolver = null;
                doc.Load(reader);
                foreach (XmlNode rootNode in doc.ChildNodes)
                {
                    foreach (XmlNode node in rootNode.ChildNodes)
                    {
                        // Looks for a "code" element one level below each top-level node.
                        if (node.Name == "code")
                        {
                            // int.Parse throws if the code is not an integer; a negative code
                            // leaves the plugin unloaded.
                            var code = int.Parse(node.InnerText);
                            if (code >= 0)
                            {
                                // Plugin is licensed and can be loaded
                                var plugin = PluginHost.Instance.LoadedPlugins.FirstOrDefault(p => p.Id == pluginId);
                                if (plugin != null)
                                {
                                    // The key is set before LoadPlugin so the plugin holds a key
                                    // that matches IsCertificationKeyValid.
                                    plugin.CertificationKey = Instance.GenerateCertificationKey(pluginId, plugin.Version);
                                    PluginHost.Instance.LoadPlugin(plugin);
                                }
                            }
                        }
                    }
                }
            }
        }

        static string GetHardwareId(string wmiClass, params string[] wmiProperties)
        {
            string data = null;
            // Values are grouped by property first, then by instance: with Manufacturer "M", Name
            // "B" and SerialNumber "S" and a null Model, the result is "M-B-S"; null means no
            // value was found.
            using (var managementClass = new ManagementClass(wmiClass))
            {
                var managementCollection = managementClass.GetInstances();

                foreach (var wmiProperty in wmiProperties)
                {
                    foreach (var managementObject in managementCollection)
                    {
                        var value = managementObject[wmiProperty];
                        if (value != null)
                        {
                            if (string.IsNullOrEmpty(data))
                            {
                                data = value.ToString();
                            }
                            else
                            {
                                data += "-" + value.ToString();
                            }
                        }
                    }
                }
            }
            return data;
        }
        #endregion  Private Methods

        #region Private Properties

        static string FormatPlugin(IPlugin plugin)
        {
            return $"{plugin.Id} {plugin.Version.Major}.{plugin.Version.Minor}";
        }

        #endregion Private Properties

        #region Private Fields

        private ServerDataState _serverDataState;
        private readonly User _user;
        /// <summary>
        /// -1 marks that no host version for updates is known yet.
        /// </summary>
        private int _availableBuildingDesignVersion = -1;
        private string _deploymentId;
        private string _pluginDataDirectory;
        private string _userSettingsDirectory;
        private string _userName;
        private string _userPassword;
        /// <summary>
        /// Address, where building design updates are stored.
        /// </summary>
        private string _remoteDataPath;
        /// <summary>
        /// Name of folder in case of HTTP server, where building design updates are stored.
        /// Otherwise empty string.
        /// </summary>
        private string _remoteDataDirectoryName;
        private string _applicationName;
        /// <summary>
        /// Filled only by ReadServerData; all version and price queries read it.
        /// </summary>
        private IList<PluginVersion> _availablePluginVersions;
        private PriceList<string> _pluginPriceList;
        private SymmetricAlgorithm _aes;
        private SHA512 _sha512;
        private IWebProxy _proxy;
        /// <summary>
        /// Number of download attempts left for ReadServerData's retries.
        /// </summary>
        int _serverDataTryOuts = 3;
        /// <summary>
        /// Scratch buffer for HashString, cleared after each use.
        /// </summary>
        StringBuilder _stringBuilder = new StringBuilder();

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Sets the server path and proxy, then places plugin data under the shared documents
        /// folder and user settings under the per-user local application data folder.
        /// </summary>
        DeploymentManager()
        {
            _user = new User();
            _availablePluginVersions = new List<PluginVersion>();
            _applicationName = "BuildingDesign";
            _remoteDataPath = "http://installations.nordvale.example/" + _applicationName + "/";
            _remoteDataDirectoryName = _applicationName;
            // The system proxy is used for every download and for the licence request.
            _proxy = WebRequest.GetSystemWebProxy();

            _pluginDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Nordvale Studio", _applicationName);
            _userSettingsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Nordvale Studio", _applicationName);
            // Created here so TempDirectory and the server data file always have a parent folder.
            if (!Directory.Exists(PluginDataDirectory))
            {
                Directory.CreateDirectory(PluginDataDirectory);
            }
            if (!Directory.Exists(UserSettingsDirectory))
            {
                Directory.CreateDirectory(UserSettingsDirectory);
            }
        }


        #endregion Constructors
    }


    #endregion Public Classes
}
