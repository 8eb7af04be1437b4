/*
 * Base for building-design plugins that keeps a licence state, a trial counted from the first run
 * and a certification key. These are persisted in a compressed XML file in a shared folder, with
 * the file named after a hash of the plugin id. Unless the plugin is created as Available, the
 * constructor reads that file, or writes defaults when there is none. OnLoaded attaches a host,
 * runs the subclass setup hooks in a fixed order, hooks project-editor events and publishes the
 * plugin's import document types. OnUnLoaded removes these registrations and saves the
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;
using AstraSW.Common.Collections;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Common;
using AstraSW.Common.Documents;
using AstraSW.Common.Events;
using AstraSW.Common.ExceptionHandling;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Data;
using AstraSW.DesignCenter;
using AstraSW.Products;
using Microsoft.Win32;
using BuildingDesign.Project;
using BuildingDesign.Report;
using AstraSW.Data.Conversion;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace BuildingDesign.Plugin
{
    public abstract class PluginBase : NotifyPropertyChange, IPlugin
    {
        /// <summary>
        /// Read-only property descriptors for Name and Version, with resource-backed labels, built
        /// once in the static constructor.
        /// </summary>
        public static IProperty NameProperty;		
        public static IProperty VersionProperty;	

        private PluginHost _host;
        /// <summary>
        /// Maps a group name to its bindings, each paired with an ordering index. Entries added
        /// without an index get int.MaxValue, and the map is created lazily by
        /// CommandBindingGroups.
        /// </summary>
        private Dictionary<string, List<Tuple<CommandBinding, int>>> _commandBindingGroups;
        private Dictionary<DocumentType, Func<Stream, IDocument>> _importDocumentTypes;

        /// <summary>
        /// Date of first run, read from the configuration or set to today's date when none is
        /// stored. RemainingTrialDays counts from it.
        /// </summary>
        private DateTime _dateOfInstallation;
        private State _state;
        private Version _version;
        private String _certificationKey;

        private String _configurationFilePath;
        private String _dataPath;

        #region IPlugin Members

        public abstract System.Windows.Media.Brush Brush { get; }
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string ShortDescription { get; }
        public abstract string InfoPath { get; }
        public abstract void SetupReportItems(Project.Project project);
        protected abstract void InitTemplates();
        protected abstract void InitMethods();
        protected abstract void InitProviders();
        protected abstract void DoOnLoaded();
        protected abstract void DoOnUnLoaded();
        protected abstract void InitProperties();
        protected abstract void FillCommandBindingGroups();
        protected abstract void InitPropertiesComparer();
        protected abstract void CallStaticConstructors();

        static PluginBase()
        {
            NameProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOfReadOnly<PluginBase>("Name", new ResourceValue<String>("Name"));
            VersionProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOfReadOnly<PluginBase>("Version", new ResourceValue<String>("Version"));
        }

        /// <summary>
        /// For any state but Available, the configuration is loaded here. Loading reads Id from a
        /// subclass override before the subclass constructor body has run, so that override must
        /// not depend on fields the subclass constructor sets.
        /// </summary>
        protected PluginBase(State state)
        {
            _state = state;
            _importDocumentTypes = new Dictionary<DocumentType, Func<Stream, IDocument>>();

            if (_state != State.Available)
            {
                LoadConfiguration();
            }
        }

        /// <summary>
        /// The dictionary is created before FillCommandBindingGroups runs because AddCommandBinding
        /// and AddCommandBindings write to the field directly. Calling them before this property is
        /// first read throws NullReferenceException.
        /// </summary>
        public Dictionary<string, List<Tuple<CommandBinding, int>>> CommandBindingGroups
        {
            get
            {
                if(_commandBindingGroups == null)
                {
                    _commandBindingGroups = new Dictionary<string, List<Tuple<CommandBinding, int>>>();
                    FillCommandBindingGroups();
                }

                return _commandBindingGroups;
            }
        }
        public PluginHost Host
        {
            get { return _host; }
        }
		public DateTime DateOfFirstRun
        {
            get { return _dateOfInstallation; }
        }
        /// <summary>
        /// MaxTrialDays minus the whole days since the first run, with any result above 30 or below
        /// 0 reported as 0. With MaxTrialDays 30, a first run 10 days ago gives 20. A first run 35
        /// days ago gives -5 and so 0, and a first run 5 days in the future gives 35 and so 0.
        /// </summary>
        public int RemainingTrialDays
        {
            get 
            { 
                int remainingDays = PluginHost.Instance.MaxTrialDays - (DateTime.Today - DateOfFirstRun).Days;
                if(remainingDays > 30 || remainingDays < 0)
                {
                    remainingDays = 0;
                }
                return remainingDays; 
            }
        }
        /// <summary>
        /// Loaded once through the virtual LoadVersion and then cached. A null result is loaded
        /// again on the next read.
        /// </summary>
        public Version Version
        {
            get
            {
                if (_version == null)
                {
                    _version = LoadVersion();
                }                

                return _version;
            }
        }
        /// <summary>
        /// True when the plugin is registered, free, or still inside the trial. The property is
        /// virtual, so subclasses can override this rule.
        /// </summary>
        public virtual bool IsEnabled
        {
            get 
            {
                return State == State.Registered || IsFree || RemainingTrialDays > 0; 
            }
        }
        public State State
        {
            get { return _state; }
            // Apart from the constructor, State is set only by OnPurchased, by a certification key
            // that validates, and by the Purchased flag in the configuration.
            private set
            {

                SetValue("State", (_state != value), value, _state,
                    () => _state = value); 
            }
        }

        public virtual bool IsFree
        {
            get { return false; }
        }

		public Dictionary<DocumentType, Func<Stream, IDocument>> ImportDocumentTypes
        {
            get { return _importDocumentTypes; }
        }

        #endregion

        #region Public methods


        public virtual IEnumerable<string> RequiredRoomAditionalPropertyGroups
		{
			get { return null; }
		}

		public virtual IList<ContextMenuCommandItemData> ContextMenuCommands
        {
            get { return null; }
        }

        public virtual IEnumerable<String> Prerequisities
        {
            get { yield break; }
        }

        /// <summary>
        /// Built on first read from the plugin data directory, the plugin id and a Data subfolder,
        /// and created if missing. Later reads return the cached path without checking the disk
        /// again.
        /// </summary>
        public string DataPath
        {
            get 
            {
                if(_dataPath == null)
                {
                    _dataPath = Path.Combine(DeploymentManager.Instance.PluginDataDirectory, Id, "Data");
                    if (!Directory.Exists(_dataPath))
                    {
                        Directory.CreateDirectory(_dataPath);
                    }
                }

                return _dataPath;
            }
        }
        public String CertificationKey
        {
            get { return _certificationKey; }
            // The name passed to SetValue matches the one DoOnPropertyChanged watches for the key
            // check.
            set 
            {
                SetValue("CertificationKey", (value != _certificationKey), value, _certificationKey, 
                    () => _certificationKey = value);
            }
        }

        #region IPlugin Members

        /// <summary>
        /// Compares ids with ordinal, case-sensitive string equality.
        /// </summary>
        public bool Equals(IId<String> other)
        {
            return String.Equals(this.Id, other.Id);
        }

        /// <summary>
        /// Repeated calls with the current host return at once. The hooks run in this order, with
        /// DoOnLoaded before the Init hooks. Import types are published last, after setup has run.
        /// </summary>
        public void OnLoaded(PluginHost host)
        {
            if(_host == host)
            {
                return;
            }

            _host = host;
            
            CallStaticConstructors();
            DoOnLoaded();
            InitTemplates();
            InitMethods();
            InitProviders();
            InitProperties();
            InitPropertiesComparer();
            RegisterEventHandlers();

            DocumentFactory.Instance.ImportTypes.Add(ImportDocumentTypes.Keys);
            host.ImportDocumentTypes.Add(ImportDocumentTypes);
        }

        /// <summary>
        /// Unlike OnLoaded, this method has no host check. It undoes the import registrations, runs
        /// the subclass teardown, detaches events and saves the configuration. Clearing the host
        /// means a later OnLoaded with the same host runs the setup again.
        /// </summary>
        public void OnUnLoaded(PluginHost host)
        {
            DocumentFactory.Instance.ImportTypes.Remove(ImportDocumentTypes.Keys);
            host.ImportDocumentTypes.Remove(ImportDocumentTypes);

            DoOnUnLoaded();
            UnRegisterEventHandlers();
            SaveConfiguration();
            _host = null;
        }
        public virtual void OnActivated(Project.Project project)
        {
        }
        public virtual void OnDeActivated(Project.Project project)
        {
            RemoveReportItems(project);
        }

        /// <summary>
        /// Installed becomes Purchased, and Available throws. Purchased, Registered and any other
        /// state stay as they are. The purchase reaches the file only when SaveConfiguration runs
        /// at unload.
        /// </summary>
        public void OnPurchased()
        {
            switch (State)
            {
                case State.Available:
                    throw new InvalidOperationException();
                case State.Purchased:
                case State.Registered:
                    break;
                case State.Installed:
                    State = State.Purchased;
                    break;
            }
        }

        #endregion

        #endregion

        #region Overidden methods
        #region XML Serialization
        /// <summary>
        /// Only the Id is written. PluginBase.Activator turns it back into the loaded plugin with
        /// that id.
        /// </summary>
        public virtual void Serialize(ISerializationData data)
        {
            data.Add(Id, "Id", SerializationType.Property);
        }

        #endregion
        #endregion

        #region Private methods

        
        /// <summary>
        /// Built once from the ApplicationData path by replacing its third segment and appending
        /// LocalSettings and a file named after DeploymentManager's hash of the id. On Windows 6
        /// and later, C:\Users\name\AppData\Roaming becomes
        /// C:\Users\Public\AppData\Roaming\LocalSettings\&lt;hash&gt;.xml, while earlier versions
        /// use All Users. The drive segment gets a backslash because Path.Combine on "C:" and
        /// "Users" would give the drive-relative C:Users.
        /// </summary>
        private String ConfigurationFilePath
        {
            get 
            {
                if (_configurationFilePath == null)
                {
                    String appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    String[] path = appDataPath.Split(Path.DirectorySeparatorChar);
                    path[0] = path[0] + "\\";

                    if (Environment.OSVersion.Version.Major < 6)
                    {
                        path[2] = "All Users";
                    }
                    else
                    {
                        path[2] = "Public";
                    }


                    _configurationFilePath = Path.Combine(Path.Combine(path), "LocalSettings", 
                        DeploymentManager.Instance.HashString(Id) + ".xml");
                }

                return _configurationFilePath;
            }
        }

        /// <summary>
        /// By default this is the assembly version of the runtime subclass, because GetType returns
        /// the actual type.
        /// </summary>
        protected virtual Version LoadVersion()
        {
            return GetType().Assembly.GetName().Version;
        }
        /// <summary>
        /// Runs only under BuildingDesignInitialization. It listens to the open-documents
        /// collection and at once attaches to the current editor, passing null as the old one.
        /// </summary>
        protected virtual void RegisterEventHandlers()
        {
            if (AstraSW.UI.WPF.AppInitialization.Instance is BuildingDesignInitialization)
            {
                ProjectsEditor projectEditors = BuildingDesignInitialization.Instance.Page.ProjectsEditor;

                projectEditors.UIDocuments.Documents.PropertyChanged += (OnDocumentsPropertyChanged);
                OnCurrentProjectEditorChanged(null, projectEditors.GetCurrentProjectEditor() as ProjectEditor);
            }
        }

        /// <summary>
        /// Mirrors RegisterEventHandlers: it stops listening and detaches from whichever editor is
        /// current at this moment.
        /// </summary>
        protected virtual void UnRegisterEventHandlers()
        {
            if (AstraSW.UI.WPF.AppInitialization.Instance is BuildingDesignInitialization)
            {
                ProjectsEditor projectEditors = BuildingDesignInitialization.Instance.Page.ProjectsEditor;

                projectEditors.UIDocuments.Documents.PropertyChanged -= (OnDocumentsPropertyChanged);
                OnCurrentProjectEditorChanged(projectEditors.GetCurrentProjectEditor() as ProjectEditor, null);
            }
        }

        /// <summary>
        /// Appends each binding with index int.MaxValue, creating the group's list if needed.
        /// Duplicates are not filtered, and AddCommandBinding below does the same for a single
        /// binding with an explicit index.
        /// </summary>
        protected void AddCommandBindings(String group, params CommandBinding[] bindings)
        {
            List<Tuple<CommandBinding, int>> commands = null;
            if(!_commandBindingGroups.TryGetValue(group, out commands))
            {
                commands = new List<Tuple<CommandBinding, int>>();
                _commandBindingGroups[group] = commands;
            }

            foreach(CommandBinding binding in bindings)
            {
                commands.Add(Tuple.Create(binding, int.MaxValue));
            }
        }
        protected void AddCommandBinding(String group, int index, CommandBinding binding)
        {
            List<Tuple<CommandBinding, int>> commands = null;
            if(!_commandBindingGroups.TryGetValue(group, out commands))
            {
                commands = new List<Tuple<CommandBinding, int>>();
                _commandBindingGroups[group] = commands;
            }

            commands.Add(Tuple.Create(binding, index));
        }

        /// <summary>
        /// After the base notification, a changed key is validated against this plugin's id and
        /// version. A valid key sets State to Registered, while an invalid one leaves State as it
        /// was.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
 	        base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == "CertificationKey")
            {
                if (DeploymentManager.Instance.IsCertificationKeyValid(newValue as String, Id, Version))
                {
                    State = State.Registered;
                }
            }
        }
        
        /// <summary>
        /// Moves the node-created, node-pasted and clipboard-copy handlers from the old editor to
        /// the new one. Either editor may be null, as happens at registration and unregistration.
        /// </summary>
        protected virtual void OnCurrentProjectEditorChanged(ProjectEditor oldValue, ProjectEditor newValue)
        {
            if (oldValue != null)
            {
                // not the most elegant solution, but until we don't have a proper event handling 
                // mechanism in place in project editors, it will have to do
                oldValue.NodeCreated -= (OnProjectEditorNodeCreated);
                oldValue.NodePasted -= (OnProjectEditorNodePasted);
                oldValue.ClipboardCopy -= OnClipboardCopy;
            }

            if (newValue != null)
            {
                newValue.NodeCreated += (OnProjectEditorNodeCreated);
                newValue.NodePasted += (OnProjectEditorNodePasted);
                newValue.ClipboardCopy += OnClipboardCopy;
            }
        }

        protected virtual void OnProjectOpened(Project.Project project)
        {
        }

        protected virtual void OnProjectClosed(Project.Project project)
        {
        }

        protected virtual void OnProjectEditorNodeCreated(object sender, SceneNodeEventArgs e)
        {
        }

        protected virtual void OnProjectEditorNodePasted(object sender, SceneNodeEventArgs e)
        {
        }

        protected virtual void OnClipboardCopy(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A Current change is handled only when the args carry the old value. The old editor is
        /// then found from the old document's project, and the new one is the current editor. An
        /// indexed item change reports the old project as closed and the new one as opened, so a
        /// replacement calls OnProjectClosed before OnProjectOpened.
        /// </summary>
        private void OnDocumentsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Current")
            {
                AstraSW.Common.Events.PropertyChangedEventArgs pcea = e as AstraSW.Common.Events.PropertyChangedEventArgs;
                if (pcea != null)
                {
                    ProjectsEditor projectEditors = BuildingDesignInitialization.Instance.Page.ProjectsEditor;

                    Document<Project.Project> oldDocument = pcea.OldValue as Document<Project.Project>;
                    ProjectEditor oldEditor = null;
                    ProjectEditor newEditor = null;

                    if (oldDocument != null)
                    {
                        oldEditor = projectEditors.GetProjectEditor(oldDocument.Data) as ProjectEditor;
                    }

                    newEditor = projectEditors.GetCurrentProjectEditor() as ProjectEditor;

                    OnCurrentProjectEditorChanged(oldEditor, newEditor);
                }
            }
            else if(e is IndexedItemsChangedEventArgs<int>)
            {
                IndexedItemsChangedEventArgs<int> iiea = e as IndexedItemsChangedEventArgs<int>;

                Document<Project.Project> newDocument = iiea.NewValue as Document<Project.Project>;
                Document<Project.Project> oldDocument = iiea.OldValue as Document<Project.Project>;

                if (oldDocument != null)
                    OnProjectClosed(oldDocument.Data);
                if (newDocument != null)
                    OnProjectOpened(newDocument.Data);
            }
        }
        
        /// <summary>
        /// Writes the first-run date, the key and, only in the Purchased state, a Purchased flag.
        /// Registered is not stored as such; only the key is. A missing folder is created and
        /// marked hidden.
        /// </summary>
        private void SaveConfiguration()
        {
            String folder = Path.GetDirectoryName(ConfigurationFilePath);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
                DirectoryInfo info = Directory.CreateDirectory(folder);
                info.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }

            Dictionary<String, Object> configuration = new Dictionary<string, object>();
            configuration.Add("DateOfFirstRun", this.DateOfFirstRun);
            configuration.Add("CertificationKey", this.CertificationKey);

            if(State == State.Purchased)
            {
                configuration.Add("Purchased", true);
            }

            using (CompressedXmlDataSource dataSource = new CompressedXmlDataSource(Guid.Empty, false))
            {
                AstraSW.Common.XML.Helper.AddDictionarySerializator<String, Object>(dataSource.Writer);
                AstraSW.Common.Helper.AddXMLBasicTypeSerializators(dataSource.Writer);
                AstraSW.Common.XML.Helper.AddEnumXmlWriter<State>(dataSource.Writer);
                dataSource.FileName = ConfigurationFilePath;
                dataSource.RemoveAll();
                dataSource.Store(configuration);
            }
        }
		
        /// <summary>
        /// Takes the first stored dictionary. When there is none, defaults are used and written
        /// back at the end, so later runs keep the same first-run date. The key is applied only
        /// when DeploymentManager reports user data as valid. This happens before the Purchased
        /// check, so if setting the key has already made State Registered, the flag is not read.
        /// </summary>
        private void LoadConfiguration()
        {
            Dictionary<String, Object> configuration;

            using (CompressedXmlDataSource dataSource = new CompressedXmlDataSource(Guid.Empty, true))
            {
                AstraSW.Common.XML.Helper.AddDictionaryActivator<String, Object>(dataSource.Reader);
                AstraSW.Common.Helper.AddXMLBasicTypeDeserializators(dataSource.Reader);
                AstraSW.Common.XML.Helper.AddEnumParser<State>(dataSource.Reader);
                dataSource.FileName = ConfigurationFilePath;
                configuration = dataSource.Query<Dictionary<String, Object>>().FirstOrDefault();
            }            
            
            bool configurationExists = configuration != null;
            if (!configurationExists)
            {
                configuration = GenerateConfiguration();
            }

            if(DeploymentManager.Instance.UserDataValid)
            {
                this.CertificationKey = configuration.Value<String, String>("CertificationKey", null);
            }
            _dateOfInstallation = configuration.Value<String, DateTime>("DateOfFirstRun", DateTime.Today);

            // For example, a plugin created Installed whose file holds Purchased true ends up
            // Purchased.
            if (State == State.Installed)
            {
                Boolean purchased = configuration.Value<String, Boolean>("Purchased", false);
                if (purchased)
                {
                    State = State.Purchased;
                }
            }

            if (!configurationExists)
            {
                SaveConfiguration();
            }
        }

        /// <summary>
        /// First-run defaults: the current key, which is still null on the constructor path, and
        /// today's date.
        /// </summary>
        private Dictionary<String, Object> GenerateConfiguration()
        {
            return new Dictionary<String, Object>
            {
                { "CertificationKey", CertificationKey },
                { "DateOfFirstRun", DateTime.Today }
            };
        }

        /// <summary>
        /// Removes the report items whose Group is this plugin, which happens when a project is
        /// deactivated.
        /// </summary>
        private void RemoveReportItems(Project.Project project)
        {
            project.ReportSettings.Items.Remove((r) => r.Group == this);
        }
        #endregion

        /// <summary>
        /// Resolves a stored Id to the already loaded plugin with that id instead of creating a new
        /// object. First throws InvalidOperationException when no such plugin is loaded.
        /// CanFillProperties is false, so FillProperties is left empty.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public static readonly Activator Instance = new Activator();

            public bool CanFillProperties
            {
                get { return false; }
            }
            public object CreateObject(IDeserializationData data)
            {
                String id = data.GetPropertyValue<String>("Id", null);

                return PluginHost.Instance.LoadedPlugins.First((plugin) => String.Equals(plugin.Id, id));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }
}
