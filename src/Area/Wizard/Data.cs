/*
 * Holds the state of a wizard that builds one area node under a given parent scene node and hands
 * it back as Result. The type page picks an AreaFactory, the geometry page lists that factory's
 * geometry properties plus the area's General-group properties, and a third page is added only
 * when active plugins require extra property groups. CreateArea builds a fresh node from the
 * factory and copies the previous area's name, description, dynamic properties and child materials
 * onto it. Assigning Area makes DoOnPropertyChanged swap the node in the parent's children and
 * notify the project editor. Moving to the geometry page and any factory property change both call
 * CreateArea again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using AstraSW.Common;
using Metadata = AstraSW.Common.Metadata;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Data;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.Geometry.Transformation;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Products;
using AstraSW.UI.WPF;
using AstraSW.UI.WPF.Wizard;
using AstraSW.Common.WPF;
using AstraSW.Data.WPF;
using AstraSW.Common.Factories;
using BuildingDesign.Area.Wizard.Factories;
using AstraSW.Modelling;
using BuildingDesign.Plugin;
using BuildingDesign.Project;
using AstraSW.DesignCenter;
using System.ComponentModel;

namespace BuildingDesign.Area.Wizard
{
    /// <summary>
    /// The wizard data; its pages are kept in Pages and looked up by type, and Area is the node
    /// that Result returns.
    /// </summary>
    public class Data : WizardDataBase
    {
        #region pages data definitons

        /// <summary>
        /// The first page, which owns the chosen factory and turns it into a new area node.
        /// </summary>
        public class AreaTypePageData : SubDataBase<Data>
        {
            private AreaFactory _areaFactory;

            private ICollectionView _availableAreaFactories;

            public AreaTypePageData(Data parentData) : base(parentData)
            {
                
            }

            public AreaFactory AreaFactory
            {
                get { return _areaFactory; }
                set 
                { 
                    // The subscribe and unsubscribe work on the factory runs in
                    // DoOnPropertyChanged below, which SetValue is expected to reach with the new
                    // and old values.
                    SetValue("AreaFactory", value != _areaFactory, value, _areaFactory, delegate
                    {
                        _areaFactory = value;
                    }, true); 
                }
            }

            public ICollectionView AvailableAreaFactories
            {
                get
                {
                    if (_availableAreaFactories == null)
                    {
                        // ToArray takes the factories present on first access, and the view is
                        // cached, so factories registered later don't appear; if the default view
                        // is not a ListCollectionView the field stays null and this runs again
                        // next time.
                        _availableAreaFactories = CollectionViewSource.GetDefaultView(FactoryProvider.Instance.Factories.OfType<Factories.AreaFactory>().ToArray()) as ListCollectionView;
                        if (_availableAreaFactories != null)
                        {
                            _availableAreaFactories.GroupDescriptions.Clear();
                            // Groups the list by each factory's Description property.
                            _availableAreaFactories.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                        }
                    }
                    return _availableAreaFactories;
                }
            }

            /// <summary>
            /// Needs AreaFactory to be set, since it is dereferenced at once. A null result from
            /// the factory still gets assigned, so the old area is removed from the parent and none
            /// replaces it.
            /// </summary>
            public void CreateArea()
            {
                Data parentData = ParentData;

                IGeometryNode<Vector3> area = AreaFactory.CreateObject();
                if (area != null)
                {
                    // Copying from the area being replaced keeps user edits when the factory or
                    // its settings change.
                    if (parentData.Area != null)
                    {
                        CopyAreaProperties(parentData.Area, area);
                    }
                }
                parentData.Area = area;
            }

            /// <summary>
            /// Moves the regeneration handler from the old factory to the new one, so only the
            /// selected factory's changes rebuild the area.
            /// </summary>
            protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
            {
                base.DoOnPropertyChanged(propertyName, newValue, oldValue);

                if (propertyName == "AreaFactory")
                {
                    if (oldValue is AreaFactory)
                    {
                        (oldValue as AreaFactory).PropertyChanged -= OnAreaFactoryPropertyChanged;
                    }
                    if (newValue is AreaFactory)
                    {
                        (newValue as AreaFactory).SetDefaultValues();
                        (newValue as AreaFactory).PropertyChanged += OnAreaFactoryPropertyChanged;
                    }
                }
            }

            /// <summary>
            /// Children are matched by index and only when both nodes have children. For example,
            /// with three old children and two new ones, only indexes 0 and 1 get materials, and
            /// children that aren't geometry nodes are skipped.
            /// </summary>
            protected virtual void CopyAreaProperties(IGeometryNode<Vector3> oldArea, IGeometryNode<Vector3> newArea)
            {
                newArea.Name = oldArea.Name;
                newArea.Description = oldArea.Description;
                oldArea.DP.CopyTo(newArea.DP);

                if (oldArea.HasChildren && newArea.HasChildren)
                {
                    for (int x = 0; x < oldArea.Children.Count(); x++)
                    {
                        IGeometryNode<Vector3> oldChild = oldArea.Children[x] as IGeometryNode<Vector3>;
                        if (oldChild != null && x <= (newArea.Children.Count() - 1))
                        {
                            IGeometryNode<Vector3> newChild = newArea.Children[x] as IGeometryNode<Vector3>;
                            if (newChild != null)
                            {
                                newChild.Material = oldChild.Material;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Any property change on the factory rebuilds the area, and each rebuild replaces the
            /// node in the parent.
            /// </summary>
            private void OnAreaFactoryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                ParentData.AreaTypePage.CreateArea();
            }

            /// <summary>
            /// Adds the handler again even if DoOnPropertyChanged already attached it; a handler
            /// added twice runs twice, so pair this with UnRegisterFactoryChanges.
            /// </summary>
            public void RegisterFactoryChanges()
            {
                if (AreaFactory != null)
                {
                    AreaFactory.PropertyChanged += OnAreaFactoryPropertyChanged;
                }
            }

            public void UnRegisterFactoryChanges()
            {
                if (AreaFactory != null)
                {
                    AreaFactory.PropertyChanged -= OnAreaFactoryPropertyChanged;
                }
            }
        }

        /// <summary>
        /// The second page, which shows the factory's geometry settings next to the area's general
        /// properties.
        /// </summary>
        public class AreaGeometryPageData : SubDataBase<Data>
        {
            private new static IProperty AreaFactoryProperty;
            private new static IProperty AreaProperty;

            public AreaGeometryPageData(Data parentData) : base(parentData)
            {
                // AreaFactoryProperty points at this page's AreaFactory, and AreaProperty at
                // ParentData.Area, so listed properties can be resolved from this page as root.
                AreaFactoryProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<AreaGeometryPageData>("AreaFactory", true, false, null);
                AreaProperty = AstraSW.Common.PropertyDefinitions.Helper.SubProperty(AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<AreaGeometryPageData>("ParentData", true, false, null), Data.AreaProperty);
                ParentData.PropertyChanged += OnParentDataPropertyChanged;
            }

            /// <summary>
            /// Reads through to the type page, so this page always shows the factory chosen there.
            /// </summary>
            public AreaFactory AreaFactory
            {
                get
                {
                    return ParentData.AreaTypePage.AreaFactory;
                }
            }

            /// <summary>
            /// Evaluated anew on each enumeration: first the factory's geometry properties under
            /// the AreaFactory path, then the area's properties whose Group metadata equals the
            /// General group, under the ParentData.Area path.
            /// </summary>
            public override System.Collections.Generic.IEnumerable<IProperty> AvailableProperties
            {
                get
                {
                    if (AreaFactory != null)
                    {
                        foreach (var p in AreaFactory.AreaGeometryProperties)
                            yield return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(AreaFactoryProperty, p);
                    }
                    if (ParentData.Area != null)
                    {
                        foreach (var p in ParentData.Area.AvailableProperties)
                            if (object.Equals(Metadata.Group[p.Metadata], AstraSW.Common.Properties.Resources.Group_General))
                                yield return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(AreaProperty, p);
                    }
                }
            }

            /// <summary>
            /// Detaches from the parent data; call it before the page is dropped so a later area
            /// change doesn't raise notifications on it.
            /// </summary>
            public void Clear()
            {
                ParentData.PropertyChanged -= OnParentDataPropertyChanged;
            }

            private void OnParentDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // A new area changes the second half of the property list, so bindings are told to
                // read it again.
                if (e.PropertyName == "Area")
                {
                    OnPropertyChanged("AvailableProperties");
                }
            }
        }

        /// <summary>
        /// A page with an empty property list that passes on the area's AvailableProperties changes
        /// to its own listeners.
        /// </summary>
        public class DynamicPropertiesPageData : SubDataBase<Data>
        {
            public DynamicPropertiesPageData(Data parentData) : base(parentData)
            {
                ParentData.PropertyChanged += OnParentDataPropertyChanged;
                if (ParentData.Area != null)
                {
                    // Covers an area that already exists when the page is built; later areas are
                    // wired in OnParentDataPropertyChanged.
                    ParentData.Area.PropertyChanged += OnAreaPropertyChanged;
                }
            }

            public override System.Collections.Generic.IEnumerable<IProperty> AvailableProperties
            {
                get 
                {
                    yield break;
                }
            }

            public void Clear()
            {
                ParentData.PropertyChanged -= OnParentDataPropertyChanged;
            }

            private void OnParentDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Area")
                {
                    // Only the library's extended event args carry old and new values; plain args
                    // leave the handlers as they were.
                    AstraSW.Common.Events.PropertyChangedEventArgs args = e as AstraSW.Common.Events.PropertyChangedEventArgs;
                    if (args != null)
                    {
                        IGeometryNode<Vector3> newV = args.NewValue as IGeometryNode<Vector3>;
                        if (newV != null)
                        {
                            newV.PropertyChanged += OnAreaPropertyChanged;
                        }
                        IGeometryNode<Vector3> oldV = args.OldValue as IGeometryNode<Vector3>; 
                        if (oldV != null)
                        {
                            oldV.PropertyChanged -= OnAreaPropertyChanged;
                        }
                    }
                }
            }

            private void OnAreaPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "AvailableProperties")
                {
                    OnPropertyChanged("AvailableProperties");
                }
            }

            private static SubProperty AreaSubProperty(IProperty p)
            {
                return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(ParentDataProperty, AstraSW.Common.PropertyDefinitions.Helper.SubProperty(AreaProperty, p));
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Set once in the static constructor and used by the geometry page to build its
        /// ParentData.Area property path.
        /// </summary>
        public static readonly IProperty AreaProperty;

        private ISceneNode<Vector3> _areaParent;
        public ISceneNode<Vector3> AreaParent
        {
            get { return _areaParent; }
        }

        private IGeometryNode<Vector3> _area;
        public IGeometryNode<Vector3> Area
        {
            get { return _area; }
            // Private, so only this class and its nested pages can assign it; the assignment goes
            // through DoOnPropertyChanged, which keeps the parent's children in step.
            private set 
            { 
                SetValue("Area", value != _area, value, _area, delegate
                {
                    _area = value;
                }, false); 
            }
        }

        /// <summary>
        /// Returns null if no page of this type was added; DynamicPropertiesPage is absent when no
        /// plugin requires extra property groups.
        /// </summary>
        public AreaTypePageData AreaTypePage
        {
            get
            {
                return this.Pages.OfType<AreaTypePageData>().FirstOrDefault();
            }
        }

        public AreaGeometryPageData AreaGeometryPage
        {
            get
            {
                return this.Pages.OfType<AreaGeometryPageData>().FirstOrDefault();
            }
        }

        public DynamicPropertiesPageData DynamicPropertiesPage
        {
            get
            {
                return this.Pages.OfType<DynamicPropertiesPageData>().FirstOrDefault();
            }
        }

        public override object Result
        {
            get
            {
                return Area;
            }
        }

        public override bool CanFinish
        {
            get
            {
                // Finishing needs an area whose geometry reports itself valid, on top of the base
                // rules.
                if (this.Area == null || !this.Area.Geometry.IsValid)
                {
                    return false;
                }
                return base.CanFinish;
            }
        }

        private IList<string> _requiredAreaAditionalPropertyGroups;
        public IList<string> RequiredAreaAditionalPropertyGroups
        {
            get { return _requiredAreaAditionalPropertyGroups; }
        }

        #endregion

        #region constructor

        /// <summary>
        /// The parent is required. For an InteractiveFactory the area is built at once, and if that
        /// gives nothing the wizard goes back to the type page.
        /// </summary>
        public Data(ISceneNode<Vector3> areaParent, AreaFactory factory = null, int startingPageIndex = 0)
        {
            ValidationHelper.ValidateNonNullArgument(areaParent, "areaParent");

            _areaParent = areaParent;

            InitPages(areaParent, this, factory, startingPageIndex);

            if (factory is InteractiveFactory)
            {
                AreaTypePage.CreateArea();
                if (this.Area == null)
                {
                    this.Pages.CurrentIndex = 0;
                }
            }
        }

        /// <summary>
        /// The Area property's display name comes from the resources.
        /// </summary>
        static Data()
        {
            AreaProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Data>("Area", true, false, null);
            Metadata.Name[AreaProperty.Metadata] = Properties.Resources.Area;

        }

        #endregion

        public override bool CanGoNext
        {
            get
            {
                // On the type page, moving on needs a chosen factory.
                if (Current is AreaTypePageData &&
                    AreaTypePage.AreaFactory == null)
                {
                    return false;
                }
                return base.CanGoNext;
            }
        }

        /// <summary>
        /// The parent reference is cleared before Area is set to null, so DoOnPropertyChanged skips
        /// its parent update and the created area stays in the scene. The type page is cleared last
        /// through AreaFactory = null, which unhooks the factory handler.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            _areaParent = null;

            this.Area = null;
            if (this.DynamicPropertiesPage != null)
            {
                this.DynamicPropertiesPage.Clear();
            }
            this.AreaGeometryPage.Clear();
            this.AreaTypePage.AreaFactory = null;
        }

        /// <summary>
        /// Gets the active plugins from the current project editor's project and adds the pages in
        /// order: type, geometry and, when needed, dynamic properties.
        /// </summary>
        protected virtual void InitPages(ISceneNode<Vector3> areaParent, Data data, AreaFactory factory, int startingPageIndex)
        {
            var pe = AstraSW.UI.WPF.AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.GetCurrentProjectEditor() as ProjectEditor;
            var project = pe.Project;

            var activePlugins = project.Value<IList<IPlugin>>(Project.Helper.ActivePluginsProperty);

            AreaTypePageData areaTypePage = new AreaTypePageData(data);
            areaTypePage.AreaFactory = factory;
            this.Pages.Add(areaTypePage);

            this.Pages.Add(new AreaGeometryPageData(data));

            _requiredAreaAditionalPropertyGroups = new List<string>();
            // Merges each plugin's groups with duplicates removed, keeping first-seen order; for
            // example ["A","B"] and ["B","C"] give A, B, C.
            foreach (var activePlugin in activePlugins)
            {
                if (!AstraSW.Common.Collections.Helper.IsNullOrEmpty(activePlugin.RequiredRoomAditionalPropertyGroups))
                {
                    foreach (var requiredPropertyGroup in activePlugin.RequiredRoomAditionalPropertyGroups)
                    {
                        if (!RequiredAreaAditionalPropertyGroups.Contains(requiredPropertyGroup))
                        {
                            RequiredAreaAditionalPropertyGroups.Add(requiredPropertyGroup);
                        }
                    }
                }
            }
            if (!AstraSW.Common.Collections.Helper.IsNullOrEmpty(RequiredAreaAditionalPropertyGroups))
            {
                this.Pages.Add(new DynamicPropertiesPageData(data));
            }

            // The start index is applied after all pages are added, so it can point at any of
            // them.
            this.Pages.CurrentIndex = startingPageIndex;
        }

        /// <summary>
        /// Each time the wizard enters the geometry page the area is rebuilt from the current
        /// factory settings.
        /// </summary>
        public override void GoNext()
        {
            base.GoNext();

            if (Current is AreaGeometryPageData)
            {
                AreaTypePage.CreateArea();
            }
        }

        /// <summary>
        /// When Area changes and a parent is still set, the old node leaves the parent's children
        /// and the new one is added, named, announced and, for non-interactive factories, selected
        /// and shown.
        /// </summary>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            if (propertyName == "Area" && AreaParent != null)
            {
                if (oldValue != null)
                {
                    AreaParent.Children.Remove(oldValue as IGeometryNode<Vector3>);
                }
                if (newValue != null)
                {
                    var newNode = newValue as IGeometryNode<Vector3>;
                    // Only a first area receives a default name from the parent's current
                    // children; a regenerated area keeps the name CreateArea copied across.
                    if (oldValue == null)
                        newNode.Name = BuildingDesign.Project.Helper.GetDefaultName(AreaParent, "Area", Properties.Resources.Area);
                    // Nodes the factory marks MoveByOthers are added through the project helper
                    // with the first ancestor found whose semantic is empty, the initial wall
                    // thickness and the Room and Area kinds; otherwise they are added to the
                    // parent as they are.
                    if (AreaTypePage.AreaFactory.MoveByOthers)
                    {
                        BuildingDesign.Project.Helper.AddAndMoveByOthers(newNode,
                            AstraSW.Common.Helper.FindParent<ISceneNode<Vector3>>(AreaParent, (p) => 
                                string.IsNullOrEmpty(BuildingDesign.Project.Helper.Semantic(p as ISceneNode<Vector3>))) as ISceneNode<Vector3>,
                            AreaParent,
                            Helper.InitialWallThickness,
                            new[] { "Room", "Area" });
                    }
                    else
                    {
                        AreaParent.Children.Add(newNode);
                    }

                    var pe = AstraSW.UI.WPF.AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.GetCurrentProjectEditor() as ProjectEditor;
                    // Tells the current project editor that a node was created.
                    pe.OnNodeCreated(newNode);

                    if (!AreaTypePage.AreaFactory.IsInteractive)
                    {
                        // Non-interactive areas are finished as soon as they exist, so the editor
                        // selects the node and zooms to its global bounding box.
                        pe.SelectedItem = newValue as IGeometryNode<Vector3>;
                        pe.ZoomCamera((newValue as IGeometryNode<Vector3>).GlobalBoundingBox);
                    }
                }
            }
        }
    }
}
