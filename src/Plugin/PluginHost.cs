/*
 * Finds, loads, installs and unloads plugins for the application through one shared instance. At
 * startup, plugin assemblies found in the plugin data folders are loaded, and a plugin type named
 * after each file is created; enabled plugins are loaded into the host. To install plugins, the
 * host works out which package versions to download, downloads them in a progress window, and
 * installs them in a popup. The ids and names of the plugins being installed are kept between
 * these steps, so that the matching assemblies can be reloaded and taken off the available list at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.Documents;
using AstraSW.Common.Events;
using AstraSW.DesignCenter;
using AstraSW.UI.WPF;

namespace BuildingDesign.Plugin
{
  public class PluginHost : NotifyPropertyChange
  {
    /// <summary>
    /// Created once when the class is first used; the private constructor means this is the only
    /// instance, and the load and unload methods pass it to plugins.
    /// </summary>
    public static PluginHost Instance = new PluginHost();

    public int MaxTrialDays { get { return 30; } }

    public bool HasPluginsAvailableForDownload { get { return _pluginsAvailableForDownload.Count > 0; } }

    /// <summary>
    /// Casts every loaded plugin to IEnableable, so a loaded plugin that does not implement that
    /// interface makes this throw InvalidCastException.
    /// </summary>
    public bool HasEnabledPlugins { get { return _loadedPlugins.Any(p => ((IEnableable)p).IsEnabled); } }

    public IEnumerable<IPlugin> PluginsAvailableForDownload { get { return _pluginsAvailableForDownload; } }

    public IEnumerable<IPlugin> LoadedPlugins { get { return _loadedPlugins; } }

    /// <summary>
    /// Returns plugins that are loaded and enabled
    /// </summary>
    public IEnumerable<IPlugin> EnabledPlugins { get { return _loadedPlugins.Where(plugin => ((IEnableable)plugin).IsEnabled); } }

    /// <summary>
    /// Reads the running WPF application's resources, not the private _resources field.
    /// </summary>
    public ResourceDictionary Resources { get { return Application.Current.Resources; } }

    public IList<Method> Methods
    {
      get { return _methods; }
    }

    public Dictionary<DocumentType, Func<Stream, IDocument>> ImportDocumentTypes { get { return _importDocumentTypes; } }

    private Dictionary<DocumentType, Func<Stream, IDocument>> _importDocumentTypes;
    private NotifyChangeList<IPlugin> _loadedPlugins;
    private NotifyChangeList<IPlugin> _pluginsAvailableForDownload;
    private ResourceDictionary _resources;
    private IList<Method> _methods;

    /// <summary>
    /// Holds (id, name) pairs for the install batch in progress; the install methods fill it, and
    /// the completion handlers use it and then clear it.
    /// </summary>
    private List<Tuple<string, string>> _installedPlugins = new List<Tuple<string, string>>();

    private PluginHost()
    {
      _loadedPlugins = new NotifyChangeList<IPlugin>();
      _pluginsAvailableForDownload = new NotifyChangeList<IPlugin>();
      _resources = new ResourceDictionary();
      _methods = new List<Method>();
      _importDocumentTypes = new Dictionary<DocumentType, Func<Stream, IDocument>>();
    }

    /// <summary>
    /// Initialize plugins
    /// </summary>
    public void LoadPlugins()
    {
      DoLoadPlugins("BuildingDesign.*.dll");
    }

    public void UnloadPlugins()
    {
      foreach (var plugin in _loadedPlugins)
      {
        plugin.OnUnLoaded(this);
      }
      _loadedPlugins.Clear();
    }

    /// <summary>
    /// Calls OnLoaded only for enabled plugins; a disabled plugin is still added to the loaded list
    /// by DoLoadPlugins, so it can be enabled later.
    /// </summary>
    public void LoadPlugin(IPlugin plugin)
    {
      if (((IEnableable)plugin).IsEnabled)
      {
        plugin.OnLoaded(Instance);
      }
    }

    public void UnloadPlugin(IPlugin plugin)
    {
      plugin.OnUnLoaded(Instance);
    }

    /// <summary>
    /// Adds the plugin only when a version can be installed, rebuilding it so that it carries that
    /// version number; plugins with no installable version are dropped without notice.
    /// </summary>
    public void AddAvailablePlugin(AvailablePlugin plugin)
    {
      var version = DeploymentManager.Instance.GetHighestInstallableVersion(plugin.Id);
      //Is plugin available for installation?
      if (version != null)
      {
        plugin = new AvailablePlugin(plugin.Id,
                                     plugin.Name,
                                     plugin.Description,
                                     plugin.ShortDescription,
                                     plugin.InfoPath,
                                     plugin.Brush,
                                     version.Version,
                                     plugin.Prerequisities.ToArray());
        _pluginsAvailableForDownload.Add(plugin);
        OnPropertyChanged("HasPluginsAvailableForDownload");
      }
    }

    /// <summary>
    /// Builds matching lists of remote URIs and local paths, one pair per package version, then
    /// starts an async download. The welcome page stays disabled until the download fails or is
    /// cancelled, or until installation finishes.
    /// </summary>
    public void InstallPlugin(string pluginId, string pluginName)
    {
      _installedPlugins.Clear();
      var versions = PluginVersionIncrementations(pluginId, null, DeploymentManager.Instance.BuildingDesignVersion);
      var uris = new List<Uri>();
      var filePaths = new List<string>();
      foreach (var version in versions)
      {
        uris.Add(DeploymentManager.Instance.GetRemoteFileUri(pluginId, version.Version, version.BuildingDesignVersion));
        filePaths.Add(DeploymentManager.Instance.GetLocalFilePath(pluginId, version.Version));
      }
      _installedPlugins.Add(Tuple.Create(pluginId, pluginName));
      DeploymentManager.Instance.PrepareTempDirectory();
      using (var webClient = new System.Net.WebClient())
      {
        webClient.Headers.Add(System.Net.HttpRequestHeader.UserAgent, Helper.WebClientIdentifier);
        webClient.Proxy = DeploymentManager.Instance.Proxy;
        AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Page.WelcomePage.IsEnabled = false;
        var window = new MultiDownloadProgressWindow();
        window.Header = string.Format(Properties.Resources.PluginInstalation, pluginName);
        window.WebClient = webClient;
        window.DownloadAllFilesCompleted += OnDownloadAllFilesCompleted;
        window.DownloadFilesAsync(uris, filePaths);
        window.Show();
      }

    }

    /// <summary>
    /// Like InstallPlugin, but every available plugin is downloaded in one batch, and the header
    /// gets an empty name because there are several plugins.
    /// </summary>
    public void InstallAllAvailablePlugins()
    {
      _installedPlugins.Clear();
      var uris = new List<Uri>();
      var filePaths = new List<string>();
      IList<PluginVersion> versions;
      foreach (var avPlugin in PluginsAvailableForDownload)
        {
          _installedPlugins.Add(Tuple.Create(avPlugin.Id, avPlugin.Name));
          versions = PluginVersionIncrementations(avPlugin.Id, null, DeploymentManager.Instance.BuildingDesignVersion);
          foreach (var version in versions)
          {
            uris.Add(DeploymentManager.Instance.GetRemoteFileUri(avPlugin.Id, version.Version, version.BuildingDesignVersion));
            filePaths.Add(DeploymentManager.Instance.GetLocalFilePath(avPlugin.Id, version.Version));
          }
        }
        DeploymentManager.Instance.PrepareTempDirectory();
        using (var webClient = new System.Net.WebClient())
        {
          webClient.Headers.Add(System.Net.HttpRequestHeader.UserAgent, Helper.WebClientIdentifier);
          webClient.Proxy = DeploymentManager.Instance.Proxy;
          AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Page.WelcomePage.IsEnabled = false;
          var window = new MultiDownloadProgressWindow();
          window.Header = string.Format(Properties.Resources.PluginInstalation, string.Empty);
          window.WebClient = webClient;
          window.DownloadAllFilesCompleted += OnDownloadAllFilesCompleted;
          window.DownloadFilesAsync(uris, filePaths);
          window.Show();
        }
    }

    /// <summary>
    /// Keeps versions built for this application version or older, capped at targetVersion when one
    /// is given, sorted newest first. Returns null unless the newest was built for exactly this
    /// application version. A differential newest version also needs a full package placed before
    /// it. Example: with versions 1.2 (differential), 1.1 (differential) and 1.0 (full) and nothing
    /// loaded, the result is [1.0, 1.2]. If 1.1 is loaded, the loop stops at 1.1 and the result is
    /// [1.2].
    /// </summary>
    public IList<PluginVersion> PluginVersionIncrementations(string pluginId, Version targetVersion, int buildingDesignVersion)
    {
      var versions = new List<PluginVersion>();
      PluginVersion[] availableVersions = null;
      if (targetVersion != null)
        availableVersions = DeploymentManager.Instance.GetAllVersions(pluginId).Where(p => p.BuildingDesignVersion <= buildingDesignVersion && p.Version <= targetVersion).OrderByDescending(v => v.Version).ToArray();
      else
        availableVersions = DeploymentManager.Instance.GetAllVersions(pluginId).Where(p => p.BuildingDesignVersion <= buildingDesignVersion).OrderByDescending(v => v.Version).ToArray();
      var highestVersion = availableVersions.FirstOrDefault();
      if ((highestVersion == null) || (highestVersion.BuildingDesignVersion != buildingDesignVersion))
        return null;
      versions.Add(highestVersion);
      if (highestVersion.IsDifferential)
      {
        // A loaded copy that is already at or above a candidate version means the differential can
        // be applied to it directly, so the search stops and no full package is added.
        var installedPlugin = LoadedPlugins.FirstOrDefault(p => p.Id == pluginId);
        if (installedPlugin != null)
        {
          for (var i = 1; i < availableVersions.Length; i++)
          {
            var item = availableVersions[i];
            if (installedPlugin.Version >= item.Version)
              break;
            if (!item.IsDifferential)
            {
              versions.Insert(0, item);
              break;
            }
          }
        }
        else
        {
          for (var i = 1; i < availableVersions.Length; i++)
          {
            var item = availableVersions[i];
            if (!item.IsDifferential)
            {
              versions.Insert(0, item);
              break;
            }
          }
        }
      }
      return versions;
    }

    /// <summary>
    /// Returns the prerequisite ids that match no enabled plugin, so a prerequisite that is loaded
    /// but disabled still counts as missing.
    /// </summary>
    public string[] MissingPrerequisities(IPlugin plugin)
    {
      return plugin.Prerequisities.Where(p => !PluginHost.Instance.EnabledPlugins.Any(loadedPlugin => loadedPlugin.Id == p)).ToArray();
    }

    #region Installation

    /// <summary>
    /// Unsubscribes first so the handler runs once per download. On failure or cancel, the batch is
    /// dropped, the temp files are removed and the welcome page is re-enabled. An error message is
    /// shown only for a failure, not for a cancel.
    /// </summary>
    private void OnDownloadAllFilesCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
    {
      (sender as MultiDownloadProgressWindow).DownloadAllFilesCompleted -= OnDownloadAllFilesCompleted;
      if (e.Error != null || e.Cancelled)
      {
        _installedPlugins.Clear();
        DeploymentManager.Instance.ClearTempDirectory();
        AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Page.WelcomePage.IsEnabled = true;
        if (!e.Cancelled)
          MessageBox.Show(Properties.Resources.DownloadingFilesFailed);
        return;
      }
      var popup = new InstalationPopup();
      // Names the plugin in the header only when exactly one plugin is in the batch.
      if (_installedPlugins.Count == 1)
        popup.Header = string.Format(Properties.Resources.PluginInstalation, _installedPlugins.First().Item2);
      else
        popup.Header = string.Format(Properties.Resources.PluginInstalation, string.Empty);
      popup.InstalationCompleted += OnPluginInstalationCompleted;
      popup.InstallFiles();
    }

    /// <summary>
    /// Runs after the files are installed; it reloads the assemblies before clearing the batch,
    /// because LoadInstalledPlugins reads that list.
    /// </summary>
    private void OnPluginInstalationCompleted(object sender, EventArgs e)
    {
      (sender as InstalationPopup).InstalationCompleted -= OnPluginInstalationCompleted;
      LoadInstalledPlugins();
      _installedPlugins.Clear();
    }

    /// <summary>
    /// For each installed id, any loaded instance is taken off the list and unloaded before the new
    /// assembly is loaded, so a plugin id appears at most once. Plugin registration with the
    /// deployment manager runs once, after the whole batch.
    /// </summary>
    private void LoadInstalledPlugins()
    {
      var removedPlugin = false;
      foreach (var installedPlugin in _installedPlugins)
      {
        var id = installedPlugin.Item1;
        //An updated plugin replaces its loaded instance
        var loadedPlugin = _loadedPlugins.FirstOrDefault(p => p.Id == id);
        if (loadedPlugin != null && _loadedPlugins.Remove(loadedPlugin))
          UnloadPlugin(loadedPlugin);
        //Initialize newly installed plugins
        DoLoadPlugins(string.Format("BuildingDesign.{0}.dll", id));
        //Remove plugin from availablePlugins
        if (_pluginsAvailableForDownload.Remove(p => p.Id == id))
          removedPlugin = true;
      }
      if (removedPlugin)
        OnPropertyChanged("HasPluginsAvailableForDownload");
      DeploymentManager.Instance.RegisterPlugins();
    }
    #endregion

    #region Assemblies (Initialization)

    /// <summary>
    /// Searches only the top level of each subfolder of the plugin data directory, skipping the
    /// temp download folder. An assembly that fails to load, or a plugin that fails to initialize,
    /// is logged and reported, and the rest continue. A plugin whose LoadPlugin throws is not added
    /// to the loaded list.
    /// </summary>
    private void DoLoadPlugins(string pluginFilter)
    {
      var pluginDataDirectory = DeploymentManager.Instance.PluginDataDirectory;
      var plugins = new List<IPlugin>();
      var pluginDlls = new List<string>();
      foreach (var pluginDirectory in Directory.GetDirectories(pluginDataDirectory))
      {
        if (pluginDirectory == DeploymentManager.Instance.TempDirectory)
          continue;
        pluginDlls.AddRange(Directory.GetFiles(pluginDirectory, pluginFilter));
      }
      var pluginInterfaceType = typeof(IPlugin);
      foreach (var dll in pluginDlls)
      {
        try
        {
          var assembly = Assembly.LoadFrom(dll);
          if (assembly != null)
          {
            //Get plugin id from file name
            var extensionDot = dll.LastIndexOf(".");
            // Takes the text between the last two dots as the id; for example,
            // "BuildingDesign.Foo.dll" gives "Foo", so the type looked up is
            // "BuildingDesign.Foo.Foo".
            var idStart = dll.LastIndexOf(".", extensionDot - 1) + 1;
            var id = dll.Substring(idStart, extensionDot - idStart);
            var pluginType = assembly.GetType(String.Format("BuildingDesign.{0}.{0}", id));
            // Assemblies that do not contain that type, or whose type does not implement IPlugin,
            // are skipped without error.
            if (pluginType != null && pluginInterfaceType.IsAssignableFrom(pluginType))
            {
              plugins.Add((IPlugin)Activator.CreateInstance(pluginType));
            }
          }
        }
        catch (Exception e)
        {
          ApplicationLog.Instance.AddException(e);
          AstraSW.UI.WPF.Helper.AskToSendReportEmail(Properties.Resources.PluginLoadFailed);
        }
      }

      //Plugin initialization
      foreach (var plugin in plugins)
      {
        try
        {
          LoadPlugin(plugin);
        }
        catch (Exception e)
        {
          ApplicationLog.Instance.AddException(e);
          AstraSW.UI.WPF.Helper.AskToSendReportEmail(Properties.Resources.PluginLoadFailed);
          continue;
        }
        _loadedPlugins.Add(plugin);
      }
      // Raised after every load pass, because adding plugins may change whether any enabled plugin
      // exists.
      OnPropertyChanged("HasEnabledPlugins");
    }
    #endregion
  }
}
