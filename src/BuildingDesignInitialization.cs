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
using LorsaRa.UI.WPF;
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Common.Factories;
using LorsaRa.Common.IO;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Common.WPF;
using LorsaRa.Data;
using LorsaRa.DesignCenter;
using LorsaRa.DesignCenter.Project;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Math.WPF;

using LorsaRa.Modelling.Geometry.D3;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.Factories;
using LorsaRa.Modelling.Sharpdx;
using LorsaRa.Modelling.Sharpdx.Scene;

using static LorsaRa.Physics.Qualities.SI.Base;
using static LorsaRa.Physics.Qualities.SI.Derived;
using static LorsaRa.Physics.Qualities.SI.Prefixes;
using static LorsaRa.Physics.Qualities.Units;

using LorsaRa.Products;
using LorsaRa.Products.Electrical;

using LorsaRa.Lighting.Scene.Nodes;
using LorsaRa.Lighting.Materials;

using LorsaRa.UI.WPF.Documents.UIDocuments;
using LorsaRa.UI.WPF.UserSettings;
using LorsaRa.UI.WPF.Reports;
using LorsaRa.UI.WPF.PropertyDefinitions;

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
using LorsaRa.Common.WPF.Converters;

namespace BuildingDesign
  {
  public partial class BuildingDesignInitialization : AppInitialization<MainPage, BuildingDesignInitialization>
    {
    static BuildingDesignInitialization()
      {
      // Both directions of the position converter pass anything that is not a Vector3 through
      // unchanged. Display values go through FromCadRotation and edited values go back through
      // ToCadRotation. Because the two matrices are inverse rotations, a value that is shown and
      // then written back unedited returns to its original coordinates.
      CadPositionConverter = new DelegateConverter((v) => { return v is Vector3 ? FromCadRotation.TransformPoint((Vector3)v) : v; }, (v) => { return v is Vector3 ? ToCadRotation.TransformPoint((Vector3)v) : v; });
      CollapsedClearButtonStyle = new Style() { Setters = { new Setter(UIElement.VisibilityProperty, Visibility.Collapsed) } };
      }
    #region static public members
    /// <summary>
    /// ToCadRotation and FromCadRotation rotate by the same quarter turn about the first axis (E1)
    /// in opposite directions, so each undoes the other. Keep the two angles negated pairs, or
    /// positions drift on every edit round trip.
    /// </summary>
    static public readonly MatrixD3 ToCadRotation = MatrixD3.Rotation(Vector3.E1, -LorsaRa.Math.AngleHelper.PIHalf);
    static public readonly MatrixD3 FromCadRotation = MatrixD3.Rotation(Vector3.E1, LorsaRa.Math.AngleHelper.PIHalf);
    static public readonly DelegateConverter CadPositionConverter;
    static public ComponentResourceKey DetailWindowSetButtonStyleKey = new ComponentResourceKey(typeof(BuildingDesignInitialization), "DetailWindowSetButtonStyle");
    static public ComponentResourceKey DetailWindowClearButtonStyleKey = new ComponentResourceKey(typeof(BuildingDesignInitialization), "DetailWindowClearButtonStyle");
    static public Style CollapsedClearButtonStyle;
    static public DataTemplate RotationEditorTemplate;
    #endregion
    #region private members
    private DataTemplate _reportSettingsTemplate;
    private IList<HyperlinkEx> _welcomePageHyperlinks;
    private SharpDXControl _sharpDXControl;
    private FontProvider _fontProvider;
    private IList<String> _sharpDXLogData = new List<String>();
    private Company _defaultSupplier;
    private TaskScheduler _uiScheduler;

    #endregion

    #region public members
    public BuildingDesignInitialization()
      {

      _welcomePageHyperlinks = new List<HyperlinkEx>();

      // Activators are keyed by the type's full name string. The indexer replaces any activator
      // already registered for the same type.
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

    public override void Init(Page page)
      {
      base.Init(page);
      // The captured scheduler belongs to the thread that runs Init, and UIScheduler exposes it
      // for continuations that must run on the UI.
      _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

      DeploymentManager.Instance.InstallDownloadedFiles();

      UserSettingsWriter.AddEnumXmlWriter<VATRegistrationNumber>();
      UserSettingsWriter.AddEnumXmlWriter<CompanyRegistrationNumber>();
      UserSettingsWriter.AddEnumXmlWriter<WebSite>();
      UserSettingsWriter.AddEnumXmlWriter<Email>();
      UserSettingsWriter.AddEnumXmlWriter<PhoneNumber>();
      UserSettingsWriter.AddEnumXmlWriter<Address>();
      
      UserSettingsReader.Activators.Add(typeof(ValueUserSettings<IMultiCulture<String>>).ToString(), new ValueUserSettings<IMultiCulture<String>>.Activator());
      UserSettingsReader.Activators.Add(typeof(ValueUserSettings<IList<IContact>>).ToString(), new ValueUserSettings<IList<IContact>>.Activator());

      LorsaRa.Common.Helper.AddXMLActivators(UserSettingsReader);


      LorsaRa.Data.Helper.AddXMLActivators(UserSettingsReader);

      // The default supplier must exist before settings are read further down.
      InitDefaultSupplier();
      CallStaticConstructors();
      Project.ViewMode.ViewMode3D.FillAvailableModeItems();
      Page.WelcomePage.CommandBindings.Add(new CommandBinding(CommandHelper.LoginCommand, OnLogin));
      IconProvider.Instance.InitBitmapIcons(typeof(BuildingDesignInitialization).Assembly, "data/icons/");
      IconProvider.Instance.AddAliases("Block", "CreateBlock");
      Page.WelcomePage.Style = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "WelcomePageStyle")) as Style;
      Page.ProjectsEditor.UIDocuments.RegisterCommandBindings(Commands.All, true, Page.WelcomePage.CommandBindings);
      Page.CommandBindings.Add(new CommandBinding(CommandHelper.HelpCommand, OnHelp));
      Page.WelcomePage.RecentProjects = Page.ProjectsEditor.UIDocuments.Recent;

      InitProperties();

      // Only Project instances are reported as storable. Changes to Scene.Parent, Camera.Parent
      // and WorkingPlane.Parent yield no items, so re-parenting those parts does not mark the
      // project for storage. Every other property change reports the project itself.
      StorageHelper.Instance.StorableItemsSelectors.Add(new StorageHelper.DelegateBasedItemsSelector((i) => { return i is Project.Project; }, (i, e) =>
          {
          String pn = e.PropertyName();
          if (pn == "Scene.Parent" || pn == "Camera.Parent" || pn == "WorkingPlane.Parent")
            return null;
          return i.ToEnumerable();
          }

      ));
      
      LorsaRa.UI.WPF.Helper.AddXMLActivators(UserSettingsReader);
      LorsaRa.UI.WPF.Helper.AddXMLSerializators(UserSettingsWriter);
      InitTemplates();
      InitReportFactory();
      InitProjectsEditor();
      InitFactories();
      InitMenuGroups();
      InitQualities();
      InitPropertiesComparer();
      ReadDefaultSupplierData();
      ReadUserLoginData();
      InitReportPrint();
      
      // Effects resolve relative shader URIs against the Shaders folder of the application.
      StaticBaseAndDefaultUriContainer<Effect>.StaticBaseUri = new Uri(ApplicationInfo.Instance.Folder + "\\Shaders\\");

      // This is the default distance rounding for geometry tolerances of type Double.
      LorsaRa.Math.Geometry.Tolerances<Double>.Default.DistanceRounding = 0.025;
      Project.TreeView.SemanticNames["Object"] = Properties.Resources.GeneralObjects;

      Project.TreeView.SemanticNames["EvaluatedPointsGroup"] = Properties.Resources.EvaluatedPointsGroups;
      Project.TreeView.SemanticNames["Wall"] = Properties.Resources.Walls;
      Project.TreeView.SemanticNames["Ceiling"] = Properties.Resources.Walls;
      Project.TreeView.SemanticNames["Floor"] = Properties.Resources.Walls;
      Project.TreeView.SemanticNames["EvaluatedPoint"] = Properties.Resources.EvaluatedPoints;

      PluginHost.Instance.LoadPlugins();
      DeploymentManager.Instance.UpdateServerData();

      DeploymentManager.Instance.RegisterPlugins();

      DeploymentManager.Instance.RegisterCommandBindings(Page.WelcomePage);

      InitWelcomePageHyperlinks();

      Page.WelcomePage.Loaded += OnWelcomePageLoaded;
      }

    protected override void OnUserSettingsReaderPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      base.OnUserSettingsReaderPropertyChanged(sender, e);
      // Readers with a negative Version get no extra readers. Any version from 0 through 5 gets
      // the version-5 readers, so older settings files stay readable. Version 6 and above use only
      // the base readers.
      if (e.PropertyName == "Version")
        {
        var r=sender as IReader;
        if (r.Version < 0)
          return;
        if (r.Version < 6)
          r.AddVersion5Readers();
        }
      }


    private void InitWelcomePageHyperlinks()
      {
      String manualPath = Path.Combine(ApplicationInfo.Instance.Folder, "Data");
      // The manual path depends on the UI culture's two-letter code. For a German culture it is
      // Data\Manual_de.pdf under the application folder. The manual link is added only if that
      // file exists.
      manualPath += String.Format("\\Manual_{0}.pdf", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
      if (File.Exists(manualPath))
        {
        _welcomePageHyperlinks.Add(new HyperlinkEx() { NavigateUri = new System.Uri(manualPath), ToolTip = Properties.Resources.Help_Manual, Tag = "Manual" });
        }
      _welcomePageHyperlinks.Add(new HyperlinkEx() { NavigateUri = new System.Uri("mailto:support@vendor.example"), ToolTip = Properties.Resources.Help_Email, Tag = "Email" });
      _welcomePageHyperlinks.Add(new HyperlinkEx() { NavigateUri = new System.Uri("skype:support.contact?chat"), ToolTip = Properties.Resources.Help_Skype, Tag = "Skype" });
      }

    private void InitProjectsEditor()
      {
      Page.ProjectsEditor.Style= Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "ProjectsEditorStyle")) as Style;
      // The recent documents list keeps at most 6 entries.
      Page.ProjectsEditor.UIDocuments.Documents.RecentMaxCount = 6;
      Page.ProjectsEditor.IsTabStop = false;
      Page.ProjectsEditor.UIDocuments.RegisterCommandBindings(Commands.All, true, Page.ProjectsEditor.CommandBindings);
      Page.ProjectsEditor.ProjectTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<Project.ProjectEditor>(Project.ProjectEditor.ProjectProperty, "Data");
      }

    private void InitReportFactory()
      {
      Page.ProjectsEditor.UIDocuments.Documents.Factories.Add(DocumentFactory.Instance);
      }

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
    /// This handler detaches itself, so adapter information is logged once for the first device
    /// only. If the device is null, nothing is logged.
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

    private void InitTemplates()
      {
      ResourceDictionary resources = Application.Current.Resources;

      var propertiesControlEditorTemplate = LorsaRa.UI.WPF.Helper.CreatePropertiesControlEditorTemplate(false, false );
      propertiesControlEditorTemplate.VisualTree.SetValue(PropertiesControl.ValuePropertiesComparerProperty, PropertiesGroupNameComparer.Instance);

      ValueControl.AddCheckBoxBoolTemplate(resources);
      ValueControl.AddDefaultIUriTemplate(resources);

      ValueControl.AddDefaultMultiCultureStringTemplate(resources, false, false, true, null, null);
      ValueControl.AddDefaultNumbersTemplate(resources, true);
      ValueControl.AddDefaultStringTemplate(resources);

      AddDoubleEditorTemplate(resources);
      AddIntEditorTemplate(resources);

      DataTemplate listItemTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, new Binding() { Converter = CultureToNameConverter.DisplayNameInstance });
      DataTemplate dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<ComboBox>(Selector.SelectedItemProperty, ValueControl.AssigningEditorBinding);

      dataTemplate.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, listItemTemplate);
      dataTemplate.VisualTree.SetValue(ItemsControl.ItemsSourceProperty, CultureSelector.Instance.UsableCultures.ToArray());
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(CultureInfo));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, "Name.Current");
      dataTemplate.DataType = typeof(Company);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.ViewerContext, typeof(Company));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<PropertyControl>(PropertyControl.ItemProperty, ValueControl.ViewerBinding);
      dataTemplate.VisualTree.SetValue(PropertyControl.PropertyProperty, Person.GivenNameProperty);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(Person));
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(Person));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<DatePicker>(DatePicker.SelectedDateProperty, ValueControl.AssigningEditorBinding);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(DateTime));


      dataTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "DoubleListEditorView")) as DataTemplate;
      dataTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<System.Collections.IList>(dataTemplate, () => { return new ListEditorViewModel<Double>(); }, ValueControl.EditorBinding);

      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(IList<Double>));

      dataTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "Vector3ListEditorView")) as DataTemplate;
      dataTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<System.Collections.IList>(dataTemplate, () => { return new ListEditorViewModel<Vector3>(); }, ValueControl.EditorBinding);

      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(IList<Vector3>));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<ListViewer>(ListViewer.ItemsProperty, "");      
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.ViewerContext, typeof(IList<Group>));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(SurfaceModes));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(CSGOperation));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(LineTypes));
      
      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);

      Dictionary<Enum, Object> valueToItem = new Dictionary<Enum, Object>();
      valueToItem[Room.Cleanness.VeryClean] = Properties.Resources.VeryClean;
      valueToItem[Room.Cleanness.Clean] = Properties.Resources.Clean;
      valueToItem[Room.Cleanness.Standard] = Properties.Resources.Average;
      valueToItem[Room.Cleanness.Dirty] = Properties.Resources.Dirty;
      dataTemplate.VisualTree.SetValue(EnumEditor.ValueToItemProperty, valueToItem);
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[Room.Helper.CleannessProperty.Metadata] = dataTemplate;

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);

      valueToItem = new Dictionary<Enum, Object>();
      valueToItem[OriginLocation.Center] = LorsaRa.Math.Properties.Resources.Location_Center;
      valueToItem[OriginLocation.LeftBottom] = LorsaRa.Math.Properties.Resources.Location_LeftBottom;
      valueToItem[OriginLocation.RightBottom] = LorsaRa.Math.Properties.Resources.Location_RightBottom;
      valueToItem[OriginLocation.RightTop] = LorsaRa.Math.Properties.Resources.Location_RightTop;
      valueToItem[OriginLocation.LeftTop] = LorsaRa.Math.Properties.Resources.Location_LeftTop;
      dataTemplate.VisualTree.SetValue(EnumEditor.ValueToItemProperty, valueToItem);

      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[LorsaRa.Modelling.Geometry.D3.Rectangle.OriginLocationProperty.Metadata] = dataTemplate;
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[LorsaRa.Modelling.Geometry.D3.LShape.OriginLocationProperty.Metadata] = dataTemplate;
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[LorsaRa.Modelling.Geometry.D3.SlantCornerShape.OriginLocationProperty.Metadata] = dataTemplate;

      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(LorsaRa.Math.LinearAlgebra.Geometry.OriginLocation));


      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);
      valueToItem = new Dictionary<Enum, Object>();
      valueToItem[OriginLocation3D.Center] = LorsaRa.Math.Properties.Resources.Location_Center;
      valueToItem[OriginLocation3D.LeftBottom] = LorsaRa.Math.Properties.Resources.Location_LeftBottom;
      dataTemplate.VisualTree.SetValue(EnumEditor.ValueToItemProperty, valueToItem);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(LorsaRa.Math.LinearAlgebra.Geometry.OriginLocation3D));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);

      valueToItem = new Dictionary<Enum, Object>();
      valueToItem[CornerShape.Corner.LeftBottom] = LorsaRa.Math.Properties.Resources.Location_LeftBottom;
      valueToItem[CornerShape.Corner.RightBottom] = LorsaRa.Math.Properties.Resources.Location_RightBottom;
      valueToItem[CornerShape.Corner.RightTop] = LorsaRa.Math.Properties.Resources.Location_RightTop;
      valueToItem[CornerShape.Corner.LeftTop] = LorsaRa.Math.Properties.Resources.Location_LeftTop;
      dataTemplate.VisualTree.SetValue(EnumEditor.ValueToItemProperty, valueToItem);
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[Room.Wizard.Factories.LShapedRoomFactory.CornerProperty.Metadata] = dataTemplate;

      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(CornerShape.Corner));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<GridNodeFactoryPaddingEditor>(FrameworkElement.DataContextProperty, "");      
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[GridNodeOnSurfaceFactory.LeftPaddingProperty.Metadata] = dataTemplate;

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<GridNodeFactoryPaddingEditor>(FrameworkElement.DataContextProperty, "");
      dataTemplate.VisualTree.SetValue(GridNodeFactoryPaddingEditor.FrontPaddingProperty, true);
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[GridNodeOnSurfaceFactory.FrontPaddingProperty.Metadata] = dataTemplate;
     
      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<CAD.CADPointsEditor>(FrameworkElement.DataContextProperty, "");
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.CADPointsGetTypeProperty, CAD.CADPointsGetTypes.Polygon);
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[Room.Wizard.Factories.CADPolygonRoomFactory.PointsProperty.Metadata] = dataTemplate;



      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[Area.Wizard.Factories.CADPolygonAreaFactory.PointsProperty.Metadata] = dataTemplate;

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<CAD.CADPointsEditor>(FrameworkElement.DataContextProperty, "");
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.CADPointsGetTypeProperty, CAD.CADPointsGetTypes.Polygon);
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.AutoGetPointsProperty, false);
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[CAD.CADObjectWizardData.PointsProperty.Metadata] = dataTemplate;

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<CAD.CADPointsEditor>(FrameworkElement.DataContextProperty, "");      
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.CADPointsGetTypeProperty, CAD.CADPointsGetTypes.Rectangle);
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[Room.Wizard.Factories.CADCuboidRoomFactory.CornersProperty.Metadata] = dataTemplate;
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[Area.Wizard.Factories.CADRectangleAreaFactory.CornersProperty.Metadata] = dataTemplate;

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<CAD.CADPointsEditor>(FrameworkElement.DataContextProperty, "");
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.CADPointsGetTypeProperty, CAD.CADPointsGetTypes.Rectangle);
      dataTemplate.VisualTree.SetValue(CAD.CADPointsEditor.AutoGetPointsProperty, false);
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[CAD.CADObjectWizardData.CornersProperty.Metadata] = dataTemplate;

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<System.Windows.Controls.CheckBox>(ToggleButton.IsCheckedProperty, ValueControl.AssigningEditorBinding);
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[Helper.IsDeployedByStandardProperty.Metadata] = dataTemplate;

      DataTemplate pointsTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<PropertiesControl>(ValueControl.ValueProperty, ValueControl.ViewerBinding);
      Binding pointsBinding = new Binding("AvailableProperties") { Mode = BindingMode.OneWay };
      pointsTemplate.VisualTree.SetBinding(PropertiesControl.ValuePropertiesProperty, pointsBinding);
      pointsTemplate.VisualTree.SetValue(PropertiesControl.ShowGroupsProperty, false);

      dataTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Vector2>(pointsTemplate, () => { return new Vector2ViewModel(); }, ValueControl.AssigningEditorBinding);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(Vector2));

      pointsTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "Vector3Template")) as DataTemplate;

      dataTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Vector3>(pointsTemplate, () => { return new Vector3ViewModel(); }, ValueControl.AssigningEditorBinding);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(Vector3));

      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.DetailAssigningEditorContext, typeof(Vector3));

      pointsTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "Vector3Template")) as DataTemplate;

      dataTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Vector3>(pointsTemplate, () => { return new Vector3ViewModel(); }, ValueControl.AssigningEditorBinding);
      // The viewer context reuses the Vector3 editor but with the editor disabled, so values are
      // shown read-only.
      dataTemplate.VisualTree.SetValue(UIElement.IsEnabledProperty, false);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.ViewerContext, typeof(Vector3));

      dataTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Size2>(propertiesControlEditorTemplate, () => { return new Size2ViewModel(); }, ValueControl.AssigningEditorBinding);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(Size2));

      dataTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Size3>(propertiesControlEditorTemplate, () => { return new Size3ViewModel(); }, ValueControl.AssigningEditorBinding);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(Size3));

      pointsTemplate = Page.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "TransformationD3View")) as DataTemplate;
      Binding transformationD3Binding = ValueControl.CreateAssigningEditorBinding(null, null);

      // The display direction reorders the offset as (X1, -X3, X2) and swaps AngleX2 with AngleX3.
      // The editor therefore shows the second and third axes exchanged. For example, an offset of
      // (1, 2, 3) is shown as (1, -3, 2).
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



      // This binding, including its axis-swapping converter, is shared with RotationEditorTemplate
      // below. The two editors therefore present rotations in the same axis order.
      dataTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<TransformationD3>(pointsTemplate, () => { return new TransformationD3ViewModel() { ShowScaleEditor = false }; }, transformationD3Binding);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(ITransformation<Vector3, Double>));

      pointsTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "RotationTransformationD3View")) as DataTemplate;

      RotationEditorTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<TransformationD3>(pointsTemplate, () => { return new TransformationD3ViewModel() { ShowScaleEditor = false, ShowOffsetEditor = false }; }, transformationD3Binding) ;

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<System.Windows.Controls.ComboBox>(Selector.SelectedItemProperty, ValueControl.AssigningEditorBinding);

      dataTemplate.VisualTree.SetValue(System.Windows.Controls.Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
      dataTemplate.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, Page.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "CurveDashStyleTemplate")));
      dataTemplate.VisualTree.SetValue(ItemsControl.ItemsSourceProperty, new CurveDashStyle[] {CurveDashStyles.Dash, CurveDashStyles.DashDot, CurveDashStyles.Dot, CurveDashStyles.Solid });
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(CurveDashStyle));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<LorsaRa.UI.WPF.Colors.ColorPicker>(LorsaRa.UI.WPF.Colors.ColorPicker.ColorProperty, ValueControl.CreateAssigningEditorBinding(null, LorsaRa.UI.WPF.Colors.ColorConverter.Instance));

      dataTemplate.VisualTree.SetValue(LorsaRa.UI.WPF.Colors.ColorPicker.DropDownModeProperty, true);
      dataTemplate.VisualTree.SetValue(LorsaRa.UI.WPF.Colors.ColorPicker.ShowAlphaEditorProperty, false);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(LorsaRa.Common.Colors.IColor));
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(LorsaRa.Common.Colors.IColor));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<PropertyControl>(PropertyControl.ItemProperty, ValueControl.EditorBinding);
      dataTemplate.VisualTree.SetValue(PropertyControl.PropertyProperty, StringContact.ValueProperty);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(StringContact));
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(StringContact));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<PropertyControl>(PropertyControl.ItemProperty, ValueControl.AssigningEditorBinding);
      dataTemplate.VisualTree.SetValue(PropertyControl.PropertyProperty, ColorBrush.ColorProperty);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(ColorBrush));

      LorsaRa.UI.WPF.Helper.Add(resources, propertiesControlEditorTemplate, ValueControl.EditorContext, typeof(LorsaRa.Modelling.Scene.Materials.Material<Vector3>), typeof(LorsaRa.Modelling.Geometry.D3.Polygon), typeof(LorsaRa.Modelling.Geometry.D3.Rectangle), typeof(LorsaRa.Modelling.Geometry.D3.LShape), typeof(LorsaRa.Modelling.Geometry.D3.SlantCornerShape), typeof(Subject), typeof(Address));
      LorsaRa.UI.WPF.Helper.Add(resources, propertiesControlEditorTemplate, ValueControl.AssigningEditorContext, typeof(LorsaRa.Modelling.Scene.Materials.Material<Vector3>), typeof(LorsaRa.Modelling.Geometry.D3.Polygon), typeof(LorsaRa.Modelling.Geometry.D3.Rectangle), typeof(LorsaRa.Modelling.Geometry.D3.LShape), typeof(LorsaRa.Modelling.Geometry.D3.SlantCornerShape), typeof(Subject), typeof(Address));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<MethodsSelector>();
      dataTemplate.VisualTree.SetBinding(SelectedItemsSynchronizer.SelectedItemsSynchronizedProperty, ValueControl.ViewerBinding);
      dataTemplate.VisualTree.SetValue(System.Windows.Controls.ListBox.SelectionModeProperty, SelectionMode.Multiple);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(MethodList));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<EnumViewer>(EnumViewer.ValueProperty, ValueControl.ViewerBinding);
      valueToItem = new Dictionary<Enum, Object>();
      valueToItem[BindingType.DiagonalSymetry] = Properties.Resources.BindingType_DiagonalSymetry;
      valueToItem[BindingType.LongitudinalSymetry] = Properties.Resources.BindingType_LongitudinalSymetry;
      valueToItem[BindingType.TraverseSymetry] = Properties.Resources.BindingType_TraverseSymetry;
      dataTemplate.VisualTree.SetValue(EnumViewer.ValueToDisplayValueProperty, valueToItem);
      dataTemplate.DataType = typeof(BindingType);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.ViewerContext, typeof(BindingType));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<BindingTypesSelector>();
      dataTemplate.VisualTree.SetBinding(SelectedItemsSynchronizer.SelectedItemsSynchronizedProperty, ValueControl.ViewerBinding);
      dataTemplate.VisualTree.SetValue(System.Windows.Controls.ListBox.SelectionModeProperty, SelectionMode.Multiple);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.EditorContext, typeof(NotifyChangeList<BindingType>));

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<EvaluatedPointValueEditor>(EvaluatedPointValueEditor.EvaluatedPointValueProperty, ValueControl.AssigningEditorBinding);
      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, typeof(IEvaluatedPointValue));

      dataTemplate = RotationEditorTemplate;
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[GridNodeFactory<Vector3>.ItemRotationProperty.Metadata] = dataTemplate;
      // Only for GridEvaluatedPointsGroup, the transformation is edited through the rotation-only
      // template, which hides both the offset and scale editors.
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate.SetValue(SceneNode<Vector3>.TransformationProperty.Metadata,dataTemplate, typeof(GridEvaluatedPointsGroup), null);

      ValueControl.AddAssigningEditorTemplate<IMaterial<Vector3>>(resources, null, true, true);
      }

    private void InitFactories()
      {

      CAD.CADProvider.Instance.AvailableInteropts.Add(new BricsCAD.CADInterop());
      CAD.CADProvider.Instance.AvailableInteropts.Add(new AutoCAD19.CADInterop());
      CAD.CADProvider.Instance.AvailableInteropts.Add(new AutoCAD19x64.CADInterop());
      CAD.CADProvider.Instance.AvailableInteropts.Add(new AutoCAD18.CADInterop());
      CAD.CADProvider.Instance.AvailableInteropts.Add(new AutoCAD18x64.CADInterop());
      CAD.CADProvider.Instance.AvailableInteropts.Add(new AutoCAD17.CADInterop());
      CAD.CADProvider.Instance.AvailableInteropts.Add(new AutoCAD17x64.CADInterop());
      CAD.CADProvider.Instance.AvailableInteropts.Add(new AutoCAD16.CADInterop());

      LorsaRa.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new CuboidRoomFactory() { Description = LorsaRa.Common.Properties.Resources.Group_General });

      LorsaRa.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new LShapedRoomFactory() {  Description = LorsaRa.Common.Properties.Resources.Group_General  });
      LorsaRa.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new SlantCornerRoomFactory() { Description = LorsaRa.Common.Properties.Resources.Group_General });

      LorsaRa.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new InteractiveCuboidRoomFactory() { Description = Properties.Resources.InteractiveFactories });
      LorsaRa.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new PolygonRoomFactory() { Description = Properties.Resources.InteractiveFactories });

      LorsaRa.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new CADCuboidRoomFactory() { Description = Properties.Resources.CADFactories });
      LorsaRa.Common.Factories.Helper.Register<ISceneNode<Vector3>>(new CADPolygonRoomFactory() { Description = Properties.Resources.CADFactories });

      LorsaRa.Common.Factories.Helper.Register<IGeometryNode<Vector3>>(new RectangleAreaFactory() { Description = LorsaRa.Common.Properties.Resources.Group_General });

      LorsaRa.Common.Factories.Helper.Register<IGeometryNode<Vector3>>(new InteractiveRectangleAreaFactory() { Description = Properties.Resources.InteractiveFactories });
      LorsaRa.Common.Factories.Helper.Register<IGeometryNode<Vector3>>(new PolygonAreaFactory() { Description = Properties.Resources.InteractiveFactories });
      LorsaRa.Common.Factories.Helper.Register<IGeometryNode<Vector3>>(new CADRectangleAreaFactory() { Description = Properties.Resources.CADFactories });
      LorsaRa.Common.Factories.Helper.Register<IGeometryNode<Vector3>>(new CADPolygonAreaFactory() { Description = Properties.Resources.CADFactories });

      LorsaRa.Common.Factories.Helper.Register<IEvaluatedPointsGroup>(new GridEvaluatedPointsGroupFactory());

      }

    private void CallStaticConstructors()
      {
      // Reading these static properties forces their declaring types to run their static
      // constructors before anything below relies on them. A null value means a static initializer
      // did not complete, so start-up stops here instead of failing later in a less obvious place.
      if (Project.Helper.SemanticProperty == null || LorsaRa.Lighting.Scene.Nodes.Helper.IlluminatedMeshProperty == null ||  LorsaRa.Math.LinearAlgebra.Geometry.Channels.CommonChannels<Vector3>.Position == null)
        throw new InvalidOperationException("Static constructor exception");
      }

    #region Init properties  metadata

    private void InitProperties()
      {
      LorsaRa.Common.Metadata.IsEnabled.SetValue(Company.VATRegistrationNumberProperty.Metadata, false, null, "ProjectPropertiesControl");
      LorsaRa.Common.Metadata.IsEnabled.SetValue(Company.CompanyRegistrationNumberProperty.Metadata, false, null, "ProjectPropertiesControl");



      LorsaRa.Common.Metadata.IsEnabled.SetValue(ReportSettingsData.ReportCultureProperty.Metadata, false, null, null);

      LorsaRa.Common.WPF.Metadata.ValueConverter.SetValue(Company.AddressProperty.Metadata, Report.Helper.AddressConverter, null, "Report");

      LorsaRa.Common.Metadata.IsEnabled.SetValue(User.UseDeliveryAddressProperty.Metadata, false, null, "Report");
      LorsaRa.Common.Metadata.IsEnabled.SetValue(User.DeliveryAddressProperty.Metadata, false, null, "Report");

      LorsaRa.Common.Metadata.IsEnabled.SetValue(Project.Project.SupplierProperty.Metadata, false, null, "Report");
      LorsaRa.Common.Metadata.IsEnabled.SetValue(Project.Project.CustomerProperty.Metadata, false, null, "Report");

      LorsaRa.Common.Metadata.IsEnabled.SetValue(Company.VATRegistrationNumberProperty.Metadata, false, null, "Report");
      LorsaRa.Common.Metadata.IsEnabled.SetValue(Company.CompanyRegistrationNumberProperty.Metadata, false, null, "Report");

      LorsaRa.Common.Metadata.IsEnabled.SetValue(Project.Helper.ActiveMethodsProperty.Metadata, false, null, "Report");

      LorsaRa.Common.Metadata.IsEnabled.SetValue(SceneItem.NameProperty.Metadata, false, null, "Report");
      LorsaRa.Common.Metadata.IsEnabled.SetValue(SceneItem.DescriptionProperty.Metadata, false, null, "Report");


      LorsaRa.Common.Metadata.IsEnabled.SetValue(LorsaRa.Modelling.Geometry.D3.ExtrudedGeometryVector.BaseProperty.Metadata, false, null, "Report");
      LorsaRa.UI.WPF.Reports.Metadata.ReportTemplate[SceneNode<Vector3>.TransformationProperty.Metadata] = Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "TransformationViewerTemplate")) as DataTemplate;
      LorsaRa.UI.WPF.Reports.Metadata.ReportTemplate.SetValue(SceneNode<Vector3>.TransformationProperty.Metadata, Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "RotationViewerTemplate")) as DataTemplate,typeof(GridEvaluatedPointsGroup), null);

      LorsaRa.Common.Metadata.IsEnabled[Project.Helper.ActiveMethodsProperty.Metadata] = false;


      LorsaRa.Common.WPF.Metadata.ValidationRule[NameDescription.NameProperty.Metadata]= StringValidationRule.NonEmptyStringValidation;

      LorsaRa.Common.Metadata.NumberFormat[LorsaRa.Products.Helper.InputPowerProperty.Metadata] = null;
      LorsaRa.Common.Metadata.IsEnabled[Product.ProducerProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[Product.GroupsProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[Product.ContainerProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[Product.ContentProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[Product.MemoProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[Product.SpecificationProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[Product.SupplierProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[Item<Product>.IdProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[ItemWithNameDescription<Product>.DescriptionProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[Product.AppearancesProperty.Metadata] = false;

      LorsaRa.Common.Metadata.IsEnabled[LorsaRa.Lighting.Scene.Nodes.Helper.IlluminatedMeshProperty.Metadata] = false;

      LorsaRa.Common.Metadata.IsReadOnly[Product.GroupsProperty.Metadata] = true;
      LorsaRa.Common.Metadata.IsReadOnly[Product.ProducerProperty.Metadata] = true;
      LorsaRa.Common.Metadata.IsReadOnly[Product.SupplierProperty.Metadata] = true;

      LorsaRa.Common.Metadata.IsEnabled.SetValue(BuildingDesign.Project.Helper.SceneProperty.Metadata, false, null, null);



      LorsaRa.Common.Metadata.Name.SetValue(LorsaRa.Modelling.Geometry.D3.ExtrudedGeometryVector.BaseProperty.Metadata, new ResourceValue<String>("ExtrudedGeometryVector_BaseProperty_Name"), null, null);

      LorsaRa.Common.Metadata.IsReadOnly.SetValue(ItemWithNameDescription<Product>.NameProperty.Metadata, true, typeof(Luminaire), null);
      LorsaRa.Common.Metadata.IsReadOnly.SetValue(Product.TypeProperty.Metadata, true, typeof(Luminaire), null);

      LorsaRa.Common.Metadata.IsReadOnly.SetValue(ItemWithNameDescription<Product>.NameProperty.Metadata, true, typeof(Lamp), null);
      LorsaRa.Common.Metadata.IsReadOnly.SetValue(Product.TypeProperty.Metadata, true, typeof(Lamp), null);

      LorsaRa.Common.Metadata.IsReadOnly.SetValue(Luminaire.LuminousCharacteristicProperty.Metadata, true, null, null);

      LorsaRa.Common.Metadata.IsEnabled[SceneNode<Vector3>.LayerProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[SceneNode<Vector3>.IsEnabledProperty.Metadata] = false;

      LorsaRa.Common.Metadata.IsEnabled[Project.Helper.SemanticProperty.Metadata] = false;      

      LorsaRa.Common.Metadata.IsEnabled[LorsaRa.Modelling.Geometry.D3.Line.TypeProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[SceneNode<Vector3>.IsGeneratedProperty.Metadata] = false;

      ((IMetadataKey<String, Object>)LorsaRa.Common.Metadata.Group)[SceneItem.NameProperty.Metadata] = LorsaRa.Common.Properties.Resources.Group_General;
      ((IMetadataKey<String, Object>)LorsaRa.Common.Metadata.Group)[SceneItem.DescriptionProperty.Metadata] = LorsaRa.Common.Properties.Resources.Group_General;
      ((IMetadataKey<String, Object>)LorsaRa.Common.Metadata.Group)[SceneNode<Vector3>.TransformationProperty.Metadata] = LorsaRa.Common.Properties.Resources.Group_General;

      DisableGeometryTransformationProperty<LorsaRa.Math.LinearAlgebra.Geometry.D3.Cuboid>();
      DisableGeometryTransformationProperty<LorsaRa.Math.LinearAlgebra.Geometry.D3.Cylinder>();
      DisableGeometryTransformationProperty<LorsaRa.Math.LinearAlgebra.Geometry.D3.Rectangle>();  
      DisableGeometryTransformationProperty<LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipsoid>();
      DisableGeometryTransformationProperty<LorsaRa.Math.LinearAlgebra.Geometry.D3.Ellipse>();
      DisableGeometryTransformationProperty<LorsaRa.Math.LinearAlgebra.Geometry.D3.ExtrudedGeometryVector>();
      DisableGeometryTransformationProperty<LorsaRa.Math.LinearAlgebra.Geometry.D3.LShape>();
      DisableGeometryTransformationProperty<LorsaRa.Math.LinearAlgebra.Geometry.D3.SlantCornerShape>();
      DisableGeometryTransformationProperty<LorsaRa.Math.LinearAlgebra.Geometry.D3.PolygonMesh>();
      DisableGeometryTransformationProperty<LorsaRa.Math.LinearAlgebra.Geometry.D3.PolylineMesh>();

      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.Rectangle>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.Ellipse>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.Line>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.Cuboid>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.Ellipsoid>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.ExtrudedGeometryVector>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.Triangle>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.Polygon>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.Polyline>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.Cylinder>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.Rectangle>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.PolylineMesh>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.PolygonMesh>();
      DisableGeometryAndMaterialProperties<LorsaRa.Modelling.Geometry.D3.IGeometry>();
      DisableGeometryAndMaterialProperties<LorsaRa.Math.LinearAlgebra.Geometry.D3.IGeometry>();

      LorsaRa.Common.Metadata.IsEnabled[TextNode<Vector3>.MaterialProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[SceneNodeFactory<Vector3>.TemplateProperty.Metadata] = false;


      LorsaRa.Common.Metadata.Quality[GridNodeOnSurfaceFactory.FrontPaddingProperty.Metadata] = Meter;
      LorsaRa.Common.Metadata.Quality[GridNodeOnSurfaceFactory.LeftPaddingProperty.Metadata] = Meter;

      LorsaRa.Common.Metadata.IsEnabled[IlluminationMaterial.RefractiveIndexProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[IlluminationMaterial.ShininessProperty.Metadata] = false;

      LorsaRa.Common.Metadata.IsEnabled[SurfaceMaterial<Vector3>.ModeProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[SurfaceMaterial<Vector3>.WireProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[Brush.OpacityProperty.Metadata] = false;

      LorsaRa.Common.Metadata.IsEnabled.SetValue(SceneNode<Vector3>.TransformationProperty.Metadata, false, null, "NewRoomWizard");
      LorsaRa.Common.Metadata.IsEnabled.SetValue(SceneNode<Vector3>.TransformationProperty.Metadata, false, null, "NewAreaWizard");


      LorsaRa.Common.Metadata.UseCustomControl.SetValue(ItemWithNameDescription<Product>.NameProperty.Metadata, false, null, null);
      LorsaRa.Common.Metadata.UseCustomControl.SetValue(Product.TypeProperty.Metadata, false, null, null);

      // A Vector3 reflectance is shown as an opaque scRGB colour, with X1, X2 and X3 as red, green
      // and blue. For example, (0.5, 0.5, 0.5) is shown as mid grey with alpha 1. Any other value
      // passes through unchanged.
      DataTemplate colorTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<LorsaRa.UI.WPF.Colors.ColorPad>(LorsaRa.UI.WPF.Colors.ColorPad.ColorProperty, new Binding() { Converter = new DelegateConverter((v) => {
        if(v is Vector3)
          {
          Vector3 vm = (Vector3)v;
          return System.Windows.Media.Color.FromScRgb(1,(Single)vm.X1, (Single)vm.X2, (Single)vm.X3);
          }
      return v; }) });

      LorsaRa.Common.WPF.Metadata.ViewerTemplate[IlluminationMaterial.ReflectanceSpectrumProperty.Metadata] = colorTemplate;

      DataTemplate vector3Template = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "Vector3Template")) as DataTemplate;

      // Triangle points and line ends are edited in CAD orientation through CadPositionConverter.
      // Each property group builds its own binding and template instance.
      Binding assigningBind = ValueControl.CreateAssigningEditorBinding(null, null);
      assigningBind.Converter = CadPositionConverter;

      colorTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Vector3>(vector3Template, () => { return new Vector3ViewModel(); }, assigningBind);
      colorTemplate.VisualTree.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
      colorTemplate.VisualTree.SetValue(System.Windows.Controls.Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
     
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[LorsaRa.Modelling.Geometry.D3.Triangle.Point1Property.Metadata] = colorTemplate;
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[LorsaRa.Modelling.Geometry.D3.Triangle.Point2Property.Metadata] = colorTemplate;
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[LorsaRa.Modelling.Geometry.D3.Triangle.Point3Property.Metadata] = colorTemplate;

      vector3Template = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "Vector3Template")) as DataTemplate;
      assigningBind=ValueControl.CreateAssigningEditorBinding(null, null);
      assigningBind.Converter = CadPositionConverter;      
      colorTemplate = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<Vector3>(vector3Template, () => { return new Vector3ViewModel(); }, assigningBind);
      
      colorTemplate.VisualTree.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
      colorTemplate.VisualTree.SetValue(System.Windows.Controls.Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);

      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[LorsaRa.Modelling.Geometry.D3.Line.StartProperty.Metadata] = colorTemplate;
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[LorsaRa.Modelling.Geometry.D3.Line.EndProperty.Metadata] = colorTemplate;


      LorsaRa.Common.Metadata.NumberFormat[Vector3ViewModel.X1IProperty.Metadata] = Helper.NumberStringFormat;
      LorsaRa.Common.Metadata.NumberFormat[Vector3ViewModel.X2IProperty.Metadata] = Helper.NumberStringFormat;
      LorsaRa.Common.Metadata.NumberFormat[Vector3ViewModel.X3IProperty.Metadata] = Helper.NumberStringFormat;


      // The width axis is labelled Length and the second axis is labelled Width (for Size3, depth
      // is labelled Width), so the captions follow the room axes rather than the field names.
      LorsaRa.Common.Metadata.Name[Size2ViewModel.WidthIProperty.Metadata] = LorsaRa.Common.Properties.Resources.Length;
      LorsaRa.Common.Metadata.Name[Size2ViewModel.HeightIProperty.Metadata] = LorsaRa.Common.Properties.Resources.Width;

      LorsaRa.Common.Metadata.Name[Size3ViewModel.WidthIProperty.Metadata] = LorsaRa.Common.Properties.Resources.Length;
      LorsaRa.Common.Metadata.Name[Size3ViewModel.HeightIProperty.Metadata] = LorsaRa.Common.Properties.Resources.Height;
      LorsaRa.Common.Metadata.Name[Size3ViewModel.DepthIProperty.Metadata] = LorsaRa.Common.Properties.Resources.Width;

      // Product width and depth are renamed to Length and Width, in line with the size editors
      // above.
      LorsaRa.Common.Metadata.Name.SetValue(LorsaRa.Products.Helper.WidthProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<String>("Length"), null, null);
      LorsaRa.Common.Metadata.Name.SetValue(LorsaRa.Products.Helper.DepthProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<String>("Width"), null, null);

      LorsaRa.Common.Metadata.Name.SetValue(LorsaRa.Products.Electrical.Helper.LuminousWidthProperty.Metadata, new LorsaRa.Products.Electrical.ResourceValue<String>("LuminousLength"), null, null);
      LorsaRa.Common.Metadata.Name.SetValue(LorsaRa.Products.Electrical.Helper.LuminousDepthProperty.Metadata, new LorsaRa.Products.Electrical.ResourceValue<String>("LuminousWidth"), null, null);


      LorsaRa.Common.Metadata.Quality[LorsaRa.Modelling.Geometry.D3.Cylinder.HeightProperty.Metadata] = Meter;

      LorsaRa.Common.Metadata.Name.SetValue(SurfaceMaterial<Vector2>.FillProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<String>("Color"), null, null);
      LorsaRa.Common.Metadata.Name.SetValue(SurfaceMaterial<Vector3>.FillProperty.Metadata, new LorsaRa.Common.Collections.ResourceValue<String>("Color"), null, null);

      LorsaRa.Common.Metadata.NumberFormat[GridNodeFactory<Vector3>.DepthStepProperty.Metadata] = Helper.NumberStringFormat;
      LorsaRa.Common.Metadata.NumberFormat[GridNodeFactory<Vector3>.WidthStepProperty.Metadata] = Helper.NumberStringFormat;
      LorsaRa.Common.Metadata.NumberFormat[GridNodeOnSurfaceFactory.FrontPaddingProperty.Metadata] = Helper.NumberStringFormat;
      LorsaRa.Common.Metadata.NumberFormat[GridNodeOnSurfaceFactory.LeftPaddingProperty.Metadata] = Helper.NumberStringFormat;


      LorsaRa.Common.Metadata.Quality[GridNodeFactory<Vector3>.DepthStepProperty.Metadata] = Meter;
      LorsaRa.Common.Metadata.Quality[GridNodeFactory<Vector3>.WidthStepProperty.Metadata] = Meter;


      }

    private static void DisableGeometryTransformationProperty<T>() where T : LorsaRa.Math.LinearAlgebra.Geometry.GeometryWithTransformation<Vector3>
      {
      LorsaRa.Common.Metadata.IsEnabled[LorsaRa.Modelling.Geometry.GeometryWithTransformation<T, Vector3>.TransformationProperty.Metadata] = false;
      }

    private static void DisableGeometryAndMaterialProperties<T>() where T : LorsaRa.Math.LinearAlgebra.Geometry.IGeometry<Vector3>
      {
      LorsaRa.Common.Metadata.IsEnabled[GeometryNode<T, Vector3>.GeometryProperty.Metadata] = false;
      LorsaRa.Common.Metadata.IsEnabled[GeometryNode<T, Vector3>.MaterialProperty.Metadata] = false;
      }

    #endregion

    #region Init menu groups


    private void InitMenuGroups()
      {
      MenuGroup.RegisterMenuGroup("File", LorsaRa.UI.WPF.Properties.Resources.File);
      MenuGroup.RegisterMenuGroup("Edit", LorsaRa.UI.WPF.Properties.Resources.Edit);
      MenuGroup.RegisterMenuGroup("Building", Properties.Resources.Building);
      MenuGroup.RegisterMenuGroup("Display", Properties.Resources.Display);
      MenuGroup.RegisterMenuGroup("Camera", LorsaRa.Modelling.Properties.Resources.Camera);
      MenuGroup.RegisterMenuGroup("WorkPlanes", Properties.Resources.WorkPlanes);
      MenuGroup.RegisterMenuGroup("Manipulation", Properties.Resources.Manipulation);
      MenuGroup.RegisterMenuGroup("GeneralObjects", Properties.Resources.GeneralObjects);
      }
    #endregion
    #region Init applications qualities
    private void InitQualities()
      {
      IEnumerable<IValueContext<Double>> kilo = new MultiCultureValueContext<Double>[] { Kilo };
      IEnumerable<IValueContext<Double>> kiloMilli = new MultiCultureValueContext<Double>[] { Kilo, Milli };
      var angleDegree = new Quality<Double>[] { ArcDegree };
      // Lengths can be entered in metres or millimetres, while display uses millimetres (see
      // below). Angles use degrees only.
      var meterMilli = Meter.Multiply((IEnumerable<IValueContext<Double>>)new MultiCultureValueContext<Double>[] { Milli });
      var gramKilo = Gram.Multiply(kilo);
      var ampereKiloMilli = Ampere.Multiply(kiloMilli);
      var voltKilo = Volt.Multiply(kilo);
      var wattKilo = Watt.Multiply(kilo);


      QualifiedValueEditor.SetContextToQualities(Page, new Dictionary<LorsaRa.Common.Contexts.IContext<Guid>, IEnumerable<IQuality>>()
        {
        {LorsaRa.Physics.Qualities.Quantities.PlaneAngle,angleDegree},
        {LorsaRa.Physics.Qualities.Quantities.Length,meterMilli},
        {LorsaRa.Physics.Qualities.Quantities.Mass,gramKilo},
        {LorsaRa.Physics.Qualities.Quantities.ElectricCurrent,ampereKiloMilli},
        {LorsaRa.Physics.Qualities.Quantities.Voltage,voltKilo},
        {LorsaRa.Physics.Qualities.Quantities.Power,wattKilo}
        });

      QualifiedValueEditor.SetContextToDisplayQuality(Page, new Dictionary<LorsaRa.Common.Contexts.IContext<Guid>, IQuality>()
        {
        {LorsaRa.Physics.Qualities.Quantities.PlaneAngle,ArcDegree},
        {LorsaRa.Physics.Qualities.Quantities.Mass,Kilogram},
        {LorsaRa.Physics.Qualities.Quantities.Frequency,Hertz},
        {LorsaRa.Physics.Qualities.Quantities.Power,Watt},
        {LorsaRa.Physics.Qualities.Quantities.Length,Meter.Multiply(Milli)}
        });

      }
    #endregion
    #region Init properties comparers
    private void InitPropertiesComparer()
      {
      // Group ranks set later overwrite earlier ones. Group_Design ends at 4 and Group_Maintenance
      // ends at Int32.MaxValue. General uses Int32.MinValue, and Geometry and Material follow it
      // at MinValue+1 and MinValue+2.
      IDictionary<String, Int32> groupOrderMap = PropertiesGroupNameComparer.Instance.GroupOrderMap;

      groupOrderMap[LorsaRa.Common.Properties.Resources.Group_General] = Int32.MinValue; 	
      groupOrderMap[LorsaRa.Common.Properties.Resources.Group_Technical] = -1;
      groupOrderMap[LorsaRa.Common.Properties.Resources.Group_Dimensions] = 4;
      groupOrderMap[Properties.Resources.Group_Maintenance] = 5;
      groupOrderMap[Properties.Resources.Group_Design] = Int32.MaxValue;
      
      groupOrderMap[LorsaRa.Math.Properties.Resources.Geometry] = Int32.MinValue + 1;
      groupOrderMap[LorsaRa.Modelling.Properties.Resources.Material] = Int32.MinValue + 2;

      groupOrderMap[Properties.Resources.Group_Design] = 4;
      groupOrderMap[LorsaRa.Modelling.Properties.Resources.Group_GridNodeFactoryCountProperties] = 5;
      groupOrderMap[LorsaRa.Modelling.Properties.Resources.Group_GridNodeFactoryStepProperties] = 6;
      groupOrderMap[Properties.Resources.Group_GridNodeFactoryPadding] = 7;
      groupOrderMap[Properties.Resources.Group_Maintenance] = Int32.MaxValue;

      // surfaces
      groupOrderMap[Properties.Resources.Ceiling] = -1;
      groupOrderMap[Properties.Resources.Floor] = 1;

      //properties

      IDictionary<String, Int32> propertyMap = ((PropertiesNameComparer)PropertiesGroupNameComparer.Instance).PropertyMap;

      propertyMap[Project.Helper.ActiveMethodsProperty.Name] = Int32.MaxValue;
      propertyMap[ItemWithNameDescription<Product>.NameProperty.Name] = Int32.MinValue;
      propertyMap[ItemWithNameDescription<Product>.DescriptionProperty.Name] = Int32.MinValue+1;
      propertyMap[LorsaRa.Products.Helper.WidthProperty.Name] = 0;
      propertyMap[LorsaRa.Products.Helper.DepthProperty.Name] = 1;
      propertyMap[LorsaRa.Products.Helper.HeightProperty.Name] = 2;
      propertyMap[LorsaRa.Products.Helper.HangingHeightProperty.Name] = Int32.MaxValue;

      propertyMap[GridNodeOnSurfaceFactory.ChildrenCountProperty.Name] = 5;

      propertyMap[LorsaRa.Modelling.Geometry.D3.Line.StartProperty.Name] = 0;
      propertyMap[LorsaRa.Modelling.Geometry.D3.Line.EndProperty.Name] = 1;
      propertyMap[LorsaRa.Modelling.Geometry.D3.Triangle.Point1Property.Name] = 0;
      propertyMap[LorsaRa.Modelling.Geometry.D3.Triangle.Point2Property.Name] = 1;
      propertyMap[LorsaRa.Modelling.Geometry.D3.Triangle.Point3Property.Name] = 2;



      propertyMap[Room.Helper.IsMaintenanceCalculatedProperty.Name] = Int32.MinValue;

      propertyMap[GridNodeFactory<Vector3>.WidthCountProperty.Name] = 0;
      propertyMap[GridNodeFactory<Vector3>.DepthCountProperty.Name] = 1;

      propertyMap[GridNodeFactory<Vector3>.WidthStepProperty.Name] = 0;
      propertyMap[GridNodeFactory<Vector3>.DepthStepProperty.Name] = 1;

      propertyMap[GridNodeOnSurfaceFactory.LeftPaddingProperty.Name] = 0;
      propertyMap[GridNodeOnSurfaceFactory.FrontPaddingProperty.Name] = 1;
      propertyMap["AreaFactory"] = Int32.MinValue;
      propertyMap["RoomFactory"] = Int32.MinValue;

      propertyMap[SceneItem.NameProperty.Name] = Int32.MinValue+1;
      propertyMap[SceneItem.DescriptionProperty.Name] = Int32.MinValue + 2;

      propertyMap[User.UseDeliveryAddressProperty.Name] = Int32.MaxValue-1;
      propertyMap[User.DeliveryAddressProperty.Name] = Int32.MaxValue;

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


    private void ReadDefaultSupplierData()
      {
      IEnumerable<IUserSettings> settings = null;

      // Settings are applied only when a DefaultSupplier entry exists. Each value is applied only
      // when present, so a missing entry keeps the current user data.
      if (UserSettings.TryGetValue("DefaultSupplier", out settings))
        {
        var v = settings.GetSettings<ValueUserSettings<IMultiCulture<String>>>("Name", null);

        // The name is replaced only when its invariant text is non-empty. An empty stored name
        // never wipes out the existing name.
        if (v != null  && v.Value != null && !String.IsNullOrEmpty(v.Value.Invariant))
          DeploymentManager.Instance.User.Name = v.Value;
        
        var ts = settings.GetSettings< ValueUserSettings<IList<IContact>>>("Contacts",null);
        if(ts!=null)
          {
          ((Subject)DeploymentManager.Instance.User).Contacts.Clear();
          foreach (var c in ts.Value)
            ((Subject)DeploymentManager.Instance.User).Contacts.Add(c);
          }
        
        var t = settings.GetSettings<ValueUserSettings<Address>>("DeliveryAddress",null);
        if (t != null)
          DeploymentManager.Instance.User.DeliveryAddress = t.Value;

        var w = settings.GetSettings<ValueUserSettings<bool>>("UseDeliveryAddress", null);
        if (w != null)
          DeploymentManager.Instance.User.UseDeliveryAddress = w.Value;

        }

      // A missing address gets an empty one. A City or Street whose invariant text is empty is
      // reset to null. The remaining fields are given empty objects so the editors never bind to
      // null.
      if (DeploymentManager.Instance.User.Address == null)
        DeploymentManager.Instance.User.Address = new Address();
      else
        {
        if (DeploymentManager.Instance.User.Address.City != null && String.IsNullOrEmpty(DeploymentManager.Instance.User.Address.City.Invariant))
          DeploymentManager.Instance.User.Address.City = null;
        if (DeploymentManager.Instance.User.Address.Street != null && String.IsNullOrEmpty(DeploymentManager.Instance.User.Address.Street.Invariant))
          DeploymentManager.Instance.User.Address.Street = null;
        }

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

    private void ReadUserLoginData()
      {
      IEnumerable<IUserSettings> settings = null;

      if (UserSettings.TryGetValue("UserLogin", out settings))
        {
        ValueUserSettings<String> v = settings.GetSettings<ValueUserSettings<String>>("UserName", null);

        if (v != null)
          DeploymentManager.Instance.UserName = v.Value;

        v = settings.GetSettings<ValueUserSettings<String>>("UserPassword", null);

        // The stored password is decrypted here. Clear writes it back through ProtectPassword, so
        // the two calls must stay paired.
        if (v != null)
          DeploymentManager.Instance.UserPassword = UnprotectPassword(v.Value);

        }
      }

    /// <summary>
    /// The password is encrypted with the Windows data protection API in CurrentUser scope and
    /// stored as Base64. Only the same Windows user account can decrypt it. Null and empty
    /// passwords are returned as they are, so an empty login stays empty.
    /// </summary>
    private static String ProtectPassword(String password)
      {
      if (String.IsNullOrEmpty(password))
        return password;
      byte[] data = System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(password), null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
      return Convert.ToBase64String(data);
      }

    /// <summary>
    /// This reverses ProtectPassword. If the stored text is not valid Base64, or it cannot be
    /// decrypted for this user, the stored text is returned unchanged instead of throwing. Null and
    /// empty values pass through.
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

    private void InitReportPrint()
      {
      var page = Page;
      ReportPrint reportPrint = new ReportPrint();
      reportPrint.ShowPrintPreviewMethod = ShowPrintPreview;
      reportPrint.RegisterCommandBindings(true, page.ProjectsEditor.CommandBindings);

      page.ProjectsEditor.ReportPrint = reportPrint;
      }

    private void InitReportTemplates()
      {
      _reportSettingsTemplate = (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "ReportSettingsTemplate"));

      DataTemplate printerListItemTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty, new Binding("Name") { Mode = BindingMode.OneTime });

      DataTemplate dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<ComboBox>(Selector.SelectedItemProperty, ValueControl.AssigningEditorBinding);

      dataTemplate.VisualTree.SetValue(System.Windows.Controls.Control.PaddingProperty, new Thickness(5, 2, 5, 2));
      dataTemplate.VisualTree.SetValue(ItemsControl.ItemsSourceProperty, ReportSettingsData.AvailablePrinters);
      dataTemplate.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, printerListItemTemplate);

      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.PrinterProperty.Metadata] = dataTemplate;

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<PageSizeSelector>(PageSizeSelector.SelectedSizeProperty, ValueControl.AssigningEditorBinding);

      LorsaRa.UI.WPF.Reports.PageSize[] pageSizes = new LorsaRa.UI.WPF.Reports.PageSize[]
        {
        new LorsaRa.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA5),
        new LorsaRa.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA4),
        new LorsaRa.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA3),
        new LorsaRa.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA2),
        new LorsaRa.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA1),
        new LorsaRa.UI.WPF.Reports.PageSize(System.Printing.PageMediaSizeName.ISOA0),
        };
      // The page sizes offered are A5 to A0, filtered by the converter against the currently
      // selected printer. The list therefore changes when the report's printer changes.
      dataTemplate.VisualTree.SetBinding(PageSizeSelector.AvailableSizesProperty, new Binding() { Source = Page.ProjectsEditor, Path = new PropertyPath("ReportPrint.Report.ReportSettings.Printer"), Mode = BindingMode.OneWay, Converter = ReportSettingsData.ReportPageSizeFilterConverter.Instance, ConverterParameter = pageSizes });
      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.PageSizeProperty.Metadata] = dataTemplate;

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<PageMarginEditor>(PageMarginEditor.SelectedPageMarginProperty, ValueControl.AssigningEditorBinding);

      dataTemplate.VisualTree.SetValue(PageMarginEditor.PageMarginOptionsProperty, new Tuple<Thickness, String>[]
        {
        new Tuple<Thickness, String>(new Thickness(), Properties.Resources.PageMargin_NoMargin),
        new Tuple<Thickness, String>(LorsaRa.UI.WPF.Properties.Settings.Default.Report_PageMargin, LorsaRa.Common.Properties.Resources.Default),
        new Tuple<Thickness, String>(LorsaRa.UI.WPF.Properties.Settings.Default.Report_PageMargin.Multiple(1.25), Properties.Resources.PageMargin_BigMargin),
        });


      dataTemplate.VisualTree.SetValue(ItemsControl.ItemTemplateProperty, printerListItemTemplate);
      dataTemplate.VisualTree.SetValue(System.Windows.Controls.Control.PaddingProperty, new Thickness(5, 2, 5, 2));

      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.PageMarginProperty.Metadata] = dataTemplate;

      dataTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<EnumEditor.Unitialized>(EnumEditor.ValueProperty, ValueControl.AssigningEditorBinding);

      Dictionary<Enum, Object> valueToItem = new Dictionary<Enum, Object>();
      valueToItem[System.Printing.PageOrientation.Landscape] = LorsaRa.UI.WPF.Properties.Resources.Orientation_Landscape;
      valueToItem[System.Printing.PageOrientation.Portrait] = LorsaRa.UI.WPF.Properties.Resources.Orientation_Portrait;

      dataTemplate.VisualTree.SetValue(EnumEditor.ValueToItemProperty, valueToItem);
      // The predicate limits the orientation choice to Landscape and Portrait.
      dataTemplate.VisualTree.SetValue(EnumEditor.ItemPredicateProperty, new Predicate<Enum>((e) => { return e.Equals(System.Printing.PageOrientation.Landscape) || e.Equals(System.Printing.PageOrientation.Portrait); }));

      LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.PageOrientationProperty.Metadata] = dataTemplate;

      LorsaRa.UI.WPF.Reports.Metadata.ReportTemplate[Product.ProducerProperty.Metadata] = (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "CompanyReportTemplate"));
      LorsaRa.UI.WPF.Reports.Metadata.ReportTemplate[Company.ContactPersonProperty.Metadata] = (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "PersonReportTemplate"));
      DataTemplate boolTemplate = (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "BoolReportTemplate"));

      LorsaRa.UI.WPF.Reports.Metadata.ReportTemplate[Luminaire.HasElectronicBallastProperty.Metadata] = boolTemplate;
      LorsaRa.UI.WPF.Reports.Metadata.ReportTemplate[Room.Helper.IsMaintenanceCalculatedProperty.Metadata] = boolTemplate;
      LorsaRa.UI.WPF.Reports.Metadata.ReportTemplate[Helper.IsDeployedByStandardProperty.Metadata] = boolTemplate;
      LorsaRa.UI.WPF.Reports.Metadata.ReportTemplate[Room.Helper.CleannessProperty.Metadata] = (DataTemplate)Application.Current.FindResource(new ComponentResourceKey(typeof(BuildingDesignInitialization), "CleannessReportTemplate"));


      // In reports, an observed value is shown by its name. Values that are not an
      // IEvaluatedPointValue are shown as null.
      LorsaRa.Common.WPF.Metadata.ValueConverter.SetValue(GridEvaluatedPointsGroup.ObservedValueProperty.Metadata, new DelegateConverter((v) => { return v is IEvaluatedPointValue ? (v as IEvaluatedPointValue).Name : null; }), null, "Report");
      }

    /// <summary>
    /// This handler detaches itself, so it runs only on the first load of the welcome page. The
    /// Direct3D control and fonts are created here rather than in Init, so text measurement exists
    /// only after the page has loaded.
    /// </summary>
    private void OnWelcomePageLoaded(object sender, RoutedEventArgs e)
      {
      Page.WelcomePage.Loaded -= OnWelcomePageLoaded;
      LorsaRa.UI.WPF.Helper.FocusChild(Page.WelcomePage, "_createNewProjectButton");

      // The command line is processed only when at least one plugin is enabled.
      if (PluginHost.Instance.HasEnabledPlugins)
        {
        this.Page.ProjectsEditor.UIDocuments.ProcessCommandLine();
        }

      InitSharpDX();

      }

    static public void AddDoubleEditorTemplate(ResourceDictionary resources)
      {
      Type[] types = new Type[] { typeof(Double) };

      FrameworkElementFactory textBox = new FrameworkElementFactory(typeof(UpDownDoubleEditor));

      // Values are displayed through NumberStringFormat2. An empty string is stored as 0. Text
      // that does not parse returns Binding.DoNothing, which leaves the bound value unchanged.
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

      textBox.SetBinding(UpDownDoubleEditor.ValueProperty, dataTemplateBinding);
      textBox.SetValue(UpDownDoubleEditor.StepProperty, 1d);

      DataTemplate dataTemplate = new DataTemplate() { VisualTree = textBox };

      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, types);
      }

    static public void AddIntEditorTemplate(ResourceDictionary resources)
      {
      Type[] types = new Type[] { typeof(Int32) };

      // Integers reuse the double up-down editor with a step of 1. Empty text becomes 0, and text
      // that is not a valid Int32, for example "1.5", leaves the value unchanged.
      FrameworkElementFactory textBox = new FrameworkElementFactory(typeof(UpDownDoubleEditor));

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

      textBox.SetBinding(UpDownDoubleEditor.ValueProperty, dataTemplateBinding);
      textBox.SetValue(UpDownDoubleEditor.StepProperty, 1d);

      DataTemplate dataTemplate = new DataTemplate() { VisualTree = textBox };

      LorsaRa.UI.WPF.Helper.Add(resources, dataTemplate, ValueControl.AssigningEditorContext, types);
      }

    private void OnLogin(object sender, ExecutedRoutedEventArgs e)
      {
      // The login dialog is modal, so ShowDialog blocks until the dialog is closed.
      Window w = Helper.CreateWindow(null, Properties.Resources.Login, "Login", true, true);
      w.ShowActivated = true;
      w.ShowInTaskbar = false;
      w.Content = new LoginDialog(true) { Margin = new Thickness(10), MinWidth = 600 };

      w.ShowDialog();
      }

    /// <summary>
    /// All settings are written into UserSettings before base.Clear runs, which keeps them in what
    /// the base class handles. Plugins are unloaded only after their IDs have been captured for
    /// KnownPlugins.
    /// </summary>
    public override void Clear()
      {

      IUserSettings[] defaultSupplierSettings = new IUserSettings[]
        {
        LorsaRa.UI.WPF.UserSettings.Helper.ToValueUserSettings<IMultiCulture<String>>(DeploymentManager.Instance.User.Name, "Name", null, null),
        LorsaRa.UI.WPF.UserSettings.Helper.ToValueUserSettings<IList<IContact>>(((Subject)DeploymentManager.Instance.User).Contacts, "Contacts",null, null),
        LorsaRa.UI.WPF.UserSettings.Helper.ToValueUserSettings(DeploymentManager.Instance.User.UseDeliveryAddress, "UseDeliveryAddress",null, null),
        LorsaRa.UI.WPF.UserSettings.Helper.ToValueUserSettings(DeploymentManager.Instance.User.DeliveryAddress, "DeliveryAddress",null, null),
        };

      UserSettings["DefaultSupplier"] = defaultSupplierSettings;

      IUserSettings[] userLoginSettings = new IUserSettings[]
        {
        LorsaRa.UI.WPF.UserSettings.Helper.ToValueUserSettings(DeploymentManager.Instance.UserName, "UserName",null, null),
        LorsaRa.UI.WPF.UserSettings.Helper.ToValueUserSettings(ProtectPassword(DeploymentManager.Instance.UserPassword), "UserPassword",null, null)
        };

      UserSettings["UserLogin"] = userLoginSettings;

      IUserSettings[] knownPlugins = new IUserSettings[]
        {
        LorsaRa.UI.WPF.UserSettings.Helper.ToValueUserSettings(PluginHost.Instance.LoadedPlugins.Concat(PluginHost.Instance.PluginsAvailableForDownload).Select((p) => { return p.Id; }).ToArray(),"KnownPlugins",null,null)
        };

      UserSettings["KnownPlugins"] = knownPlugins;


      PluginHost.Instance.UnloadPlugins();

      base.Clear();

      // The text measurements are released first, because they were built over _fontProvider. The
      // font provider is released next, because it was built over _sharpDXControl. The control is
      // released last. Each reference is nulled, so calling Clear a second time does nothing
      // further.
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

      BuildingDesign.DeploymentManager.Instance.Clear();
      }
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
    private bool ShowPrintPreview(ReportViewer viewer)
      {
      // The report templates are built lazily on the first print preview. _reportSettingsTemplate
      // acts as the flag that this has been done, so InitReportTemplates runs at most once.
      if (_reportSettingsTemplate == null)
        {
        InitReportTemplates();
        viewer.ReportCancelProgressPopup.ContentTemplate = Application.Current.FindResource(new ComponentResourceKey(typeof(Project.ProjectEditor), "ReportCancelProgressPopupContentTemplate")) as DataTemplate;

        LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.OutputColorProperty.Metadata] = ValueControl.CreateOutputColorTemplate();
        }
      // The current document's data must be a Project. The code below dereferences it without a
      // null check.
      BuildingDesign.Project.Project currentProject = (Page.ProjectsEditor.UIDocuments.Documents.Current.Data as Project.Project);

      // Storage is suppressed while the report items are cleared and rebuilt by each active
      // plugin, so this regeneration does not count as a project change.
      using (StorageHelper.Instance.SuppressStorage())
        {
        currentProject.ReportSettings.Items.Clear();
        foreach (BuildingDesign.Plugin.IPlugin p in currentProject.ActivePlugins())
          {
          p.SetupReportItems(currentProject);
          }
        }


      // The viewer copies the unit and display-quality settings of the current project editor, so
      // reports use the same units as the editor.
      LorsaRa.DesignCenter.Project.ProjectEditor pe = Page.ProjectsEditor.GetCurrentProjectEditor();
      var cd = QualifiedValueEditor.GetContextToDisplayQuality(pe);
      var cq = QualifiedValueEditor.GetContextToQualities(pe);

      QualifiedValueEditor.SetContextToDisplayQuality(viewer, cd);
      QualifiedValueEditor.SetContextToQualities(viewer, cq);

      ReportPage reportPage = new ReportPage();
      Report.ReportViewerEx re = new Report.ReportViewerEx(viewer)
        {
        UseLayoutRounding = false,
        SnapsToDevicePixels = true,

        ReportSettings = (ReportSettingsData)currentProject.ReportSettings,
        ReportSettingsTemplate = _reportSettingsTemplate,

        JobDescription = ProjectsEditor.GetFileName(Page.ProjectsEditor.UIDocuments.Documents.Current)
        };
      re.Loaded += (s,e) => { (s as Report.ReportViewerEx).Focus(); };
      reportPage.Content = re;
      // With KeepAlive set to false, the page is unloaded when the user navigates away, which
      // triggers the cleanup in OnPrintPreviewPageUnloaded.
      reportPage.KeepAlive = false;
      reportPage.Unloaded += OnPrintPreviewPageUnloaded;

      NavigationService ns = NavigationService.GetNavigationService(Page);
      // The method returns false when the page has no navigation service or navigation is refused.
      // Otherwise the preview page is shown.
      return ns != null && ns.Navigate(reportPage);
      }
    private void OnHelp(object sender, ExecutedRoutedEventArgs e)
      {
      String manualPath = Path.Combine(ApplicationInfo.Instance.Folder, "Data");
      // This uses the same culture-dependent manual path as the welcome page. If the file is
      // missing, a message is shown instead of starting a process.
      manualPath += String.Format("\\Manual_{0}.pdf", CultureInfo.CurrentCulture.TwoLetterISOLanguageName);

      if (!File.Exists(manualPath))
        {
        MessageBox.Show(LorsaRa.Common.Properties.Resources.Documents_OpenFailed);
        return;
        }

      System.Diagnostics.Process.Start(manualPath);


      }
    /// <summary>
    /// This runs once per preview page. The report is detached from the viewer before the viewer is
    /// disposed, and the page content is cleared. The report's template is invalidated so it can be
    /// rebuilt for the next preview.
    /// </summary>
    private void OnPrintPreviewPageUnloaded(Object sender, System.EventArgs e)
      {
      ReportPage page = sender as ReportPage;
      page.Unloaded -= OnPrintPreviewPageUnloaded;

      Report.ReportViewerEx reportViewerEx = page.Content as Report.ReportViewerEx;
      LorsaRa.UI.WPF.Reports.Report report = reportViewerEx.ReportViewer.Report;

      reportViewerEx.ReportViewer.Report = null;

      page.Content = null;
      report.InvalidateReportTemplate();
      reportViewerEx.Dispose();
      }
    private void InitDefaultSupplier()
      {
      // Every field of the default supplier starts with an empty object rather than null.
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
