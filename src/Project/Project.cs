/*
 * Extends the base design-center project with report settings and builds a fully populated new
 * project. CreateEmpty fills in the supplier, an empty customer, a localized name, and the scene,
 * view mode, plugin and method lists, camera, snapping and working-plane defaults. Serialize
 * writes the base content and then the report settings. On load, the nested Activator creates a
 * bare instance and FillProperties restores those values. OnActivated then re-attaches the plugin
 * and method change handlers.
 */
using System;
using System.Linq;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Common.XML;
using AstraSW.Data;
using AstraSW.DesignCenter.Project;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Math.LinearAlgebra.Geometry.D3.BVH;
using AstraSW.Math.LinearAlgebra.Transformation.D3;
using AstraSW.Modelling.Geometry.D3.WorkingPlane;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.WPF.Scene.D3;
using BuildingDesign.Plugin;
using BuildingDesign.Project.ViewMode;

namespace BuildingDesign.Project
{
    public class Project : AstraSW.DesignCenter.Project.Project, IDeserializable
    {
        #region Private Fields

        private Report.ReportSettings _reportSettings;

        #endregion // Private Fields

        #region Public Properties

        public Report.ReportSettings ReportSettings
        {
            get { return _reportSettings; }
            // The changed flag comes from the != operator against the current field. The new and
            // old values and the assigning lambda are handed to the base SetValue, which performs
            // the update.
            set { SetValue("ReportSettings", _reportSettings != value, value, _reportSettings, () => { _reportSettings = value; }, true); }
        }

        #endregion // Public Properties

        #region Public Methods

        public static Project CreateEmpty()
        {
            var project = new Project();
            project.Date = DateTime.Now;
            project.Supplier = AstraSW.Common.Helper.CloneOrDefault(DeploymentManager.Instance.User, (User)null);
            (project.Supplier as Company).ContactPerson = new Person();
            // Every customer sub-object starts as an empty instance rather than null, so the
            // company and its address, contact and web fields can be edited right away.
            project.Customer = new Company()
            {
                Name = new MultiCulture<string>(),
                Address = new Address(){Street = new MultiCulture<string>(), City = new MultiCulture<string>()},
                PhoneNumber = new PhoneNumber(),
                Email = new Email(),
                WebSite = new WebSite(),
                ContactPerson = new Person(),
            };
            var name = new MultiCulture<string>();
            // Only the current culture gets the default "new project" text; other cultures of the
            // name stay unset.
            name[CultureSelector.Instance.Culture] = AstraSW.DesignCenter.Properties.Resources.NewProject;
            project.Name = name;
            project.Description = new MultiCulture<string>();
            Helper.SetScene(project, new SceneNode<Vector3>());
            var items = new NotifyChangeList<ViewModeItem<Vector3>>();
            ViewMode3D.AddDefaultViewModeItems(items);
            var viewMode = new ViewMode3D(items);
            Helper.SetViewMode3D(project, viewMode);
            project.SetValue(Helper.ActivePluginsProperty, new PluginList(project), false);
            project.ReportSettings = new Report.ReportSettings()
                {
                    Header = Properties.Resources.Report_DefaultHeader,
                    PageSize = AstraSW.UI.WPF.Properties.Settings.Default.Report_PageSize,
                    PageMargin = AstraSW.UI.WPF.Properties.Settings.Default.Report_PageMargin,
                    PageOrientation = System.Printing.PageOrientation.Portrait,
                };

            // The method list is seeded with every method currently exposed by the plugin host.
            var methodList = new MethodList(project);
            methodList.Add(PluginHost.Instance.Methods);

            project.SetValue(Helper.ActiveMethodsProperty, methodList, false);

            PerspectiveCameraNode camera = new PerspectiveCameraNode(Vector3.E2, new Vector3(0, -1, 0), new Vector3(0, 0, -1), 45, 1.0 / 8.0, 1000);
            // The camera is zoomed to frame the box from the origin to (10, 5, 10), so a new scene
            // opens looking at that region.
            camera.Zoom(new BoundingBox(Vector3.Zero, new Vector3(10, 5, 10)), Vector3.Zero, SizeModes3D.All, 1.0);
            Helper.SetCamera(project, camera);
            Helper.SetSnapperSettings(project, new SnapperSettings());
            // Points snap in steps of 0.05 and angles in 15° steps, converted to radians (about
            // 0.2618).
            Helper.SetWorkingPlane(project, new AstraSW.Modelling.Scene.Nodes.D3.WorkingPlane(new AstraSW.Modelling.Geometry.D3.WorkingPlane.Plane() { SnapPointsStep = 0.05, AngleSnappingStep = AstraSW.Math.AngleHelper.DegreeToRadian(15.0) }));
            Helper.SetUserSceneViews(project, new NotifyChangeList<UserSceneView>(false));
            return project;
        }
        #endregion // Public Methods

        #region ISerializable Members

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // The "ReportSettings" key must match the one read in Activator.FillProperties, or
            // saved settings load as null.
            data.Add(this.ReportSettings, "ReportSettings", SerializationType.Content);
        }

        #endregion ISerializable Members

        #region IDeserializable Members

        /// <summary>
        /// After a project is read, the plugin and method change handlers are registered again on
        /// the new instance.
        /// </summary>
        public void OnActivated(IReader reader)
        {
            Helper.RegisterActivePluginsChanged(this);
            Helper.RegisterActiveMethodsChanged(this);
        }

        #endregion IDeserializable Members

        #region Public Classes

        public class Activator : AstraSW.DesignCenter.Project.Project.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Returns an unpopulated instance; FillProperties supplies its values afterwards.
                return new Project();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                // Base properties are restored first. Report settings follow and fall back to null
                // when the key is absent.
                base.FillProperties(data, item);
                (item as Project).ReportSettings = data.GetPropertyValue<Report.ReportSettings>("ReportSettings", null);
            }
        }

        #endregion // Public Classes
    }
}
