/*
 * Sets up the application shell at startup. Init runs on the UI thread after base.Init and does
 * most of the work: it registers user-settings readers and writers, fills the shared property
 * metadata, editor templates, factories, menu groups, units and property ordering, restores saved
 * supplier and login data, and loads plugins. Most steps write into shared static registries, such
 * as the metadata tables, Application.Current.Resources, the factory helper,
 * DeploymentManager.Instance and PluginHost.Instance, so later UI finds the setup by lookup.
 * Direct3D objects are created only when the welcome page first loads, and report-settings
 * templates only on the first print preview. Clear reverses startup: it writes settings back under
 * the keys the read methods use, unloads plugins and disposes graphics objects in dependency
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;
using System.IO;
using System.Threading.Tasks;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using AstraSW.UI.WPF;
using AstraSW.Common;
using AstraSW.Common.Events;
using AstraSW.Common.Factories;
using AstraSW.Common.IO;
using AstraSW.Common.Collections;
using AstraSW.Common.Qualities;
using AstraSW.Common.XML;
using AstraSW.Common.WPF;
using AstraSW.Data;
using AstraSW.DesignCenter;
using AstraSW.DesignCenter.Project;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Math.WPF;

using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Materials;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.Factories;
using AstraSW.Modelling.Sharpdx;
using AstraSW.Modelling.Sharpdx.Scene;

using static AstraSW.Physics.Qualities.SI.Base;
using static AstraSW.Physics.Qualities.SI.Derived;
using static AstraSW.Physics.Qualities.SI.Prefixes;
using static AstraSW.Physics.Qualities.Units;

using AstraSW.Products;
using AstraSW.Products.Electrical;

using AstraSW.Lighting.Scene.Nodes;
using AstraSW.Lighting.Materials;

using static AstraSW.UI.WPF.Documents.UIDocuments;
using AstraSW.UI.WPF.UserSettings;
using AstraSW.UI.WPF.Reports;
using AstraSW.UI.WPF.PropertyDefinitions;

using SharpDX.Direct3D9;

using BuildingDesign.Project;
using BuildingDesign.Project.ViewMode;
using BuildingDesign.Room;
using BuildingDesign.Room.Wizard.Factories;
using BuildingDesign.Area;
using BuildingDesign.Area.Wizard.Factories;
using BuildingDesign.EvaluatedPoints;
using BuildingDesign.Plugin;
using System.Windows.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using AstraSW.Common.WPF.Converters;

namespace BuildingDesign
  {
  public partial class BuildingDesignInitialization : AppInitialization<MainPage, BuildingDesignInitialization>
    {
    /// <summary>
    /// Runs after the static field initializers above, so both rotation matrices already exist when
    /// the converter's lambdas use them. The converter's forward direction applies FromCadRotation
    /// to a Vector3 and its back direction applies ToCadRotation; any value that is not a Vector3
    /// passes through unchanged in both directions.
    /// </summary>
    static BuildingDesignInitialization()
      {
      CadPositionConverter = new DelegateConverter((v) => { return v is Vector3 ? FromCadRotation.TransformPoint((Vector3)v) : v; }, (v) => { return v is Vector3 ? ToCadRotation.TransformPoint((Vector3)v) : v; });
      // A style whose single setter collapses the element, so a clear button given this style
      // takes no space and is not shown.
      CollapsedClearButtonStyle = new Style() { Setters = { new Setter(UIElement.VisibilityProperty, Visibility.Collapsed) } };
      }
    #region static public members
    /// <summary>
    /// Rotation about the first axis (E1) by minus a quarter turn. FromCadRotation turns by plus a
    /// quarter turn about the same axis, so each undoes the other and a point sent through both
    /// ends where it started, up to rounding.
    /// </summary>
    static public readonly MatrixD3 ToCadRotation = MatrixD3.Rotation(Vector3.E1, -AstraSW.Math.AngleHelper.PIHalf);
    static public readonly MatrixD3 FromCadRotation = MatrixD3.Rotation(Vector3.E1, AstraSW.Math.AngleHelper.PIHalf);
    /// <summary>
    /// Assigned in the static constructor. InitProperties sets it as the converter of the point
    /// editors for triangle corners and line endpoints.
    /// </summary>
    static public readonly DelegateConverter CadPositionConverter;
    /// <summary>
    /// Resource keys owned by this type, so XAML anywhere can look up the detail window set and
    /// clear button styles through them.
    /// </summary>
    static public ComponentResourceKey DetailWindowSetButtonStyleKey = new ComponentResourceKey(typeof(BuildingDesignInitialization), "DetailWindowSetButtonStyle");
    static public ComponentResourceKey DetailWindowClearButtonStyleKey = new ComponentResourceKey(typeof(BuildingDesignInitialization), "DetailWindowClearButtonStyle");
    static public Style CollapsedClearButtonStyle;
    /// <summary>
    /// Null until InitTemplates runs. After that it holds the rotation-only transformation editor,
    /// with offset and scale hidden, which InitTemplates also assigns to grid item rotation and to
    /// the transformation of GridEvaluatedPointsGroup.
    /// </summary>
    static public DataTemplate RotationEditorTemplate;
    #endregion
    #region private members
    /// <summary>
    /// Stays null until the first ShowPrintPreview calls InitReportTemplates, which fills it. The
    /// null check in ShowPrintPreview uses it as the run-once flag for all report editor templates.
    /// </summary>
    private DataTemplate _reportSettingsTemplate;
    /// <summary>
    /// Filled by InitWelcomePageHyperlinks near the end of Init and exposed read-only through
    /// WelcomePageHyperlinks.
    /// </summary>
    private IList<HyperlinkEx> _welcomePageHyperlinks;
    /// <summary>
    /// Created only in InitSharpDX, which runs after the welcome page has loaded. It is null before
    /// then, and again after Clear disposes it.
    /// </summary>
    private SharpDXControl _sharpDXControl;
    /// <summary>
    /// Built on _sharpDXControl and used by both static TextNode text measurements, which is why
    /// Clear disposes those measurements before this provider.
    /// </summary>
    private FontProvider _fontProvider;
    /// <summary>
    /// Receives the texture memory line and one line per adapter when the Direct3D device is
    /// created; callers read it through SharpDXLogData.
    /// </summary>
    private IList<String> _sharpDXLogData = new List<String>();
    /// <summary>
    /// Set by InitDefaultSupplier to a Company whose name, address, contact and registration fields
    /// are all new empty objects.
    /// </summary>
    private Company _defaultSupplier;
    /// <summary>
    /// Captured in Init from the calling thread's synchronization context; stays null until Init
    /// has run.
    /// </summary>
    private TaskScheduler _uiScheduler;

    #endregion

    #region public members
    /// <summary>
    /// Registers activators, keyed by each settings type's ToString name, for Address, bool and
    /// string[] values. ReadDefaultSupplierData reads the Address and bool settings, and Clear
    /// writes an array under KnownPlugins. Indexer assignment replaces any activator already stored
    /// under the same key.
    /// </summary>
    public BuildingDesignInitialization()
      {

      _welcomePageHyperlinks = new List<HyperlinkEx>();

      UserSettingsReader.Activators[typeof(ValueUserSettings<Address>).ToString()] = new ValueUserSettings<Address>.Activator();
      UserSettingsReader.Activators[typeof(ValueUserSettings<bool>).ToString()] = new ValueUserSettings<bool>.Activator();
      UserSettingsReader.Activators[typeof(ValueUserSettings<string[]>).ToString()] = new ValueUserSettings<string[]>.Activator();
      }

    public String BradazaEmailAdress { get { return "registration@vendor.example"; } }

    public IEnumerable<HyperlinkEx> WelcomePageHyperlinks
      {
      get { return _welcomePageHyperlinks; }
      }

    public TaskScheduler UIScheduler { get { return _uiScheduler; } }

    public IEnumerable<String> SharpDXLogData
      {
      get { return _sharpDXLogData; }
      }

    /// <summary>
    /// Called once with the application page. base.Init runs before anything here reads Page. The
    /// remaining steps mostly fill shared registries, and their order is kept as written.
    /// </summary>
    public override void Init(Page page)
      {
      base.Init(page);
      // FromCurrentSynchronizationContext throws InvalidOperationException when the thread has no
      // synchronization context, so Init must run on the WPF dispatcher thread. Tasks later
      // scheduled on UIScheduler run back on that thread.
      _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

      DeploymentManager.Instance.InstallDownloadedFiles();

      // Registers XML writers for the contact value types a company or user carries, so settings
      // holding them can be written out.
      UserSettingsWriter.AddEnumXmlWriter<VATRegistrationNumber>();
      UserSettingsWriter.AddEnumXmlWriter<CompanyRegistrationNumber>();
      UserSettingsWriter.AddEnumXmlWriter<WebSite>();
      UserSettingsWriter.AddEnumXmlWriter<Email>();
      UserSettingsWriter.AddEnumXmlWriter<PhoneNumber>();
      UserSettingsWriter.AddEnumXmlWriter<Address>();
      
      // Readers for the supplier's multi-culture name and contact list. These are the exact
      // settings types ReadDefaultSupplierData requests under Name and Contacts, and that Clear
      // produces.
      UserSettingsReader.Activators.Add(typeof(ValueUserSettings<IMultiCulture<String>>).ToString(), new ValueUserSettings<IMultiCulture<String>>.Activator());
      UserSettingsReader.Activators.Add(typeof(ValueUserSettings<IList<IContact>>).ToString(), new ValueUserSettings<IList<IContact>>.Activator());

      AstraSW.Common.Helper.AddXMLActivators(UserSettingsReader);


      AstraSW.Data.Helper.AddXMLActivators(UserSettingsReader);

      // Runs before any supplier settings are read, so _defaultSupplier exists from here on.
      InitDefaultSupplier();
      CallStaticConstructors();
      Project.ViewMode.ViewMode3D.FillAvailableModeItems();
      // Login is bound on the welcome page and Help on the whole page. All document commands are
      // registered on the welcome page's bindings here, and InitProjectsEditor registers them on
      // the projects editor's bindings as well.
      Page.WelcomePage.CommandBindings.Add(new CommandBinding(CommandHelper.LoginCommand, OnLogin));
      // Loads the bitmap icons stored in this assembly under data/icons/ and links the names Block
      // and CreateBlock as aliases.
      IconProvider.Instance.InitBitmapIcons(typeof(BuildingDesignInitialization).Assembly, "data/icons/");
      IconProvider.Instance.AddAliases("Block", "CreateBlock");
      Page.WelcomePage.Style = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "WelcomePageStyle")) as Style;
      Page.ProjectsEditor.UIDocuments.RegisterCommandBindings(Commands.All, true, Page.WelcomePage.CommandBindings);
      Page.CommandBindings.Add(new CommandBinding(CommandHelper.HelpCommand, OnHelp));
      // The welcome page shows the same recent-documents list that the projects editor keeps;
      // InitProjectsEditor caps that list at six entries.
      Page.WelcomePage.RecentProjects = Page.ProjectsEditor.UIDocuments.Recent;

      // Writes property metadata into the shared tables: enabled and read-only flags, display
      // names, units, number formats and point editors.
      InitProperties();

      // Adds a storage selector for Project items. For a change whose property name is
      // Scene.Parent, Camera.Parent or WorkingPlane.Parent it returns null, so no item is
      // selected. For any other change on a project it returns that project as the single item.
      StorageHelper.Instance.StorableItemsSelectors.Add(new StorageHelper.DelegateBasedItemsSelector((i) => { return i is Project.Project; }, (i, e) =>
          {
          String pn = e.PropertyName();
          if (pn == "Scene.Parent" || pn == "Camera.Parent" || pn == "WorkingPlane.Parent")
            return null;
          return i.ToEnumerable();
          }

      ));
      
      // These XML activators and serializers from the WPF layer go onto the same reader and writer
      // as those added above.
      AstraSW.UI.WPF.Helper.AddXMLActivators(UserSettingsReader);
      AstraSW.UI.WPF.Helper.AddXMLSerializators(UserSettingsWriter);
      // Templates, document factory, editor setup, factories, menus, units and property order are
      // set up in this order. InitReportPrint, last in the run, adds print commands to the
      // projects editor's bindings set up in InitProjectsEditor.
      InitTemplates();
      InitDocumentFactory();
      InitProjectsEditor();
      InitFactories();
      InitMenuGroups();
      InitQualities();
      InitPropertiesComparer();
      // Restores saved supplier and login data. Clear writes them back under the same keys,
      // DefaultSupplier and UserLogin.
      ReadDefaultSupplierData();
      ReadUserLoginData();
      InitReportPrint();
      
      // Effect shaders are resolved against the Shaders folder under the application folder.
      StaticBaseAndDefaultUriContainer<Effect>.StaticBaseUri = new Uri(ApplicationInfo.Instance.Folder + "\\Shaders\\");

      // Sets the process-wide default distance rounding for Double geometry tolerances to 0.025.
      AstraSW.Math.Geometry.Tolerances<Double>.Default.DistanceRounding = 0.025;
      // Semantic names label the project tree. Wall, Ceiling and Floor all share the Walls label,
      // so they are grouped under one caption.
      Project.TreeView.SemanticNames["Object"] = Properties.Resources.GeneralObjects;

      Project.TreeView.SemanticNames["EvaluatedPointsGroup"] = Properties.Resources.EvaluatedPointsGroups;
      Project.TreeView.SemanticNames["Wall"] = Properties.Resources.Walls;
      Project.TreeView.SemanticNames["Ceiling"] = Properties.Resources.Walls;
      Project.TreeView.SemanticNames["Floor"] = Properties.Resources.Walls;
      Project.TreeView.SemanticNames["EvaluatedPoint"] = Properties.Resources.EvaluatedPoints;

      // Plugins are loaded before server data is updated and before the deployment manager
      // registers plugins and adds its command bindings to the welcome page.
      PluginHost.Instance.LoadPlugins();
      DeploymentManager.Instance.UpdateServerData();

      DeploymentManager.Instance.RegisterPlugins();

      DeploymentManager.Instance.RegisterCommandBindings(Page.WelcomePage);

      // The welcome links are built after plugin loading. The Loaded handler is attached last, so
      // its work starts only once the page is shown.
      InitWelcomePageHyperlinks();

      Page.WelcomePage.Loaded += OnWelcomePageLoaded;
      }

    /// <summary>
    /// Adds readers when the reader reports its format version. A negative version is ignored, and
    /// any version from 0 to 5 gets the version 5 readers added. For example, version 3 adds them
    /// and version 6 leaves the reader unchanged.
    /// </summary>
    protected override void OnUserSettingsReaderPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      base.OnUserSettingsReaderPropertyChanged(sender, e);
      if (e.PropertyName == "Version")
        {
        var r=sender as IReader;
        if (r.Version < 0)
          return;
        if (r.Version < 6)
          r.AddVersion5Readers();
        }
      }


    /// <summary>
    /// Builds the manual path from the Data folder and the current culture's two-letter language
    /// code, for example Manual_en.pdf for an English culture. The manual link is added only if
    /// that file exists. The email and chat links are always added, so the list has two or three
    /// entries.
    /// </summary>
    private void InitWelcomePageHyperlinks()
      {
      String manualPath = Path.Combine(ApplicationInfo.Instance.Folder, "Data");
      manualPath += String.Format("\\Manual_{0}.pdf", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
      if (File.Exists(manualPath))
        {
        _welcomePageHyperlinks.Add(new HyperlinkEx() { NavigateUri = new System.Uri(manualPath), ToolTip = Properties.Resources.Help_Manual, Tag = "Manual" });
        }
      _welcomePageHyperlinks.Add(new HyperlinkEx() { NavigateUri = new System.Uri("mailto:support@vendor.example"), ToolTip = Properties.Resources.Help_Email, Tag = "Email" });
      _welcomePageHyperlinks.Add(new HyperlinkEx() { NavigateUri = new System.Uri("skype:support.contact?chat"), ToolTip = Properties.Resources.Help_Skype, Tag = "Skype" });
      }

    /// <summary>
    /// Styles the projects editor, caps its recent list at six documents and keeps it out of the
    /// tab order. It also registers all document commands on the editor's bindings and sets the
    /// template used for each open project: a ProjectEditor whose project is bound to the
    /// document's Data.
    /// </summary>
    private void InitProjectsEditor()
      {
      Page.ProjectsEditor.Style= Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "ProjectsEditorStyle")) as Style;
      Page.ProjectsEditor.UIDocuments.Documents.RecentMaxCount = 6;
      Page.ProjectsEditor.IsTabStop = false;
      Page.ProjectsEditor.UIDocuments.RegisterCommandBindings(Commands.All, true, Page.ProjectsEditor.CommandBindings);
      Page.ProjectsEditor.ProjectTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<Project.ProjectEditor>(Project.ProjectEditor.ProjectProperty, "Data");
      }

    private void InitDocumentFactory()
      {
      // Adds the shared DocumentFactory instance to the factories the projects editor uses to
      // create and open documents.
      Page.ProjectsEditor.UIDocuments.Documents.Factories.Add(DocumentFactory.Instance);
      }

    /// <summary>
    /// Called from OnWelcomePageLoaded, not from Init. The font provider is built on the control,
    /// and both TextNode measurements are built on the provider. This chain is why Clear disposes
    /// them in reverse order.
    /// </summary>
    private void InitSharpDX()
      {
      _sharpDXControl = new SharpDXControl();
      _sharpDXControl.DeviceCreated += OnSharpDXDeviceCreated;
      _fontProvider = new FontProvider(_sharpDXControl);
      TextNode<Vector3>.TextMeasurement = new TextMeasurement<Vector3>(_fontProvider);
      TextNode<Vector2>.TextMeasurement = new TextMeasurement<Vector2>(_fontProvider);
      }

    #endregion

    /// <summary>
    /// Unsubscribes first, so the log is written at most once per control. If a device exists, it
    /// records the available texture memory and then one line per Direct3D adapter with its
    /// description and driver version. Nothing is logged when the device is null.
    /// </summary>
    private void OnSharpDXDeviceCreated(object sender, EventArgs e)
      {
      _sharpDXControl.DeviceCreated -= OnSharpDXDeviceCreated;

      if (_sharpDXControl.Device != null)
        {
        _sharpDXLogData.Add("AvailableTextureMemory         : " + _sharpDXControl.Device.AvailableTextureMemory);
        if (_sharpDXControl.Device.Direct3D != null && _sharpDXControl.Direct3D.Adapters != null)
          foreach (AdapterInformation ai in _sharpDXControl.Direct3D.Adapters)
            _sharpDXLogData.Add("Adapter                        : " + ai.Details.Description + ", " + ai.Details.DriverVersion);
        }
      }

    /// <summary>
    /// Builds the editor and viewer templates that property grids pick by context. Helper.Add
    /// registers a template for one or more value types under a ValueControl context: editor,
    /// assigning editor, viewer or detail assigning editor. Metadata.AssigningEditorTemplate ties a
    /// template to one property's metadata, and its SetValue form narrows that to an owner type.
    /// Templates go into Application.Current.Resources, so they apply application-wide.
    /// </summary>
    private void InitTemplates()
      {
      ResourceDictionary resources = Application.Current.Resources;

      // Generic property-grid editor, reused below for Size2, Size3, materials, shapes, subjects
      // and addresses. Its groups are ordered by the shared PropertiesGroupNameComparer instance,
      // whose maps InitPropertiesComparer fills later in Init.
      var propertiesControlEditorTemplate = AstraSW.UI.WPF.Helper.CreatePropertiesControlEditorTemplate(false, false );
      propertiesControlEditorTemplate.VisualTree.SetValue(PropertiesControl.ValuePropertiesComparerProperty, PropertiesGroupNameComparer.Instance);

      ValueControl.AddCheckBoxBoolTemplate(resources);
      ValueControl.AddDefaultIUriTemplate(resources);

      ValueControl.AddDefaultMultiCultureStringTemplate(resources, false, false, true, null, null);
      ValueControl.AddDefaultNumbersTemplate(resources, true);
      ValueControl.AddDefaultStringTemplate(resources);

      // Up-down editors for Double and Int32, defined at the end of this class and registered in
      // the assigning editor context.
      AddDoubleEditorTemplate(resources);
      AddIntEditorTemplate(resources);

      // Culture picker: a combo box bound to the assigned value that lists cultures by display
      // name. ItemsSource is an array copied from UsableCultures now, so cultures added to that
      // list later do not show.
      DataTemplate listItemTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, new Binding() { Converter = CultureToNameConverter.DisplayNameInstance });
      DataTemplate dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<ComboBox>(Selector.SelectedItemProperty, ValueControl.AssigningEditorBinding);

      dataTemplate.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, listItemTemplate);
      dataTemplate.VisualTree.SetValue(ItemsControl.ItemsSourceProperty, CultureSelector.Instance.UsableCultures.ToArray());
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(CultureInfo));

      // A company is shown by the Current value of its Name. The same template serves as the
      // implicit template for Company and as its viewer in ValueControl's viewer context.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, "Name.Current");
      dataTemplate.DataType = typeof(Company);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.ViewerContext, typeof(Company));

      // A Person is edited and assigned through a single property control for its given name.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<PropertyControl>(PropertyControl.ItemProperty, ValueControl.ViewerBinding);
      dataTemplate.VisualTree.SetValue(PropertyControl.PropertyProperty, Person.GivenNameProperty);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(Person));
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(Person));

      // DateTime values are assigned with a date picker bound to SelectedDate.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<DatePicker>(DatePicker.SelectedDateProperty, ValueControl.AssigningEditorBinding);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(DateTime));


      // Lists of Double and of Vector3 use views from the application resources. Each host gets a
      // new ListEditorViewModel, and the templates are registered in the editor context, not the
      // assigning one.
      dataTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "DoubleListEditorView")) as DataTemplate;
      dataTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<System.Collections.IList>(dataTemplate, () => { return new ListEditorViewModel<Double>(); }, ValueControl.EditorBinding);

      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(IList<Double>));

      dataTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "Vector3ListEditorView")) as DataTemplate;
      dataTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<System.Collections.IList>(dataTemplate, () => { return new ListEditorViewModel<Vector3>(); }, ValueControl.EditorBinding);

      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(IList<Vector3>));

      // Lists of Group are shown read-only in a ListViewer whose items bind to the value itself
      // through the empty path.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<ListViewer>(ListViewer.ItemsProperty, "");      
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.ViewerContext, typeof(IList<Group>));

      // Plain enum editors for SurfaceModes, CSGOperation and LineTypes, with no display-name map.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(SurfaceModes));

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(CSGOperation));

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(LineTypes));
      
      // Cleanness values get localized labels; Standard is labelled with the Average resource.
      // This template is tied to the room cleanness property's metadata only, not to the enum type
      // as a whole.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);

      Dictionary<Enum, Object> valueToItem = new Dictionary<Enum, Object>();
      valueToItem[Room.Cleanness.VeryClean] = Properties.Resources.VeryClean;
      valueToItem[Room.Cleanness.Clean] = Properties.Resources.Clean;
      valueToItem[Room.Cleanness.Standard] = Properties.Resources.Average;
      valueToItem[Room.Cleanness.Dirty] = Properties.Resources.Dirty;
      dataTemplate.VisualTree.SetValue(EnumEditor.ValueToItemProperty, valueToItem);
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[Room.Helper.CleannessProperty.Metadata] = dataTemplate;

      // One origin-location editor serves the rectangle, L-shape and slant-corner origin
      // properties, and also every OriginLocation value in the assigning context.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);

      valueToItem = new Dictionary<Enum, Object>();
      valueToItem[OriginLocation.Center] = AstraSW.Math.Properties.Resources.Location_Center;
      valueToItem[OriginLocation.LeftBottom] = AstraSW.Math.Properties.Resources.Location_LeftBottom;
      valueToItem[OriginLocation.RightBottom] = AstraSW.Math.Properties.Resources.Location_RightBottom;
      valueToItem[OriginLocation.RightTop] = AstraSW.Math.Properties.Resources.Location_RightTop;
      valueToItem[OriginLocation.LeftTop] = AstraSW.Math.Properties.Resources.Location_LeftTop;
      dataTemplate.VisualTree.SetValue(EnumEditor.ValueToItemProperty, valueToItem);

      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[AstraSW.Modelling.Geometry.D3.Rectangle.OriginLocationProperty.Metadata] = dataTemplate;
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[AstraSW.Modelling.Geometry.D3.LShape.OriginLocationProperty.Metadata] = dataTemplate;
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[AstraSW.Modelling.Geometry.D3.SlantCornerShape.OriginLocationProperty.Metadata] = dataTemplate;

      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(AstraSW.Math.LinearAlgebra.Geometry.OriginLocation));


      // The 3D origin editor's label map covers only Center and LeftBottom.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);
      valueToItem = new Dictionary<Enum, Object>();
      valueToItem[OriginLocation3D.Center] = AstraSW.Math.Properties.Resources.Location_Center;
      valueToItem[OriginLocation3D.LeftBottom] = AstraSW.Math.Properties.Resources.Location_LeftBottom;
      dataTemplate.VisualTree.SetValue(EnumEditor.ValueToItemProperty, valueToItem);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(AstraSW.Math.LinearAlgebra.Geometry.OriginLocation3D));

      // Corner picker with the four corner labels, tied to the L-shaped room factory's corner
      // property and registered for CornerShape.Corner values in general.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);

      valueToItem = new Dictionary<Enum, Object>();
      valueToItem[CornerShape.Corner.LeftBottom] = AstraSW.Math.Properties.Resources.Location_LeftBottom;
      valueToItem[CornerShape.Corner.RightBottom] = AstraSW.Math.Properties.Resources.Location_RightBottom;
      valueToItem[CornerShape.Corner.RightTop] = AstraSW.Math.Properties.Resources.Location_RightTop;
      valueToItem[CornerShape.Corner.LeftTop] = AstraSW.Math.Properties.Resources.Location_LeftTop;
      dataTemplate.VisualTree.SetValue(EnumEditor.ValueToItemProperty, valueToItem);
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[Room.Wizard.Factories.LShapedRoomFactory.CornerProperty.Metadata] = dataTemplate;

      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(CornerShape.Corner));

      // Grid editors come in pairs. The plain control edits left padding, width count or width
      // step. The copy with FrontPadding, DepthCount or DepthStep set to true edits the other
      // axis. The count and step templates apply only when the owner type is
      // GridNodeOnSurfaceFactory.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<GridNodeFactoryPaddingEditor>(FrameworkElement.DataContextProperty, "");      
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[GridNodeOnSurfaceFactory.LeftPaddingProperty.Metadata] = dataTemplate;

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<GridNodeFactoryPaddingEditor>(FrameworkElement.DataContextProperty, "");
      dataTemplate.VisualTree.SetValue(GridNodeFactoryPaddingEditor.FrontPaddingProperty, true);
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[GridNodeOnSurfaceFactory.FrontPaddingProperty.Metadata] = dataTemplate;

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<GridNodeFactoryCountEditor>(FrameworkElement.DataContextProperty, "");
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate.SetValue(GridNodeFactory<Vector3>.WidthCountProperty.Metadata, dataTemplate, typeof(GridNodeOnSurfaceFactory));

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<GridNodeFactoryCountEditor>(FrameworkElement.DataContextProperty, "");
      dataTemplate.VisualTree.SetValue(GridNodeFactoryCountEditor.DepthCountProperty, true);
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate.SetValue(GridNodeFactory<Vector3>.DepthCountProperty.Metadata, dataTemplate, typeof(GridNodeOnSurfaceFactory));

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<GridNodeFactoryStepEditor>(FrameworkElement.DataContextProperty, "");
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate.SetValue(GridNodeFactory<Vector3>.WidthStepProperty.Metadata, dataTemplate, typeof(GridNodeOnSurfaceFactory));

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<GridNodeFactoryStepEditor>(FrameworkElement.DataContextProperty, "");
      dataTemplate.VisualTree.SetValue(GridNodeFactoryStepEditor.DepthStepProperty, true);
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate.SetValue(GridNodeFactory<Vector3>.DepthStepProperty.Metadata, dataTemplate, typeof(GridNodeOnSurfaceFactory));
     
      // This single polygon-points editor template is shared by the CAD polygon room factory and
      // the CAD polygon area factory.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<CAD.CADPointsEditor>(FrameworkElement.DataContextProperty, "");
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.CADPointsGetTypeProperty, CAD.CADPointsGetTypes.Polygon);
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[Room.Wizard.Factories.CADPolygonRoomFactory.PointsProperty.Metadata] = dataTemplate;



      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[Area.Wizard.Factories.CADPolygonAreaFactory.PointsProperty.Metadata] = dataTemplate;

      // The CAD object wizard-data versions of the polygon and rectangle editors set AutoGetPoints
      // to false; the factory versions leave it at the control's default.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<CAD.CADPointsEditor>(FrameworkElement.DataContextProperty, "");
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.CADPointsGetTypeProperty, CAD.CADPointsGetTypes.Polygon);
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.AutoGetPointsProperty, false);
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[CAD.CADObjectWizardData.PointsProperty.Metadata] = dataTemplate;

      // Rectangle-mode points editor for corner properties, shared by the CAD cuboid room factory
      // and the CAD rectangle area factory.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<CAD.CADPointsEditor>(FrameworkElement.DataContextProperty, "");      
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.CADPointsGetTypeProperty, CAD.CADPointsGetTypes.Rectangle);
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[Room.Wizard.Factories.CADCuboidRoomFactory.CornersProperty.Metadata] = dataTemplate;
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[Area.Wizard.Factories.CADRectangleAreaFactory.CornersProperty.Metadata] = dataTemplate;

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<CAD.CADPointsEditor>(FrameworkElement.DataContextProperty, "");
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.CADPointsGetTypeProperty, CAD.CADPointsGetTypes.Rectangle);
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.AutoGetPointsProperty, false);
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[CAD.CADObjectWizardData.CornersProperty.Metadata] = dataTemplate;

      // The deployed-by-standard flag is assigned with a plain check box bound to IsChecked.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<System.Windows.Controls.CheckBox>(ToggleButton.IsCheckedProperty, ValueControl.AssigningEditorBinding);
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[Helper.IsDeployedByStandardProperty.Metadata] = dataTemplate;

      // Vector2 editor: a properties control bound one-way to the view model's
      // AvailableProperties, without group headers, and hosted with a new Vector2ViewModel for
      // each use.
      DataTemplate viewTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<PropertiesControl>(ValueControl.ValueProperty, ValueControl.ViewerBinding);
      Binding propertiesBinding = new Binding("AvailableProperties") { Mode = BindingMode.OneWay };
      viewTemplate.VisualTree.SetBinding(PropertiesControl.ValuePropertiesProperty, propertiesBinding);
      viewTemplate.VisualTree.SetValue(PropertiesControl.ShowGroupsProperty, false);

      dataTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Vector2>(viewTemplate, () => { return new Vector2ViewModel(); }, ValueControl.AssigningEditorBinding);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(Vector2));

      // The same Vector3 template instance serves both the assigning and the detail assigning
      // contexts.
      viewTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "Vector3Template")) as DataTemplate;

      dataTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Vector3>(viewTemplate, () => { return new Vector3ViewModel(); }, ValueControl.AssigningEditorBinding);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(Vector3));

      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.DetailAssigningEditorContext, typeof(Vector3));

      // A separate instance is built for the viewer because IsEnabled is set to false on its
      // visual tree. Setting that on the shared instance above would disable both editors too.
      viewTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "Vector3Template")) as DataTemplate;

      dataTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Vector3>(viewTemplate, () => { return new Vector3ViewModel(); }, ValueControl.AssigningEditorBinding);
      dataTemplate.VisualTree.SetValue(UIElement.IsEnabledProperty, false);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.ViewerContext, typeof(Vector3));

      // Size2 and Size3 are edited through the generic property grid with their own view models,
      // so each dimension appears as a separate property.
      dataTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Size2>(propertiesControlEditorTemplate, () => { return new Size2ViewModel(); }, ValueControl.AssigningEditorBinding);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(Size2));

      dataTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Size3>(propertiesControlEditorTemplate, () => { return new Size3ViewModel(); }, ValueControl.AssigningEditorBinding);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(Size3));

      // Transformation editor. Its binding converter swaps the second and third axes. Forward,
      // offset (x, y, z) becomes (x, -z, y) and AngleX2 trades places with AngleX3. Back, (x, y,
      // z) becomes (x, z, -y) and the angles trade places again. For example, offset (1, 2, 3) is
      // shown as (1, -3, 2), and an unchanged (1, -3, 2) is stored as (1, 2, 3).
      viewTemplate = Page.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "TransformationD3View")) as DataTemplate;
      Binding transformationD3Binding = ValueControl.CreateAssigningEditorBinding(null, null);

      transformationD3Binding.Converter = new DelegateConverter(
        (t) => 
          {
          var tr = (t  as ITransformation<Vector3, Double>).ToTransformationD3();
          var o = tr.Offset;
          tr.Offset = new Vector3(o.X1, -o.X3, o.X2);
          var a=tr.AngleX3;
          tr.AngleX3 = tr.AngleX2;
          tr.AngleX2 = a;
          return tr;
          }, 
        (t)=>
          {
          var tr = (t as ITransformation<Vector3, Double>).ToTransformationD3();
          var o = tr.Offset;
          tr.Offset = new Vector3(o.X1, o.X3, -o.X2);
          var a = tr.AngleX3;
          tr.AngleX3 = tr.AngleX2;
          tr.AngleX2 = a;
          return tr;
          }
        );



      // Registered for ITransformation<Vector3, Double> in the assigning context, with the scale
      // editor hidden; a new TransformationD3ViewModel is made for each host.
      dataTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<TransformationD3>(viewTemplate, () => { return new TransformationD3ViewModel() { ShowScaleEditor = false }; }, transformationD3Binding);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(ITransformation<Vector3, Double>));

      viewTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "RotationTransformationD3View")) as DataTemplate;

      // Rotation-only variant using the same axis-swapping binding, with offset and scale hidden.
      // It is kept in the static field for reuse below and elsewhere.
      RotationEditorTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<TransformationD3>(viewTemplate, () => { return new TransformationD3ViewModel() { ShowScaleEditor = false, ShowOffsetEditor = false }; }, transformationD3Binding) ;

      // Dash-style picker listing only Dash, DashDot, Dot and Solid, each item drawn with the
      // CurveDashStyleTemplate resource and stretched horizontally.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<System.Windows.Controls.ComboBox>(Selector.SelectedItemProperty, ValueControl.AssigningEditorBinding);

      dataTemplate.VisualTree.SetValue(System.Windows.Controls.Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
      dataTemplate.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, Page.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "CurveDashStyleTemplate")));
      dataTemplate.VisualTree.SetValue(ItemsControl.ItemsSourceProperty, new CurveDashStyle[] {CurveDashStyles.Dash, CurveDashStyles.DashDot, CurveDashStyles.Dot, CurveDashStyles.Solid });
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(CurveDashStyle));

      // Colour picker in drop-down mode with the alpha editor hidden, converting through
      // ColorConverter. It is registered for IColor in both the assigning and the editor contexts.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<AstraSW.UI.WPF.Colors.ColorPicker>(AstraSW.UI.WPF.Colors.ColorPicker.ColorProperty, ValueControl.CreateAssigningEditorBinding(null, AstraSW.UI.WPF.Colors.ColorConverter.Instance));

      dataTemplate.VisualTree.SetValue(AstraSW.UI.WPF.Colors.ColorPicker.DropDownModeProperty, true);
      dataTemplate.VisualTree.SetValue(AstraSW.UI.WPF.Colors.ColorPicker.ShowAlphaEditorProperty, false);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(AstraSW.Common.Colors.IColor));
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(AstraSW.Common.Colors.IColor));

      // StringContact is edited through its Value property using EditorBinding in both contexts,
      // while the ColorBrush template below binds through AssigningEditorBinding.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<PropertyControl>(PropertyControl.ItemProperty, ValueControl.EditorBinding);
      dataTemplate.VisualTree.SetValue(PropertyControl.PropertyProperty, StringContact.ValueProperty);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(StringContact));
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(StringContact));

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<PropertyControl>(PropertyControl.ItemProperty, ValueControl.AssigningEditorBinding);
      dataTemplate.VisualTree.SetValue(PropertyControl.PropertyProperty, ColorBrush.ColorProperty);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(ColorBrush));

      // Materials, these modelling shapes, subjects and addresses all get the generic property
      // grid, in both the editor and the assigning contexts.
      AstraSW.UI.WPF.Helper.Add(resources, propertiesControlEditorTemplate, ValueControl.EditorContext, typeof(AstraSW.Modelling.Scene.Materials.Material<Vector3>), typeof(AstraSW.Modelling.Geometry.D3.Polygon), typeof(AstraSW.Modelling.Geometry.D3.Rectangle), typeof(AstraSW.Modelling.Geometry.D3.LShape), typeof(AstraSW.Modelling.Geometry.D3.SlantCornerShape), typeof(Subject), typeof(Address));
      AstraSW.UI.WPF.Helper.Add(resources, propertiesControlEditorTemplate, ValueControl.AssigningEditorContext, typeof(AstraSW.Modelling.Scene.Materials.Material<Vector3>), typeof(AstraSW.Modelling.Geometry.D3.Polygon), typeof(AstraSW.Modelling.Geometry.D3.Rectangle), typeof(AstraSW.Modelling.Geometry.D3.LShape), typeof(AstraSW.Modelling.Geometry.D3.SlantCornerShape), typeof(Subject), typeof(Address));

      // Multi-select list whose selected items are kept in step with the bound MethodList through
      // SelectedItemsSynchronizer.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<MethodsSelector>();
      dataTemplate.VisualTree.SetBinding(SelectedItemsSynchronizer.SelectedItemsSynchronizedProperty, ValueControl.ViewerBinding);
      dataTemplate.VisualTree.SetValue(System.Windows.Controls.ListBox.SelectionModeProperty, SelectionMode.Multiple);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(MethodList));

      // BindingType values show localized symmetry labels. The template is both the implicit
      // template for the type and its viewer-context template.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<EnumViewer>(EnumViewer.ValueProperty, ValueControl.ViewerBinding);
      valueToItem = new Dictionary<Enum, Object>();
      valueToItem[BindingType.DiagonalSymetry] = Properties.Resources.BindingType_DiagonalSymetry;
      valueToItem[BindingType.LongitudinalSymetry] = Properties.Resources.BindingType_LongitudinalSymetry;
      valueToItem[BindingType.TraverseSymetry] = Properties.Resources.BindingType_TraverseSymetry;
      dataTemplate.VisualTree.SetValue(EnumViewer.ValueToDisplayValueProperty, valueToItem);
      dataTemplate.DataType = typeof(BindingType);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.ViewerContext, typeof(BindingType));

      // Multi-select editor for a NotifyChangeList of binding types, kept in step with the list
      // the same way as the methods selector.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<BindingTypesSelector>();
      dataTemplate.VisualTree.SetBinding(SelectedItemsSynchronizer.SelectedItemsSynchronizedProperty, ValueControl.ViewerBinding);
      dataTemplate.VisualTree.SetValue(System.Windows.Controls.ListBox.SelectionModeProperty, SelectionMode.Multiple);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(NotifyChangeList<BindingType>));

      // Evaluated point values are assigned through EvaluatedPointValueEditor.
      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<EvaluatedPointValueEditor>(EvaluatedPointValueEditor.EvaluatedPointValueProperty, ValueControl.AssigningEditorBinding);
      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(IEvaluatedPointValue));

      // Rotation editor for the grid item rotation, and for the node transformation when the owner
      // type is GridEvaluatedPointsGroup.
      dataTemplate = RotationEditorTemplate;
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[GridNodeFactory<Vector3>.ItemRotationProperty.Metadata] = dataTemplate;
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate.SetValue(SceneNode<Vector3>.TransformationProperty.Metadata,dataTemplate, typeof(GridEvaluatedPointsGroup), null);

      // Materials of type IMaterial<Vector3> get the library's standard assigning editor.
      ValueControl.AddAssigningEditorTemplate<IMaterial<Vector3>>(resources, null, true, true);
      }

    /// <summary>
    /// Registers the CAD interop implementations with the CAD provider, then the factories for
    /// rooms and areas, one for evaluated-points groups and one for rectangle openings. For room
    /// and area factories, Description places each one in the general, interactive or CAD group.
    /// </summary>
    private void InitFactories()
      {

      CAD.CADProvider.Instance.AvailableInterops.Add(new BricsCAD.CADInterop());
      CAD.CADProvider.Instance.AvailableInterops.Add(new AutoCAD19.CADInterop());
      CAD.CADProvider.Instance.AvailableInterops.Add(new AutoCAD19x64.CADInterop());
      CAD.CADProvider.Instance.AvailableInterops.Add(new AutoCAD18.CADInterop());
      CAD.CADProvider.Instance.AvailableInterops.Add(new AutoCAD18x64.CADInterop());
      CAD.CADProvider.Instance.AvailableInterops.Add(new AutoCAD17.CADInterop());
      CAD.CADProvider.Instance.AvailableInterops.Add(new AutoCAD17x64.CADInterop());
      CAD.CADProvider.Instance.AvailableInterops.Add(new AutoCAD16.CADInterop());

      AstraSW.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new CuboidRoomFactory() { Description = AstraSW.Common.Properties.Resources.Group_General });

      AstraSW.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new LShapedRoomFactory() {  Description = AstraSW.Common.Properties.Resources.Group_General  });
      AstraSW.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new SlantCornerRoomFactory() { Description = AstraSW.Common.Properties.Resources.Group_General });

      AstraSW.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new InteractiveCuboidRoomFactory() { Description = Properties.Resources.InteractiveFactories });
      AstraSW.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new PolygonRoomFactory() { Description = Properties.Resources.InteractiveFactories });

      AstraSW.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new CADCuboidRoomFactory() { Description = Properties.Resources.CADFactories });
      AstraSW.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new CADPolygonRoomFactory() { Description = Properties.Resources.CADFactories });

      AstraSW.Common.Factories.Helper.Register<IGeometryNode<Vector3>>(new RectangleAreaFactory() { Description = AstraSW.Common.Properties.Resources.Group_General });

      AstraSW.Common.Factories.Helper.Register<IGeometryNode<Vector3>>(new InteractiveRectangleAreaFactory() { Description = Properties.Resources.InteractiveFactories });
      AstraSW.Common.Factories.Helper.Register<IGeometryNode<Vector3>>(new PolygonAreaFactory() { Description = Properties.Resources.InteractiveFactories });
      AstraSW.Common.Factories.Helper.Register<IGeometryNode<Vector3>>(new CADRectangleAreaFactory() { Description = Properties.Resources.CADFactories });
      AstraSW.Common.Factories.Helper.Register<IGeometryNode<Vector3>>(new CADPolygonAreaFactory() { Description = Properties.Resources.CADFactories });

      AstraSW.Common.Factories.Helper.Register<IEvaluatedPointsGroup>(new GridEvaluatedPointsGroupFactory());

      AstraSW.Common.Factories.Helper.Register<Opening.IOpening>(new Opening.Wizard.Factories.RectangleOpeningFactory());

      }

    /// <summary>
    /// Reads one static property from each of three types so that their static initialization runs
    /// at this point. If any is still null, startup stops with InvalidOperationException instead of
    /// failing later in metadata setup.
    /// </summary>
    private void CallStaticConstructors()
      {
      if (Project.Helper.SemanticProperty == null || AstraSW.Lighting.Scene.Nodes.Helper.IlluminatedMeshProperty == null ||  AstraSW.Math.LinearAlgebra.Geometry.Channels.CommonChannels<Vector3>.Position == null)
        throw new InvalidOperationException("Static constructor exception");
      }

    #region Init properties  metadata

    /// <summary>
    /// Fills the shared metadata tables. The indexer form sets a value for a property wherever it
    /// is shown. SetValue(metadata, value, ownerType, context) is called with an owner type, a
    /// named context such as Report, ProjectPropertiesControl, NewRoomWizard or NewAreaWizard, or
    /// null for either.
    /// </summary>
    private void InitProperties()
      {
      // Registration numbers are disabled in the project properties control and, below, in the
      // Report context.
      AstraSW.Common.Metadata.IsEnabled.SetValue(Company.VATRegistrationNumberProperty.Metadata, false, null, "ProjectPropertiesControl");
      AstraSW.Common.Metadata.IsEnabled.SetValue(Company.CompanyRegistrationNumberProperty.Metadata, false, null, "ProjectPropertiesControl");



      AstraSW.Common.Metadata.IsEnabled.SetValue(ReportSettingsData.ReportCultureProperty.Metadata, false, null, null);

      // In the Report context, company addresses go through Report.Helper.AddressConverter.
      AstraSW.Common.WPF.Metadata.ValueConverter.SetValue(Company.AddressProperty.Metadata, Report.Helper.AddressConverter, null, "Report");

      AstraSW.Common.Metadata.IsEnabled.SetValue(User.UseDeliveryAddressProperty.Metadata, false, null, "Report");
      AstraSW.Common.Metadata.IsEnabled.SetValue(User.DeliveryAddressProperty.Metadata, false, null, "Report");

      AstraSW.Common.Metadata.IsEnabled.SetValue(Project.Project.SupplierProperty.Metadata, false, null, "Report");
      AstraSW.Common.Metadata.IsEnabled.SetValue(Project.Project.CustomerProperty.Metadata, false, null, "Report");

      AstraSW.Common.Metadata.IsEnabled.SetValue(Company.VATRegistrationNumberProperty.Metadata, false, null, "Report");
      AstraSW.Common.Metadata.IsEnabled.SetValue(Company.CompanyRegistrationNumberProperty.Metadata, false, null, "Report");

      AstraSW.Common.Metadata.IsEnabled.SetValue(Project.Helper.ActiveMethodsProperty.Metadata, false, null, "Report");

      AstraSW.Common.Metadata.IsEnabled.SetValue(SceneItem.NameProperty.Metadata, false, null, "Report");
      AstraSW.Common.Metadata.IsEnabled.SetValue(SceneItem.DescriptionProperty.Metadata, false, null, "Report");


      AstraSW.Common.Metadata.IsEnabled.SetValue(AstraSW.Modelling.Geometry.D3.ExtrudedGeometryVector.BaseProperty.Metadata, false, null, "Report");
      // Reports show node transformations with TransformationViewerTemplate, except for
      // GridEvaluatedPointsGroup, which gets RotationViewerTemplate.
      AstraSW.UI.WPF.Reports.Metadata.ReportTemplate[SceneNode<Vector3>.TransformationProperty.Metadata] = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "TransformationViewerTemplate")) as DataTemplate;
      AstraSW.UI.WPF.Reports.Metadata.ReportTemplate.SetValue(SceneNode<Vector3>.TransformationProperty.Metadata, Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "RotationViewerTemplate")) as DataTemplate,typeof(GridEvaluatedPointsGroup), null);

      AstraSW.Common.Metadata.IsEnabled[Project.Helper.ActiveMethodsProperty.Metadata] = false;


      // Names edited through NameDescription must be non-empty strings.
      AstraSW.Common.WPF.Metadata.ValidationRule[NameDescription.NameProperty.Metadata]= StringValidationRule.NonEmptyStringValidation;

      AstraSW.Common.Metadata.NumberFormat[AstraSW.Products.Helper.InputPowerProperty.Metadata] = null;
      // Most product fields are disabled wherever they are shown. Groups, producer and supplier
      // are also marked read-only.
      AstraSW.Common.Metadata.IsEnabled[Product.ProducerProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[Product.GroupsProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[Product.ContainerProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[Product.ContentProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[Product.MemoProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[Product.SpecificationProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[Product.SupplierProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[Item<Product>.IdProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[ItemWithNameDescription<Product>.DescriptionProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[Product.AppearancesProperty.Metadata] = false;

      AstraSW.Common.Metadata.IsEnabled[AstraSW.Lighting.Scene.Nodes.Helper.IlluminatedMeshProperty.Metadata] = false;

      AstraSW.Common.Metadata.IsReadOnly[Product.GroupsProperty.Metadata] = true;
      AstraSW.Common.Metadata.IsReadOnly[Product.ProducerProperty.Metadata] = true;
      AstraSW.Common.Metadata.IsReadOnly[Product.SupplierProperty.Metadata] = true;

      AstraSW.Common.Metadata.IsEnabled.SetValue(BuildingDesign.Project.Helper.SceneProperty.Metadata, false, null, null);



      AstraSW.Common.Metadata.Name.SetValue(AstraSW.Modelling.Geometry.D3.ExtrudedGeometryVector.BaseProperty.Metadata, new ResourceValue<String>("ExtrudedGeometryVector_BaseProperty_Name"), null, null);

      // Name and type are read-only only when the owner type is Luminaire or Lamp.
      AstraSW.Common.Metadata.IsReadOnly.SetValue(ItemWithNameDescription<Product>.NameProperty.Metadata, true, typeof(Luminaire), null);
      AstraSW.Common.Metadata.IsReadOnly.SetValue(Product.TypeProperty.Metadata, true, typeof(Luminaire), null);

      AstraSW.Common.Metadata.IsReadOnly.SetValue(ItemWithNameDescription<Product>.NameProperty.Metadata, true, typeof(Lamp), null);
      AstraSW.Common.Metadata.IsReadOnly.SetValue(Product.TypeProperty.Metadata, true, typeof(Lamp), null);

      AstraSW.Common.Metadata.IsReadOnly.SetValue(Luminaire.LuminousCharacteristicProperty.Metadata, true, null, null);

      AstraSW.Common.Metadata.IsEnabled[SceneNode<Vector3>.LayerProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[SceneNode<Vector3>.IsEnabledProperty.Metadata] = false;

      AstraSW.Common.Metadata.IsEnabled[Project.Helper.SemanticProperty.Metadata] = false;      

      AstraSW.Common.Metadata.IsEnabled[AstraSW.Modelling.Geometry.D3.Line.TypeProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[SceneNode<Vector3>.IsGeneratedProperty.Metadata] = false;

      // Name, description and transformation are placed in the general group, which
      // InitPropertiesComparer puts first.
      AstraSW.Common.Metadata.Group[SceneItem.NameProperty.Metadata] = AstraSW.Common.Properties.Resources.Group_General;
      AstraSW.Common.Metadata.Group[SceneItem.DescriptionProperty.Metadata] = AstraSW.Common.Properties.Resources.Group_General;
      AstraSW.Common.Metadata.Group[SceneNode<Vector3>.TransformationProperty.Metadata] = AstraSW.Common.Properties.Resources.Group_General;

      // The generic helpers below disable the transformation property on each listed math geometry
      // type, and the geometry and material properties on the geometry node of each listed type.
      DisableGeometryTransformationProperty<AstraSW.Math.LinearAlgebra.Geometry.D3.Cuboid>();
      DisableGeometryTransformationProperty<AstraSW.Math.LinearAlgebra.Geometry.D3.Cylinder>();
      DisableGeometryTransformationProperty<AstraSW.Math.LinearAlgebra.Geometry.D3.Rectangle>();  
      DisableGeometryTransformationProperty<AstraSW.Math.LinearAlgebra.Geometry.D3.Ellipsoid>();
      DisableGeometryTransformationProperty<AstraSW.Math.LinearAlgebra.Geometry.D3.Ellipse>();
      DisableGeometryTransformationProperty<AstraSW.Math.LinearAlgebra.Geometry.D3.ExtrudedGeometryVector>();
      DisableGeometryTransformationProperty<AstraSW.Math.LinearAlgebra.Geometry.D3.LShape>();
      DisableGeometryTransformationProperty<AstraSW.Math.LinearAlgebra.Geometry.D3.SlantCornerShape>();
      DisableGeometryTransformationProperty<AstraSW.Math.LinearAlgebra.Geometry.D3.PolygonMesh>();
      DisableGeometryTransformationProperty<AstraSW.Math.LinearAlgebra.Geometry.D3.PolylineMesh>();

      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.Rectangle>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.Ellipse>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.Line>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.Cuboid>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.Ellipsoid>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.ExtrudedGeometryVector>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.Triangle>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.Polygon>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.Polyline>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.Cylinder>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.Rectangle>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.PolylineMesh>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.PolygonMesh>();
      DisableGeometryAndMaterialProperties<AstraSW.Modelling.Geometry.D3.IGeometry>();
      DisableGeometryAndMaterialProperties<AstraSW.Math.LinearAlgebra.Geometry.D3.IGeometry>();

      AstraSW.Common.Metadata.IsEnabled[TextNode<Vector3>.MaterialProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[SceneNodeFactory<Vector3>.TemplateProperty.Metadata] = false;


      // Grid paddings, steps and cylinder height are measured as lengths in metres.
      AstraSW.Common.Metadata.Quality[GridNodeOnSurfaceFactory.FrontPaddingProperty.Metadata] = Meter;
      AstraSW.Common.Metadata.Quality[GridNodeOnSurfaceFactory.LeftPaddingProperty.Metadata] = Meter;

      // Refractive index, shininess, surface mode, wire and brush opacity cannot be edited.
      AstraSW.Common.Metadata.IsEnabled[IlluminationMaterial.RefractiveIndexProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[IlluminationMaterial.ShininessProperty.Metadata] = false;

      AstraSW.Common.Metadata.IsEnabled[SurfaceMaterial<Vector3>.ModeProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[SurfaceMaterial<Vector3>.WireProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[Brush.OpacityProperty.Metadata] = false;

      // The transformation is disabled in the new room and new area wizards.
      AstraSW.Common.Metadata.IsEnabled.SetValue(SceneNode<Vector3>.TransformationProperty.Metadata, false, null, "NewRoomWizard");
      AstraSW.Common.Metadata.IsEnabled.SetValue(SceneNode<Vector3>.TransformationProperty.Metadata, false, null, "NewAreaWizard");


      // Product name and type do not use a custom control.
      AstraSW.Common.Metadata.UseCustomControl.SetValue(ItemWithNameDescription<Product>.NameProperty.Metadata, false, null, null);
      AstraSW.Common.Metadata.UseCustomControl.SetValue(Product.TypeProperty.Metadata, false, null, null);

      // Reflectance spectrum viewer. A Vector3 becomes an opaque scRGB colour with X1, X2 and X3
      // as red, green and blue; for example (0.5, 0.25, 0) gives alpha 1, red 0.5, green 0.25,
      // blue 0. Any other value passes through unchanged, and no back conversion is given.
      DataTemplate colorTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<AstraSW.UI.WPF.Colors.ColorPad>(AstraSW.UI.WPF.Colors.ColorPad.ColorProperty, new Binding() { Converter = new DelegateConverter((v) => {
        if(v is Vector3)
          {
          Vector3 vm = (Vector3)v;
          return System.Windows.Media.Color.FromScRgb(1,(Single)vm.X1, (Single)vm.X2, (Single)vm.X3);
          }
      return v; }) });

      AstraSW.Common.WPF.Metadata.ViewerTemplate[IlluminationMaterial.ReflectanceSpectrumProperty.Metadata] = colorTemplate;

      // Triangle corner editor. Stored points are shown through FromCadRotation and edits are
      // stored through ToCadRotation by way of CadPositionConverter, with the editor stretched to
      // full width.
      DataTemplate vector3Template = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "Vector3Template")) as DataTemplate;

      Binding assigningBind = ValueControl.CreateAssigningEditorBinding(null, null);
      assigningBind.Converter = CadPositionConverter;

      DataTemplate pointEditorTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Vector3>(vector3Template, () => { return new Vector3ViewModel(); }, assigningBind);
      pointEditorTemplate.VisualTree.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
      pointEditorTemplate.VisualTree.SetValue(System.Windows.Controls.Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
     
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[AstraSW.Modelling.Geometry.D3.Triangle.Point1Property.Metadata] = pointEditorTemplate;
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[AstraSW.Modelling.Geometry.D3.Triangle.Point2Property.Metadata] = pointEditorTemplate;
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[AstraSW.Modelling.Geometry.D3.Triangle.Point3Property.Metadata] = pointEditorTemplate;

      // Line endpoints get their own template instance and binding, built the same way as the
      // triangle corner editor.
      vector3Template = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "Vector3Template")) as DataTemplate;
      assigningBind=ValueControl.CreateAssigningEditorBinding(null, null);
      assigningBind.Converter = CadPositionConverter;      
      pointEditorTemplate = AstraSW.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Vector3>(vector3Template, () => { return new Vector3ViewModel(); }, assigningBind);
      
      pointEditorTemplate.VisualTree.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
      pointEditorTemplate.VisualTree.SetValue(System.Windows.Controls.Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);

      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[AstraSW.Modelling.Geometry.D3.Line.StartProperty.Metadata] = pointEditorTemplate;
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[AstraSW.Modelling.Geometry.D3.Line.EndProperty.Metadata] = pointEditorTemplate;


      // Vector3 editor components use the shared number format.
      AstraSW.Common.Metadata.NumberFormat[Vector3ViewModel.X1IProperty.Metadata] = Helper.NumberStringFormat;
      AstraSW.Common.Metadata.NumberFormat[Vector3ViewModel.X2IProperty.Metadata] = Helper.NumberStringFormat;
      AstraSW.Common.Metadata.NumberFormat[Vector3ViewModel.X3IProperty.Metadata] = Helper.NumberStringFormat;


      // Display labels: Size2's Width is labelled Length and its Height Width. Size3's Width is
      // labelled Length, its Height Height and its Depth Width. Product and luminous width and
      // depth follow the same Length and Width labelling.
      AstraSW.Common.Metadata.Name[Size2ViewModel.WidthIProperty.Metadata] = AstraSW.Common.Properties.Resources.Length;
      AstraSW.Common.Metadata.Name[Size2ViewModel.HeightIProperty.Metadata] = AstraSW.Common.Properties.Resources.Width;

      AstraSW.Common.Metadata.Name[Size3ViewModel.WidthIProperty.Metadata] = AstraSW.Common.Properties.Resources.Length;
      AstraSW.Common.Metadata.Name[Size3ViewModel.HeightIProperty.Metadata] = AstraSW.Common.Properties.Resources.Height;
      AstraSW.Common.Metadata.Name[Size3ViewModel.DepthIProperty.Metadata] = AstraSW.Common.Properties.Resources.Width;

      AstraSW.Common.Metadata.Name.SetValue(AstraSW.Products.Helper.WidthProperty.Metadata, new AstraSW.Common.Collections.ResourceValue<String>("Length"), null, null);
      AstraSW.Common.Metadata.Name.SetValue(AstraSW.Products.Helper.DepthProperty.Metadata, new AstraSW.Common.Collections.ResourceValue<String>("Width"), null, null);

      AstraSW.Common.Metadata.Name.SetValue(AstraSW.Products.Electrical.Helper.LuminousWidthProperty.Metadata, new AstraSW.Products.Electrical.ResourceValue<String>("LuminousLength"), null, null);
      AstraSW.Common.Metadata.Name.SetValue(AstraSW.Products.Electrical.Helper.LuminousDepthProperty.Metadata, new AstraSW.Products.Electrical.ResourceValue<String>("LuminousWidth"), null, null);


      AstraSW.Common.Metadata.Quality[AstraSW.Modelling.Geometry.D3.Cylinder.HeightProperty.Metadata] = Meter;

      // The surface fill of both 2D and 3D materials is labelled Color.
      AstraSW.Common.Metadata.Name.SetValue(SurfaceMaterial<Vector2>.FillProperty.Metadata, new AstraSW.Common.Collections.ResourceValue<String>("Color"), null, null);
      AstraSW.Common.Metadata.Name.SetValue(SurfaceMaterial<Vector3>.FillProperty.Metadata, new AstraSW.Common.Collections.ResourceValue<String>("Color"), null, null);

      // Grid steps and paddings use the shared number format.
      AstraSW.Common.Metadata.NumberFormat[GridNodeFactory<Vector3>.DepthStepProperty.Metadata] = Helper.NumberStringFormat;
      AstraSW.Common.Metadata.NumberFormat[GridNodeFactory<Vector3>.WidthStepProperty.Metadata] = Helper.NumberStringFormat;
      AstraSW.Common.Metadata.NumberFormat[GridNodeOnSurfaceFactory.FrontPaddingProperty.Metadata] = Helper.NumberStringFormat;
      AstraSW.Common.Metadata.NumberFormat[GridNodeOnSurfaceFactory.LeftPaddingProperty.Metadata] = Helper.NumberStringFormat;


      AstraSW.Common.Metadata.Quality[GridNodeFactory<Vector3>.DepthStepProperty.Metadata] = Meter;
      AstraSW.Common.Metadata.Quality[GridNodeFactory<Vector3>.WidthStepProperty.Metadata] = Meter;


      }

    /// <summary>
    /// Disables the Transformation property of GeometryWithTransformation&lt;T, Vector3&gt; for one
    /// math geometry type T.
    /// </summary>
    private static void DisableGeometryTransformationProperty<T>() where T : AstraSW.Math.LinearAlgebra.Geometry.GeometryWithTransformation<Vector3>
      {
      AstraSW.Common.Metadata.IsEnabled[AstraSW.Modelling.Geometry.GeometryWithTransformation<T, Vector3>.TransformationProperty.Metadata] = false;
      }

    /// <summary>
    /// Disables both the Geometry and the Material property of GeometryNode&lt;T, Vector3&gt; for
    /// one geometry type T.
    /// </summary>
    private static void DisableGeometryAndMaterialProperties<T>() where T : AstraSW.Math.LinearAlgebra.Geometry.IGeometry<Vector3>
      {
      AstraSW.Common.Metadata.IsEnabled[GeometryNode<T, Vector3>.GeometryProperty.Metadata] = false;
      AstraSW.Common.Metadata.IsEnabled[GeometryNode<T, Vector3>.MaterialProperty.Metadata] = false;
      }

    #endregion

    #region Init menu groups


    /// <summary>
    /// Registers menu groups by key with their localized captions.
    /// </summary>
    private void InitMenuGroups()
      {
      MenuGroup.RegisterMenuGroup("File", AstraSW.UI.WPF.Properties.Resources.File);
      MenuGroup.RegisterMenuGroup("Edit", AstraSW.UI.WPF.Properties.Resources.Edit);
      MenuGroup.RegisterMenuGroup("Building", Properties.Resources.Building);
      MenuGroup.RegisterMenuGroup("Display", Properties.Resources.Display);
      MenuGroup.RegisterMenuGroup("Camera", AstraSW.Modelling.Properties.Resources.Camera);
      MenuGroup.RegisterMenuGroup("WorkPlanes", Properties.Resources.WorkPlanes);
      MenuGroup.RegisterMenuGroup("Manipulation", Properties.Resources.Manipulation);
      MenuGroup.RegisterMenuGroup("GeneralObjects", Properties.Resources.GeneralObjects);
      }
    #endregion
    #region Init applications qualities
    /// <summary>
    /// Sets on the page which units the value editors offer for each physical quantity and which
    /// unit each quantity is displayed in. Frequency appears only in the display map, and electric
    /// current and voltage only in the offered-units map.
    /// </summary>
    private void InitQualities()
      {
      // Prefix lists combined with base units: kilo alone, or kilo and milli, so electric current
      // is combined with both prefixes and mass, voltage and power with kilo.
      IEnumerable<IValueContext<Double>> kilo = new MultiCultureValueContext<Double>[] { Kilo };
      IEnumerable<IValueContext<Double>> kiloMilli = new MultiCultureValueContext<Double>[] { Kilo, Milli };
      var angleDegree = new Quality<Double>[] { ArcDegree };
      var meterMilli = Meter.Multiply(new MultiCultureValueContext<Double>[] { Milli });
      var gramKilo = Gram.Multiply(kilo);
      var ampereKiloMilli = Ampere.Multiply(kiloMilli);
      var voltKilo = Volt.Multiply(kilo);
      var wattKilo = Watt.Multiply(kilo);


      QualifiedValueEditor.SetContextToQualities(Page, new Dictionary<AstraSW.Common.Contexts.IContext<Guid>, IEnumerable<IQuality>>()
        {
        {AstraSW.Physics.Qualities.Quantities.PlaneAngle,angleDegree},
        {AstraSW.Physics.Qualities.Quantities.Length,meterMilli},
        {AstraSW.Physics.Qualities.Quantities.Mass,gramKilo},
        {AstraSW.Physics.Qualities.Quantities.ElectricCurrent,ampereKiloMilli},
        {AstraSW.Physics.Qualities.Quantities.Voltage,voltKilo},
        {AstraSW.Physics.Qualities.Quantities.Power,wattKilo}
        });

      // Display units: degrees, kilograms, hertz, watts, and metres combined with the milli
      // prefix.
      QualifiedValueEditor.SetContextToDisplayQuality(Page, new Dictionary<AstraSW.Common.Contexts.IContext<Guid>, IQuality>()
        {
        {AstraSW.Physics.Qualities.Quantities.PlaneAngle,ArcDegree},
        {AstraSW.Physics.Qualities.Quantities.Mass,Kilogram},
        {AstraSW.Physics.Qualities.Quantities.Frequency,Hertz},
        {AstraSW.Physics.Qualities.Quantities.Power,Watt},
        {AstraSW.Physics.Qualities.Quantities.Length,Meter.Multiply(Milli)}
        });

      }
    #endregion
    #region Init properties comparers
    /// <summary>
    /// Fills the ordering maps of the shared comparer used by property grids. Group entries are
    /// keyed by localized group caption and property entries by property name. Two properties with
    /// the same name therefore share one entry, and a later line overwrites an earlier one.
    /// </summary>
    private void InitPropertiesComparer()
      {
      IDictionary<String, Int32> groupOrderMap = PropertiesGroupNameComparer.Instance.GroupOrderMap;

      // Later assignments to the same key replace earlier ones. Group_Design ends at 4 and
      // Group_Maintenance at Int32.MaxValue. General stays at Int32.MinValue, with Geometry at
      // MinValue + 1 and Material at MinValue + 2.
      groupOrderMap[AstraSW.Common.Properties.Resources.Group_General] = Int32.MinValue; 	
      groupOrderMap[AstraSW.Common.Properties.Resources.Group_Technical] = -1;
      groupOrderMap[AstraSW.Common.Properties.Resources.Group_Dimensions] = 4;
      groupOrderMap[Properties.Resources.Group_Maintenance] = 5;
      groupOrderMap[Properties.Resources.Group_Design] = Int32.MaxValue;
      
      groupOrderMap[AstraSW.Math.Properties.Resources.Geometry] = Int32.MinValue + 1;
      groupOrderMap[AstraSW.Modelling.Properties.Resources.Material] = Int32.MinValue + 2;

      groupOrderMap[Properties.Resources.Group_Design] = 4;
      groupOrderMap[AstraSW.Modelling.Properties.Resources.Group_GridNodeFactoryCountProperties] = 5;
      groupOrderMap[AstraSW.Modelling.Properties.Resources.Group_GridNodeFactoryStepProperties] = 6;
      groupOrderMap[Properties.Resources.Group_GridNodeFactoryPadding] = 7;
      groupOrderMap[Properties.Resources.Group_Maintenance] = Int32.MaxValue;

      // surfaces
      groupOrderMap[Properties.Resources.Ceiling] = -1;
      // Ceiling gets -1 and Floor gets 1 in the group map.
      groupOrderMap[Properties.Resources.Floor] = 1;

      //properties

      IDictionary<String, Int32> propertyMap = PropertiesGroupNameComparer.Instance.PropertyMap;

      // Active methods and hanging height get Int32.MaxValue, product name and description the two
      // lowest values, and width, depth and height 0, 1 and 2.
      propertyMap[Project.Helper.ActiveMethodsProperty.Name] = Int32.MaxValue;
      propertyMap[ItemWithNameDescription<Product>.NameProperty.Name] = Int32.MinValue;
      propertyMap[ItemWithNameDescription<Product>.DescriptionProperty.Name] = Int32.MinValue+1;
      propertyMap[AstraSW.Products.Helper.WidthProperty.Name] = 0;
      propertyMap[AstraSW.Products.Helper.DepthProperty.Name] = 1;
      propertyMap[AstraSW.Products.Helper.HeightProperty.Name] = 2;
      propertyMap[AstraSW.Products.Helper.HangingHeightProperty.Name] = Int32.MaxValue;

      propertyMap[GridNodeOnSurfaceFactory.ChildrenCountProperty.Name] = 5;

      propertyMap[AstraSW.Modelling.Geometry.D3.Line.StartProperty.Name] = 0;
      propertyMap[AstraSW.Modelling.Geometry.D3.Line.EndProperty.Name] = 1;
      propertyMap[AstraSW.Modelling.Geometry.D3.Triangle.Point1Property.Name] = 0;
      propertyMap[AstraSW.Modelling.Geometry.D3.Triangle.Point2Property.Name] = 1;
      propertyMap[AstraSW.Modelling.Geometry.D3.Triangle.Point3Property.Name] = 2;



      propertyMap[Room.Helper.IsMaintenanceCalculatedProperty.Name] = Int32.MinValue;

      // Width and depth counts, steps and paddings each get 0 and 1, so the width-side field and
      // the depth-side field keep a fixed relative order.
      propertyMap[GridNodeFactory<Vector3>.WidthCountProperty.Name] = 0;
      propertyMap[GridNodeFactory<Vector3>.DepthCountProperty.Name] = 1;

      propertyMap[GridNodeFactory<Vector3>.WidthStepProperty.Name] = 0;
      propertyMap[GridNodeFactory<Vector3>.DepthStepProperty.Name] = 1;

      propertyMap[GridNodeOnSurfaceFactory.LeftPaddingProperty.Name] = 0;
      propertyMap[GridNodeOnSurfaceFactory.FrontPaddingProperty.Name] = 1;
      // Plain string keys for properties named AreaFactory and RoomFactory, both at the lowest
      // value.
      propertyMap["AreaFactory"] = Int32.MinValue;
      propertyMap["RoomFactory"] = Int32.MinValue;

      propertyMap[SceneItem.NameProperty.Name] = Int32.MinValue+1;
      propertyMap[SceneItem.DescriptionProperty.Name] = Int32.MinValue + 2;

      propertyMap[User.UseDeliveryAddressProperty.Name] = Int32.MaxValue-1;
      propertyMap[User.DeliveryAddressProperty.Name] = Int32.MaxValue;

      // Address and company fields are numbered upward from Int32.MinValue in the order listed.
      propertyMap[Address.CityProperty.Name] = Int32.MinValue;
      propertyMap[Address.StreetProperty.Name] = Int32.MinValue+1;
      propertyMap[Address.ZipCodeProperty.Name] = Int32.MinValue + 2;

      propertyMap[Company.NameProperty.Name] = Int32.MinValue;
      propertyMap[Company.ContactPersonProperty.Name] = Int32.MinValue + 1;
      propertyMap[Company.AddressProperty.Name] = Int32.MinValue+2;
      propertyMap[Company.PhoneNumberProperty.Name] = Int32.MinValue + 3;
      propertyMap[Company.EmailProperty.Name] = Int32.MinValue + 4;
      propertyMap[Company.WebSiteProperty.Name] = Int32.MinValue + 5;      

      }
    #endregion


    /// <summary>
    /// Applies the DefaultSupplier settings that Clear writes to DeploymentManager.Instance.User,
    /// then makes every contact-related sub-object of the user non-null. Each setting is optional;
    /// a missing one leaves the current value.
    /// </summary>
    private void ReadDefaultSupplierData()
      {
      IEnumerable<IUserSettings> settings = null;

      if (UserSettings.TryGetValue("DefaultSupplier", out settings))
        {
        var nameSettings = settings.GetSettings<ValueUserSettings<IMultiCulture<String>>>("Name", null);

        // The name is taken only when it has a non-empty invariant value, so a blank saved name
        // does not replace the current one.
        if (nameSettings != null  && nameSettings.Value != null && !String.IsNullOrEmpty(nameSettings.Value.Invariant))
          DeploymentManager.Instance.User.Name = nameSettings.Value;
        
        var contactsSettings = settings.GetSettings< ValueUserSettings<IList<IContact>>>("Contacts",null);
        if(contactsSettings!=null)
          {
          // A saved contact list replaces the current contacts entirely; it is not merged with
          // them.
          DeploymentManager.Instance.User.Contacts.Clear();
          foreach (var c in contactsSettings.Value)
            DeploymentManager.Instance.User.Contacts.Add(c);
          }
        
        var deliveryAddressSettings = settings.GetSettings<ValueUserSettings<Address>>("DeliveryAddress",null);
        if (deliveryAddressSettings != null)
          DeploymentManager.Instance.User.DeliveryAddress = deliveryAddressSettings.Value;

        var useDeliveryAddressSettings = settings.GetSettings<ValueUserSettings<bool>>("UseDeliveryAddress", null);
        if (useDeliveryAddressSettings != null)
          DeploymentManager.Instance.User.UseDeliveryAddress = useDeliveryAddressSettings.Value;

        }

      // A missing address becomes a new empty Address. In an existing one, a city or street whose
      // invariant value is empty is reset to null.
      if (DeploymentManager.Instance.User.Address == null)
        DeploymentManager.Instance.User.Address = new Address();
      else
        {
        if (DeploymentManager.Instance.User.Address.City != null && String.IsNullOrEmpty(DeploymentManager.Instance.User.Address.City.Invariant))
          DeploymentManager.Instance.User.Address.City = null;
        if (DeploymentManager.Instance.User.Address.Street != null && String.IsNullOrEmpty(DeploymentManager.Instance.User.Address.Street.Invariant))
          DeploymentManager.Instance.User.Address.Street = null;
        }

      // Delivery address, phone, email, web site and both registration numbers are given new empty
      // objects when null.
      if (DeploymentManager.Instance.User.DeliveryAddress == null)
        DeploymentManager.Instance.User.DeliveryAddress = new Address();


      if (DeploymentManager.Instance.User.PhoneNumber == null)
        DeploymentManager.Instance.User.PhoneNumber = new PhoneNumber();

      if (DeploymentManager.Instance.User.Email == null)
        DeploymentManager.Instance.User.Email = new Email();

      if (DeploymentManager.Instance.User.WebSite == null)
        DeploymentManager.Instance.User.WebSite = new WebSite();

      if (DeploymentManager.Instance.User.VATRegistrationNumber == null)
        DeploymentManager.Instance.User.VATRegistrationNumber = new VATRegistrationNumber();

      if (DeploymentManager.Instance.User.CompanyRegistrationNumber == null)
        DeploymentManager.Instance.User.CompanyRegistrationNumber = new CompanyRegistrationNumber();

      }

    /// <summary>
    /// Restores the user name and password that Clear saves under UserLogin. The password was
    /// stored through ProtectPassword and is decoded here with UnprotectPassword.
    /// </summary>
    private void ReadUserLoginData()
      {
      IEnumerable<IUserSettings> settings = null;

      if (UserSettings.TryGetValue("UserLogin", out settings))
        {
        ValueUserSettings<String> v = settings.GetSettings<ValueUserSettings<String>>("UserName", null);

        if (v != null)
          DeploymentManager.Instance.UserName = v.Value;

        v = settings.GetSettings<ValueUserSettings<String>>("UserPassword", null);

        if (v != null)
          DeploymentManager.Instance.UserPassword = UnprotectPassword(v.Value);

        }
      }

    /// <summary>
    /// Encrypts the UTF-8 bytes with Windows DPAPI for the current user account and returns them as
    /// Base64; only that Windows user can decrypt the result. Null or empty input is returned
    /// unchanged.
    /// </summary>
    private static String ProtectPassword(String password)
      {
      if (String.IsNullOrEmpty(password))
        return password;
      byte[] data = System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(password), null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
      return Convert.ToBase64String(data);
      }

    /// <summary>
    /// Reverses ProtectPassword. A value that is not valid Base64 (FormatException) or cannot be
    /// decrypted for the current user (CryptographicException) is returned as stored, and so is
    /// null or empty input.
    /// </summary>
    private static String UnprotectPassword(String stored)
      {
      if (String.IsNullOrEmpty(stored))
        return stored;
      try
        {
        byte[] data = System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(stored), null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
        return System.Text.Encoding.UTF8.GetString(data);
        }
      catch (FormatException)
        {
        return stored;
        }
      catch (System.Security.Cryptography.CryptographicException)
        {
        return stored;
        }
      }

    /// <summary>
    /// The report print object uses ShowPrintPreview for previews, and its command bindings go onto
    /// the projects editor.
    /// </summary>
    private void InitReportPrint()
      {
      ReportPrint reportPrint = new ReportPrint();
      reportPrint.ShowPrintPreviewMethod = ShowPrintPreview;
      reportPrint.RegisterCommandBindings(true, Page.ProjectsEditor.CommandBindings);

      Page.ProjectsEditor.ReportPrint = reportPrint;
      }

    /// <summary>
    /// Called once, from the first ShowPrintPreview. Sets editors for the printer, page size,
    /// margin, orientation and output settings, plus report templates for companies, persons, flags
    /// and cleanness.
    /// </summary>
    private void InitReportTemplates()
      {
      _reportSettingsTemplate = (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "ReportSettingsTemplate"));

      // Printer items are shown by Name, bound one time.
      DataTemplate printerListItemTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, new Binding("Name") { Mode = BindingMode.OneTime });

      DataTemplate dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<ComboBox>(Selector.SelectedItemProperty, ValueControl.AssigningEditorBinding);

      dataTemplate.VisualTree.SetValue(System.Windows.Controls.Control.PaddingProperty, new Thickness(5, 2, 5, 2));
      // ItemsSource is the AvailablePrinters value read now, when the template is built.
      dataTemplate.VisualTree.SetValue(ItemsControl.ItemsSourceProperty, ReportSettingsData.AvailablePrinters);
      dataTemplate.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, printerListItemTemplate);

      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.PrinterProperty.Metadata] = dataTemplate;

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<PageSizeSelector>(PageSizeSelector.SelectedSizeProperty, ValueControl.AssigningEditorBinding);

      AstraSW.UI.WPF.Reports.PageSize[] pageSizes = new AstraSW.UI.WPF.Reports.PageSize[]
        {
        new AstraSW.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA5),
        new AstraSW.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA4),
        new AstraSW.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA3),
        new AstraSW.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA2),
        new AstraSW.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA1),
        new AstraSW.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA0),
        };
      // The page sizes offered follow the current report's printer. The binding path runs from the
      // projects editor to ReportPrint.Report.ReportSettings.Printer, and the filter converter
      // receives the A5 to A0 list as its parameter.
      dataTemplate.VisualTree.SetBinding(PageSizeSelector.AvailableSizesProperty, new Binding() { Source = Page.ProjectsEditor, Path = new PropertyPath("ReportPrint.Report.ReportSettings.Printer"), Mode = BindingMode.OneWay, Converter = ReportSettingsData.ReportPageSizeFilterConverter.Instance, ConverterParameter = pageSizes });
      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.PageSizeProperty.Metadata] = dataTemplate;

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<PageMarginEditor>(PageMarginEditor.SelectedPageMarginProperty, ValueControl.AssigningEditorBinding);

      // Margin options: no margin, the default report margin from settings, and that default
      // passed through Multiple(1.25), each paired with its caption.
      dataTemplate.VisualTree.SetValue(PageMarginEditor.PageMarginOptionsProperty, new Tuple<Thickness, String>[]
        {
        new Tuple<Thickness, String>(new Thickness(), Properties.Resources.PageMargin_NoMargin),
        new Tuple<Thickness, String>(AstraSW.UI.WPF.Properties.Settings.Default.Report_PageMargin, AstraSW.Common.Properties.Resources.Default),
        new Tuple<Thickness, String>(AstraSW.UI.WPF.Properties.Settings.Default.Report_PageMargin.Multiple(1.25), Properties.Resources.PageMargin_BigMargin),
        });


      dataTemplate.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, printerListItemTemplate);
      dataTemplate.VisualTree.SetValue(System.Windows.Controls.Control.PaddingProperty, new Thickness(5, 2, 5, 2));

      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.PageMarginProperty.Metadata] = dataTemplate;

      dataTemplate = AstraSW.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);

      Dictionary<Enum, Object> valueToItem = new Dictionary<Enum, Object>();
      valueToItem[System.Printing.PageOrientation.Landscape] = AstraSW.UI.WPF.Properties.Resources.Orientation_Landscape;
      valueToItem[System.Printing.PageOrientation.Portrait] = AstraSW.UI.WPF.Properties.Resources.Orientation_Portrait;

      dataTemplate.VisualTree.SetValue(EnumEditor.ValueToItemProperty, valueToItem);
      // The predicate keeps only Landscape and Portrait out of the PageOrientation values.
      dataTemplate.VisualTree.SetValue(EnumEditor.ItemPredicateProperty, new Predicate<Enum>((e) => { return e.Equals(System.Printing.PageOrientation.Landscape) || e.Equals(System.Printing.PageOrientation.Portrait); }));

      AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.PageOrientationProperty.Metadata] = dataTemplate;

      AstraSW.UI.WPF.Reports.Metadata.ReportTemplate[Product.ProducerProperty.Metadata] = (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "CompanyReportTemplate"));
      AstraSW.UI.WPF.Reports.Metadata.ReportTemplate[Company.ContactPersonProperty.Metadata] = (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "PersonReportTemplate"));
      DataTemplate boolTemplate = (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "BoolReportTemplate"));

      // Electronic ballast, maintenance calculation and deployed-by-standard flags all use the
      // bool report template.
      AstraSW.UI.WPF.Reports.Metadata.ReportTemplate[Luminaire.HasElectronicBallastProperty.Metadata] = boolTemplate;
      AstraSW.UI.WPF.Reports.Metadata.ReportTemplate[Room.Helper.IsMaintenanceCalculatedProperty.Metadata] = boolTemplate;
      AstraSW.UI.WPF.Reports.Metadata.ReportTemplate[Helper.IsDeployedByStandardProperty.Metadata] = boolTemplate;
      AstraSW.UI.WPF.Reports.Metadata.ReportTemplate[Room.Helper.CleannessProperty.Metadata] = (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "CleannessReportTemplate"));


      // In the Report context, an observed evaluated-point value is shown by its Name; any other
      // value shows as null.
      AstraSW.Common.WPF.Metadata.ValueConverter.SetValue(GridEvaluatedPointsGroup.ObservedValueProperty.Metadata, new DelegateConverter((v) => { return v is IEvaluatedPointValue ? (v as IEvaluatedPointValue).Name : null; }), null, "Report");
      }

    /// <summary>
    /// Runs once, because the handler detaches itself first. Command-line documents are processed
    /// only when at least one plugin is enabled, and the Direct3D objects are created last, after
    /// the page has loaded.
    /// </summary>
    private void OnWelcomePageLoaded(object sender, RoutedEventArgs e)
      {
      Page.WelcomePage.Loaded -= OnWelcomePageLoaded;
      AstraSW.UI.WPF.Helper.FocusChild(Page.WelcomePage, "_createNewProjectButton");

      if (PluginHost.Instance.HasEnabledPlugins)
        {
        this.Page.ProjectsEditor.UIDocuments.ProcessCommandLine();
        }

      InitSharpDX();

      }

    /// <summary>
    /// Assigning editor for Double: the value is shown formatted with NumberStringFormat2 in an
    /// up-down editor that steps by 1. Back conversion turns empty text into 0. Text that does not
    /// parse returns Binding.DoNothing, which keeps the stored value: typing abc leaves the old
    /// value. Parsing follows the current culture.
    /// </summary>
    static public void AddDoubleEditorTemplate(ResourceDictionary resources)
      {
      Type[] types = new Type[] { typeof(Double) };

      FrameworkElementFactory editorFactory = new FrameworkElementFactory(typeof(UpDownDoubleEditor));

      Binding dataTemplateBinding = ValueControl.CreateAssigningEditorBinding(null,
        new DelegateConverter(v => { return String.Format(Helper.NumberStringFormat2, v); }, v =>
          {
          String str = v as String;
          if (String.IsNullOrEmpty(str))
            return 0d;
          Double d;
          if (!Double.TryParse(str, out d))
            return Binding.DoNothing;
          return d;
          }));

      editorFactory.SetBinding(UpDownDoubleEditor.ValueProperty, dataTemplateBinding);
      editorFactory.SetValue(UpDownDoubleEditor.StepProperty, 1d);

      DataTemplate dataTemplate = new DataTemplate() { VisualTree = editorFactory };

      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, types);
      }

    /// <summary>
    /// Int32 version using the same up-down control, format and step. Empty text gives 0, and text
    /// that is not an integer, such as 2.5, leaves the stored value unchanged.
    /// </summary>
    static public void AddIntEditorTemplate(ResourceDictionary resources)
      {
      Type[] types = new Type[] { typeof(Int32) };

      FrameworkElementFactory editorFactory = new FrameworkElementFactory(typeof(UpDownDoubleEditor));

      Binding dataTemplateBinding = ValueControl.CreateAssigningEditorBinding(null,
        new DelegateConverter(v => { return String.Format(Helper.NumberStringFormat2, v); }, v =>
          {
          String str = v as String;
          if (String.IsNullOrEmpty(str))
            return 0;
          Int32 d;
          if (!Int32.TryParse(str, out d))
            return Binding.DoNothing;
          return d;
          }));

      editorFactory.SetBinding(UpDownDoubleEditor.ValueProperty, dataTemplateBinding);
      editorFactory.SetValue(UpDownDoubleEditor.StepProperty, 1d);

      DataTemplate dataTemplate = new DataTemplate() { VisualTree = editorFactory };

      AstraSW.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, types);
      }

    /// <summary>
    /// Shows the login dialog in a modal window kept off the taskbar; ShowDialog blocks until the
    /// window closes.
    /// </summary>
    private void OnLogin(object sender, ExecutedRoutedEventArgs e)
      {
      Window w = Helper.CreateWindow(null, Properties.Resources.Login, "Login", true, true);
      w.ShowActivated = true;
      w.ShowInTaskbar = false;
      w.Content = new LoginDialog(true) { Margin = new Thickness(10), MinWidth = 600 };

      w.ShowDialog();
      }

    /// <summary>
    /// Saves the supplier, login and known-plugin settings into UserSettings before base.Clear,
    /// then unloads plugins and releases graphics resources. The text measurements are disposed
    /// before the font provider they use, and the provider before the SharpDX control it was built
    /// on. Each reference is null-checked, because InitSharpDX runs only after the welcome page
    /// loads, and each is nulled so a later Clear skips it.
    /// </summary>
    public override void Clear()
      {

      IUserSettings[] defaultSupplierSettings = new IUserSettings[]
        {
        AstraSW.UI.WPF.UserSettings.Helper.ToValueUserSettings<IMultiCulture<String>>(DeploymentManager.Instance.User.Name, "Name", null, null),
        AstraSW.UI.WPF.UserSettings.Helper.ToValueUserSettings<IList<IContact>>(DeploymentManager.Instance.User.Contacts, "Contacts",null, null),
        AstraSW.UI.WPF.UserSettings.Helper.ToValueUserSettings(DeploymentManager.Instance.User.UseDeliveryAddress, "UseDeliveryAddress",null, null),
        AstraSW.UI.WPF.UserSettings.Helper.ToValueUserSettings(DeploymentManager.Instance.User.DeliveryAddress, "DeliveryAddress",null, null),
        };

      // The same key and names that ReadDefaultSupplierData reads back.
      UserSettings["DefaultSupplier"] = defaultSupplierSettings;

      // The password is written only in its ProtectPassword form; ReadUserLoginData reverses it.
      IUserSettings[] userLoginSettings = new IUserSettings[]
        {
        AstraSW.UI.WPF.UserSettings.Helper.ToValueUserSettings(DeploymentManager.Instance.UserName, "UserName",null, null),
        AstraSW.UI.WPF.UserSettings.Helper.ToValueUserSettings(ProtectPassword(DeploymentManager.Instance.UserPassword), "UserPassword",null, null)
        };

      UserSettings["UserLogin"] = userLoginSettings;

      // Ids of loaded plugins and of plugins available for download, stored together as one array
      // under KnownPlugins.
      IUserSettings[] knownPlugins = new IUserSettings[]
        {
        AstraSW.UI.WPF.UserSettings.Helper.ToValueUserSettings(PluginHost.Instance.LoadedPlugins.Concat(PluginHost.Instance.PluginsAvailableForDownload).Select((p) => { return p.Id; }).ToArray(),"KnownPlugins",null,null)
        };

      UserSettings["KnownPlugins"] = knownPlugins;


      // Plugins are unloaded after their ids are saved and before the base class clears.
      PluginHost.Instance.UnloadPlugins();

      base.Clear();

      var tm3 = TextNode<Vector3>.TextMeasurement as TextMeasurement<Vector3>;
      if (tm3 != null)
        {
        tm3.Dispose();
        TextNode<Vector3>.TextMeasurement = null;
        }
      var tm2 = TextNode<Vector2>.TextMeasurement as TextMeasurement<Vector2>;
      if (tm2 != null)
        {
        tm2.Dispose();
        TextNode<Vector2>.TextMeasurement = null;
        }

      if (_fontProvider != null)
        {
        _fontProvider.Dispose();
        _fontProvider = null;
        }

      if (_sharpDXControl != null)
        {
        _sharpDXControl.Dispose();
        _sharpDXControl = null;
        }

      // The deployment manager is cleared last, after all its user data has been copied into
      // settings.
      BuildingDesign.DeploymentManager.Instance.Clear();
      }
    /// <summary>
    /// On the first call it builds the report templates; the null _reportSettingsTemplate marks
    /// that case. It then rebuilds the current project's report items from its active plugins and
    /// gives the viewer the project editor's unit settings. Finally it wraps the viewer in a page
    /// and navigates to it. Returns false when the page has no navigation service or navigation
    /// does not start.
    /// </summary>
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
    private bool ShowPrintPreview(ReportViewer viewer)
      {
      if (_reportSettingsTemplate == null)
        {
        InitReportTemplates();
        viewer.ReportCancelProgressPopup.ContentTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "ReportCancelProgressPopupContentTemplate")) as DataTemplate;

        AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.OutputColorProperty.Metadata] = ValueControl.CreateOutputColorTemplate();
        }
      BuildingDesign.Project.Project currentProject = (Page.ProjectsEditor.UIDocuments.Documents.Current.Data as Project.Project);

      // Storage suppression lasts while the items are cleared and each active plugin adds its own;
      // the using block ends it even if a plugin throws.
      using (StorageHelper.Instance.SuppressStorage())
        {
        currentProject.ReportSettings.Items.Clear();
        foreach (BuildingDesign.Plugin.IPlugin p in currentProject.ActivePlugins())
          {
          p.SetupReportItems(currentProject);
          }
        }


      AstraSW.DesignCenter.Project.ProjectEditor projectEditor = Page.ProjectsEditor.GetCurrentProjectEditor();
      var contextToDisplayQuality = QualifiedValueEditor.GetContextToDisplayQuality(projectEditor);
      var contextToQualities = QualifiedValueEditor.GetContextToQualities(projectEditor);

      // The viewer gets the same offered and displayed units as the project editor, so report
      // values appear in the project's units.
      QualifiedValueEditor.SetContextToDisplayQuality(viewer, contextToDisplayQuality);
      QualifiedValueEditor.SetContextToQualities(viewer, contextToQualities);

      ReportPage reportPage = new ReportPage();
      Report.ReportViewerEx reportViewerEx = new Report.ReportViewerEx(viewer)
        {
        UseLayoutRounding = false,
        SnapsToDevicePixels = true,

        ReportSettings = currentProject.ReportSettings,
        ReportSettingsTemplate = _reportSettingsTemplate,

        JobDescription = ProjectsEditor.GetFileName(Page.ProjectsEditor.UIDocuments.Documents.Current)
        };
      // The wrapper takes keyboard focus once it has loaded.
      reportViewerEx.Loaded += (s,e) => { (s as Report.ReportViewerEx).Focus(); };
      reportPage.Content = reportViewerEx;
      // With KeepAlive false, WPF does not keep this page instance in the navigation journal. The
      // Unloaded handler then releases the report.
      reportPage.KeepAlive = false;
      reportPage.Unloaded += OnPrintPreviewPageUnloaded;

      NavigationService navigationService = NavigationService.GetNavigationService(Page);
      return navigationService != null && navigationService.Navigate(reportPage);
      }
    /// <summary>
    /// Opens the culture-specific manual, the same path InitWelcomePageHyperlinks checks, with the
    /// shell's default handler. If the file is missing, it shows the open-failed message and
    /// returns.
    /// </summary>
    private void OnHelp(object sender, ExecutedRoutedEventArgs e)
      {
      String manualPath = Path.Combine(ApplicationInfo.Instance.Folder, "Data");
      manualPath += String.Format("\\Manual_{0}.pdf", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);

      if (!File.Exists(manualPath))
        {
        MessageBox.Show(AstraSW.Common.Properties.Resources.Documents_OpenFailed);
        return;
        }

      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(manualPath) { UseShellExecute = true });


      }
    /// <summary>
    /// Cleans up when a preview page unloads: it detaches this handler, unhooks the report from the
    /// viewer and clears the page content. It then invalidates the report template and disposes the
    /// wrapper. The cleanup runs once per preview page because the handler removes itself.
    /// </summary>
    private void OnPrintPreviewPageUnloaded(Object sender, System.EventArgs e)
      {
      ReportPage page = sender as ReportPage;
      page.Unloaded -= OnPrintPreviewPageUnloaded;

      Report.ReportViewerEx reportViewerEx = page.Content as Report.ReportViewerEx;
      AstraSW.UI.WPF.Reports.Report report = reportViewerEx.ReportViewer.Report;

      // The report reference is taken before the viewer's Report is set to null, so it can still
      // be invalidated afterwards.
      reportViewerEx.ReportViewer.Report = null;

      page.Content = null;
      report.InvalidateReportTemplate();
      reportViewerEx.Dispose();
      }
    /// <summary>
    /// Every nested value, including the address street and city, starts as a new empty object
    /// rather than null.
    /// </summary>
    private void InitDefaultSupplier()
      {
      _defaultSupplier = new Company()
        {
        Name = new MultiCulture<String>(),
        Address = new Address() { Street = new MultiCulture<String>(), City = new MultiCulture<String>() },
        PhoneNumber = new PhoneNumber(),
        Email = new Email(),
        WebSite = new WebSite(),
        VATRegistrationNumber = new VATRegistrationNumber(),
        CompanyRegistrationNumber = new CompanyRegistrationNumber()
        };
      }


    }
  }
