namespace BuildingDesign.Project
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using AstraSW.Common;
    using AstraSW.Common.Collections;
    using AstraSW.Common.Colors;
    using AstraSW.Lighting.Materials;
    using AstraSW.Math.LinearAlgebra;
    using AstraSW.Math.LinearAlgebra.Geometry;
    using AstraSW.Math.LinearAlgebra.Geometry.Channels;
    using AstraSW.Math.LinearAlgebra.Geometry.D3.Channels;
    using AstraSW.Modelling.Materials;
    using AstraSW.Modelling.Scene;
    using AstraSW.Modelling.Scene.Materials;
    using AstraSW.Modelling.Scene.Materials.D3;
    using AstraSW.Modelling.Scene.Nodes;
    using AstraSW.Modelling.Scene.Nodes.D3;
    using AstraSW.Modelling.Scene.Viewers;
    using AstraSW.Modelling.Sharpdx.Scene.Viewers;
    using AstraSW.Modelling.WPF.Scene.D3;
    using BuildingDesign.Plugin;
    using BuildingDesign.Project.ViewMode;
    using D2Geometry = AstraSW.Math.LinearAlgebra.Geometry.D2;
    using D2Materials = AstraSW.Modelling.Scene.Materials.D2;
    using D3Geometry = AstraSW.Math.LinearAlgebra.Geometry.D3;

    /// <summary>
    /// Helper class for the BuildingDesign.Project.
    /// </summary>
    public static class Helper
    {
        #region fields

        /// <summary>
        /// The semantic of a building node.
        /// </summary>
        public const string BuildingSemantic = "Building";

        /// <summary>
        /// The semantic of a general object node.
        /// </summary>
        public const string GeneralObjectSemantic = "Object";

        /// <summary>
        /// The semantic of a level node.
        /// </summary>
        public const string LevelSemantic = "Level";

        /// <summary>
        /// The semantic of a room node.
        /// </summary>
        public const string RoomSemantic = "Room";

        /// <summary>
        /// The semantic of an area node.
        /// </summary>
        public const string AreaSemantic = "Area";

        /// <summary>
        /// The semantic of a wall node.
        /// </summary>
        public const string WallSemantic = "Wall";

        /// <summary>
        /// The semantic of a floor node.
        /// </summary>
        public const string FloorSemantic = "Floor";

        /// <summary>
        /// The semantic of a ceiling node.
        /// </summary>
        public const string CeilingSemantic = "Ceiling";

        /// <summary>
        /// The semantic of an opening node.
        /// </summary>
        public const string OpeningSemantic = "Opening";

        /// <summary>
        /// The semantic of the evaluate items node.
        /// </summary>
        public const string EvaluatedItemsSemantic = "EvaluatedItems";

        /// <summary>
        /// The semantic of an evaluated points group node.
        /// </summary>
        public const string EvaluatedPointsGroupSemantic = "EvaluatedPointsGroup";

        /// <summary>
        /// The semantic of an evaluated point node.
        /// </summary>
        public const string EvaluatedPointSemantic = "EvaluatedPoint";

        /// <summary>
        /// The semantic of the surfaces node.
        /// </summary>
        public const string SurfacesSemantic = "Surfaces";

        /// <summary>
        /// The semantic of a working plane axis node.
        /// </summary>
        public const string WorkingPlaneAxisSemantic = "WorkingPlaneAxis";

        /// <summary>
        /// The semantic of a working plane plane node.
        /// </summary>
        public const string WorkingPlanePlaneSemantic = "WorkingPlanePlane";

        /// <summary>
        /// The semantic of a dxf items node.
        /// </summary>
        public const string DxfSemantic = "Dxf";

        /// <summary>
        /// The identifier of the active methods dynamic property.
        /// </summary>
        public static readonly DynamicProperty ActiveMethodsProperty = DynamicProperty.Register<MethodList>(
            "ActiveMethods",
            typeof(Project),
            default,
            false,
            true,
            null,
            null);

        /// <summary>
        /// The identifier of the <see cref="ActivePlugins(Project)"/> dynamic property.
        /// </summary>
        public static readonly DynamicProperty ActivePluginsProperty = DynamicProperty.Register<PluginList>(
            "ActivePlugins",
            typeof(Project),
            default,
            false,
            true,
            null,
            null);

        /// <summary>
        /// The identifier of the <see cref="Scene(Project)"/>
        /// and <see cref="SetScene(Project,ISceneNode{Vector3})"/>
        /// methods.
        /// </summary>
        public static readonly DynamicProperty SceneProperty = DynamicProperty.Register<ISceneNode<Vector3>>(
            "Scene",
            typeof(Project),
            default,
            false,
            true,
            null,
            null);

        /// <summary>
        /// The identifier of the <see cref="ViewMode3D(Project)"/>
        /// and <see cref="SetViewMode3D(Project,BuildingDesign.Project.ViewMode.ViewMode3D)"/>
        /// methods.
        /// </summary>
        public static readonly DynamicProperty ViewMode3DProperty = DynamicProperty.Register<ViewMode3D>(
            "ViewMode3D",
            typeof(Project),
            default,
            false,
            true,
            null,
            null);

        /// <summary>
        /// The identifier of the <see cref="SnapperSettings(Project)"/>
        /// and <see cref="SetSnapperSettings(Project,AstraSW.Modelling.WPF.Scene.D3.SnapperSettings)"/>
        /// methods.
        /// </summary>
        public static readonly DynamicProperty SnapperSettingsProperty = DynamicProperty.Register<SnapperSettings>(
            "SnapperSettings",
            typeof(Project),
            default,
            false,
            true,
            null,
            null);

        /// <summary>
        /// The identifier of the <see cref="WorkingPlane(Project)"/>
        /// and <see cref="SetWorkingPlane(Project,AstraSW.Modelling.Scene.Nodes.WorkingPlane{Vector3})"/>
        /// methods.
        /// </summary>
        public static readonly DynamicProperty WorkingPlaneProperty = DynamicProperty.Register<WorkingPlane<Vector3>>(
            "WorkingPlane",
            typeof(Project),
            default,
            false,
            true,
            null,
            null);

        /// <summary>
        /// The identifier of the <see cref="Camera(Project)"/>
        /// and <see cref="SetCamera(Project,ICameraNode{Vector3})"/>
        /// methods.
        /// </summary>
        public static readonly DynamicProperty CameraProperty = DynamicProperty.Register<ICameraNode<Vector3>>(
            "Camera",
            typeof(Project),
            default,
            false,
            true,
            null,
            null);

        /// <summary>
        /// The identifier of the <see cref="UserSceneViews(Project)"/>
        /// and <see cref="SetUserSceneViews(Project,NotifyChangeList{UserSceneView})"/>
        /// methods.
        /// </summary>
        public static readonly DynamicProperty UserSceneViewsProperty = DynamicProperty.Register<NotifyChangeList<UserSceneView>>(
            "UserSceneViews",
            typeof(Project),
            default,
            false,
            true,
            null,
            null);

        /// <summary>
        /// The identifier of the <see cref="Semantic(ISceneNode{Vector3})"/>
        /// and <see cref="SetSemantic(ISceneNode{Vector3},string)"/>
        /// methods.
        /// </summary>
        public static readonly DynamicProperty SemanticProperty = DynamicProperty.Register<string>(
            "Semantic",
            typeof(DynamicProperties),
            null,
            false,
            true,
            null,
            null);

        /// <summary>
        /// The layer of the evaluated-points groups.
        /// </summary>
        public static readonly SceneNodeLayer EvaluatedPointsLayer = new SceneNodeLayer(Guid.Parse("{BB9FAABB-7FB9-4398-BD28-F8C5FACCD7BC}"))
        {
            Name = Properties.Resources.EvaluatedPointsGroups,
        };

        /// <summary>
        /// The layer of the walls.
        /// </summary>
        public static readonly SceneNodeLayer WallsLayer = new SceneNodeLayer(Guid.Parse("{26F8742F-CF09-48FF-A84D-BE09E1831EBC}"))
        {
            Name = Properties.Resources.Walls,
        };

        /// <summary>
        /// The layer of the general objects.
        /// </summary>
        public static readonly SceneNodeLayer GeneralObjectsLayer = new SceneNodeLayer(Guid.Parse("{F3689306-E9E7-4C47-8E9C-6FBA3D9C8279}"))
        {
            Name = Properties.Resources.GeneralObjects,
        };

        /// <summary>
        /// The selecting stroke.
        /// </summary>
        public static readonly ColorBrush SelectingStroke = new ColorBrush(new ColorSRGB(230, 230, 0));

        /// <summary>
        /// The illumination channel.
        /// </summary>
        public static readonly ChannelDeclaration<Vector3, Vector3> IlluminationChannel = new ChannelDeclaration<Vector3, Vector3>(
            "Illumination",
            default(ChannelBind),
            it => default(Vector3),
            null);

        /// <summary>
        /// The default mesh step.
        /// </summary>
        public static readonly double DefaultMeshStep = 0.1;

        /// <summary>
        /// The default mesh parameters.
        /// </summary>
        public static readonly SurfaceMeshParameters<Vector3> DefaultMeshParameters = new SurfaceMeshParameters<Vector3>(
            new D3Geometry.UniformParametricCurveMesher(DefaultMeshStep),
            new D3Geometry.UniformParametricSurfaceMesher(DefaultMeshStep, false),
            new ChannelSetDeclaration<Vector3>(
            CommonChannels<Vector3>.Position,
            CommonChannels.PolygonNormal),
            new ChannelSetDeclaration<Vector3>(
            CommonChannels<Vector3>.Position,
            CommonChannels.Normal));

        /// <summary>
        /// The default curve mesh parameters.
        /// </summary>
        public static readonly CurveMeshParameters<Vector3> DefaultCurveMeshParameters = new CurveMeshParameters<Vector3>(
            new D3Geometry.UniformParametricCurveMesher(DefaultMeshStep),
            new ChannelSetDeclaration<Vector3>(
            CommonChannels<Vector3>.Position,
            CommonChannels.PolygonNormal));

        /// <summary>
        /// The default curve material.
        /// </summary>
        public static readonly CurveMaterial DefaultCurveMaterial = new CurveMaterial(
            1,
            new ColorBrush(Colors.Black),
            null,
            DefaultCurveMeshParameters);

        /// <summary>
        /// The default point material.
        /// </summary>
        public static readonly PointMaterial<Vector3> DefaultPointMaterial = new PointMaterial<Vector3>(3, 1, new ColorBrush(Colors.Green))
        {
            SelectedState = new PointMaterial<Vector3>(7, 1, new ColorBrush(new ColorSRGB(230, 230, 0))),
        };

        /// <summary>
        /// The surface mesh parametes for the 2D shapes.
        /// </summary>
        public static readonly SurfaceMeshParameters<Vector2> SurfaceMeshParametes2D = new SurfaceMeshParameters<Vector2>(
            new D2Geometry.UniformParametricCurveMesher(.001),
            new D2Geometry.UniformParametricSurfaceMesher(.001, false),
            new ChannelSetDeclaration<Vector2>(CommonChannels<Vector2>.Position),
            new ChannelSetDeclaration<Vector2>(
            CommonChannels<Vector2>.Position,
            CommonChannels<Vector2>.TextureCoordinate));

        /// <summary>
        /// The default illumination material.
        /// </summary>
        public static readonly IlluminationMaterial DefaultMaterial = new IlluminationMaterial(new ColorScRGB(1, 1, 1), DefaultMeshParameters, 1.9, 0.5)
        {
            Reflectance = 0.5,
            Mode = SurfaceModes.Solid,
            Wire = DefaultCurveMaterial,
        };

        /// <summary>
        /// The default wire material.
        /// </summary>
        public static readonly CurveMaterial DefaultRedWireMaterial = new CurveMaterial()
        {
            Fill = new ColorBrush(Colors.Red),
            MeshParameters = DefaultCurveMeshParameters,
            Thickness = 1,
        };

        /// <summary>
        /// The default wire material.
        /// </summary>
        public static readonly CurveMaterial DefaultGreenWireMaterial = new CurveMaterial()
        {
            Fill = new ColorBrush(Colors.ForestGreen),
            MeshParameters = DefaultCurveMeshParameters,
            Thickness = 1,
        };

        /// <summary>
        /// The blue wire material.
        /// </summary>
        public static readonly CurveMaterial DefaultBlueWireMaterial = new CurveMaterial()
        {
            Fill = new ColorBrush(Colors.Blue),
            MeshParameters = DefaultCurveMeshParameters,
            Thickness = 1,
        };

        /// <summary>
        /// The default wire material.
        /// </summary>
        public static readonly IMaterial<Vector3> DefaultWireMaterial = new CurveMaterial()
        {
            Fill = new ColorBrush(Colors.Black),
            MeshParameters = DefaultCurveMeshParameters,
            Thickness = 1,
        };

        /// <summary>
        /// The default text material.
        /// </summary>
        public static readonly TextMaterial DefaultTextMaterial = new TextMaterial
        {
            Size = 16,
            Box = new ContentBox<Vector3> { Anchor = RelativePositions.BottomLeft },
            SelectedState = new TextMaterial
            {
                Size = 16,
                Box = new ContentBox<Vector3> { Anchor = RelativePositions.BottomLeft },
                Color = new ColorSRGB(230, 230, 0),
            },
        };

        /// <summary>
        /// The default red text material.
        /// </summary>
        public static readonly TextMaterial DefaultRedTextMaterial = new TextMaterial
        {
            Size = 16,
            Box = new ContentBox<Vector3> { Anchor = RelativePositions.Center },
            Color = Colors.Red,
        };

        /// <summary>
        /// The default blue text material.
        /// </summary>
        public static readonly TextMaterial DefaultBlueTextMaterial = new TextMaterial
        {
            Size = 16,
            Box = new ContentBox<Vector3> { Anchor = RelativePositions.Center },
            Color = Colors.Blue,
        };

        /// <summary>
        /// The default green text material.
        /// </summary>
        public static readonly TextMaterial DefaultGreenTextMaterial = new TextMaterial
        {
            Size = 16,
            Box = new ContentBox<Vector3> { Anchor = RelativePositions.Center },
            Color = Colors.ForestGreen,
        };

        /// <summary>
        /// A new list of the view mode items a new project starts with.
        /// </summary>
        public static NotifyChangeList<ViewModeItem<Vector3>> DefaultViewModeItems
        {
            get
            {
                var items = new NotifyChangeList<ViewModeItem<Vector3>>();
                ViewMode.ViewMode3D.AddDefaultViewModeItems(items);
                return items;
            }
        }

        /// <summary>
        /// The scene view mode of the default 2D project view.
        /// </summary>
        public static readonly SceneViewMode<Vector2> DefaultSceneViewMode2D = ((ICloneable)AstraSW.Modelling.Scene.Helper.DefaultSceneViewMode2D).Clone() as SceneViewMode<Vector2>;

        /// <summary>
        /// The dimensions material.
        /// </summary>
        public static readonly D2Materials.SurfaceMaterial DimensionsMaterial = CreateDimensionsMaterial();

        /// <summary>
        /// The dimension text material.
        /// </summary>
        public static readonly D2Materials.TextMaterial DimensionTextMaterial = new D2Materials.TextMaterial("Arial", 14)
        {
            Box = new ContentBox<Vector2>
            {
                Anchor = RelativePositions.Bottom,
                Background = new D2Materials.SurfaceMaterial
                {
                    Mode = default(SurfaceModes),
                    Fill = new ColorBrush(Colors.White),
                    MeshParameters = SurfaceMeshParametes2D,
                },
            },
        };

        #endregion

        #region Constructor

        /// <summary>
        /// Static constructor.
        /// </summary>
        static Helper()
        {
            // Geometry viewers are set on the cloned 2D view mode before the shader names are
            // switched. UseCompiledShaders only rewrites the BrushViewers that are present at the
            // time it is called.
            ViewerSets.SetGeometryViewers(DefaultSceneViewMode2D);
            DefaultSceneViewMode2D.UseCompiledShaders();
            // This metadata is set only once, when the type is first used. The property is shown
            // in the General group and can be read but not edited.
            Metadata.Name[ActiveMethodsProperty.Metadata] = Properties.Resources.ActiveMethods;
            ((IMetadataKey<string, object>)Metadata.Group)[ActiveMethodsProperty.Metadata] = AstraSW.Common.Properties.Resources.Group_General;
            Metadata.IsReadOnlyValueAccess[ActiveMethodsProperty.Metadata] = true;
            ActiveMethodsProperty.PropertyChanged += OnActiveMethodsChanged;
            // These properties are flagged as not enabled in their metadata. Their values are
            // still read and written through the extension methods below.
            Metadata.IsEnabled[ActivePluginsProperty.Metadata] = false;
            ActivePluginsProperty.PropertyChanged += OnActivePluginsChanged;
            Metadata.IsEnabled[ViewMode3DProperty.Metadata] = false;
            Metadata.IsEnabled[CameraProperty.Metadata] = false;
            Metadata.IsEnabled[SnapperSettingsProperty.Metadata] = false;
            Metadata.IsEnabled[WorkingPlaneProperty.Metadata] = false;
            Metadata.IsEnabled[UserSceneViewsProperty.Metadata] = false;
            // Each wire material is its own selected and highlighted state, so selecting or
            // hovering does not change how the wire looks.
            DefaultRedWireMaterial.SelectedState = DefaultRedWireMaterial;
            DefaultRedWireMaterial.HighlightedState = DefaultRedWireMaterial;
            DefaultBlueWireMaterial.SelectedState = DefaultBlueWireMaterial;
            DefaultBlueWireMaterial.HighlightedState = DefaultBlueWireMaterial;
            DefaultGreenWireMaterial.SelectedState = DefaultGreenWireMaterial;
            DefaultGreenWireMaterial.HighlightedState = DefaultGreenWireMaterial;
        }

        #endregion

        #region methods

        /// <summary>
        /// Registers for the "active plugins changed" event in the selected project.
        /// </summary>
        /// <param name="project">The selected project.</param>
        public static void RegisterActivePluginsChanged(Project project)
        {
            // The project must already hold a PluginList. If it holds any other value, the cast
            // yields null and the subscription throws.
            var plugins = project.ActivePlugins() as PluginList;
            plugins.CollectionChanged += OnProjectPluginsCollectionChanged;
        }

        /// <summary>
        /// Registers for the "active methods changed" event in the selected project.
        /// </summary>
        /// <param name="project">The selected project.</param>
        public static void RegisterActiveMethodsChanged(Project project)
        {
            // The handler is added without first being removed, so calling this twice on the same
            // list makes every change run twice.
            var methods = project.DP[ActiveMethodsProperty] as MethodList;
            methods.CollectionChanged += OnProjectMethodsCollectionChanged;
        }

        private static void OnActiveMethodsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the dynamic-property event arguments carry the old and new values. Any other
            // argument type is ignored.
            if (!(e is DynamicProperties.PropertyChangedEventArgs ex))
            {
                return;
            }

            // The handler is detached from the replaced list before it is attached to the new one.
            // A list that is no longer set would otherwise keep driving plugin changes for this
            // project.
            var oldChangeList = ex.OldValue as INotifyChangeList<Method>;
            if (oldChangeList != null)
            {
                oldChangeList.CollectionChanged -= OnProjectMethodsCollectionChanged;
            }

            var newChangeList = ex.NewValue as INotifyChangeList<Method>;
            if (newChangeList != null)
            {
                newChangeList.CollectionChanged += OnProjectMethodsCollectionChanged;
            }

            // Swapping the whole method list is handled as if every old method had been removed
            // and every new one added. The plugin list then follows the list that is now current.
            EnsureActivePlugins(sender as Project, oldChangeList, newChangeList);
        }

        /// <summary>
        /// This keeps the collection handler attached only to the plugin list that is currently
        /// set. Unlike the method handler, replacing the whole list does not activate or deactivate
        /// any plugin.
        /// </summary>
        private static void OnActivePluginsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(e is DynamicProperties.PropertyChangedEventArgs ex))
            {
                return;
            }

            var oldChangeList = ex.OldValue as INotifyChangeList<IPlugin>;
            if (oldChangeList != null)
            {
                oldChangeList.CollectionChanged -= OnProjectPluginsCollectionChanged;
            }

            var newChangeList = ex.NewValue as INotifyChangeList<IPlugin>;
            if (newChangeList != null)
            {
                newChangeList.CollectionChanged += OnProjectPluginsCollectionChanged;
            }
        }

        private static void OnProjectMethodsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender must be a MethodList. A different sender makes the null-forgiving access
            // throw a NullReferenceException.
            var project = (sender as MethodList)!.Project;
            IEnumerable<Method> oldItems = null;
            IEnumerable<Method> newItems = null;
            if (e.OldItems != null)
            {
                // OfType drops any entry that is not a Method, so foreign items in the change
                // never reach the plugin logic.
                oldItems = e.OldItems.OfType<Method>();
            }

            if (e.NewItems != null)
            {
                newItems = e.NewItems.OfType<Method>();
            }

            EnsureActivePlugins(project, oldItems, newItems);
        }

        /// <summary>
        /// This method brings the active plugin list in line with a change to the methods. It
        /// removes plugins no longer backed by any active method and adds the plugin of each added
        /// method. Either method set may be null, and null is treated as empty. The project must
        /// already hold both lists.
        /// </summary>
        private static void EnsureActivePlugins(Project project, IEnumerable<Method> removedMethods, IEnumerable<Method> addedMethods)
        {
            var activePlugins = project.Value<IList<IPlugin>>(ActivePluginsProperty);
            var activeMethods = project.Value<MethodList>(ActiveMethodsProperty);
            IEnumerable<IPlugin> addedMethodsPlugin = Enumerable.Empty<IPlugin>();
            IEnumerable<IPlugin> removedMethodsPlugin = Enumerable.Empty<IPlugin>();
            if (addedMethods != null)
            {
                // The plugin sequences are materialized with ToArray so that the later Except and
                // foreach calls work on a fixed snapshot. They are then not re-evaluated against
                // lists that change while the plugins are being removed or added.
                addedMethodsPlugin = addedMethods.Select(m => m.Plugin).ToArray();
            }

            if (removedMethods != null)
            {
                // Plugins that some still-active method needs are filtered out here, so removing
                // one of two methods from the same plugin keeps that plugin active. The
                // activeMethods list already reflects the change when the collection event fires,
                // which is what makes this difference correct.
                removedMethodsPlugin = removedMethods.Select(m => m.Plugin).Except(activeMethods.Select(m => m.Plugin)).ToArray();
            }

            // A plugin that appears on both sides of a Replace or Reset change is kept rather than
            // removed and re-added. This avoids an OnDeActivated call followed at once by an
            // OnActivated call for the same plugin.
            foreach (var plugin in removedMethodsPlugin.Except(addedMethodsPlugin))
            {
                activePlugins.Remove(plugin);
            }

            // AddNotContained keeps the list free of duplicates when several added methods share
            // one plugin. A plugin that is already active is also left where it is, so it is not
            // activated a second time.
            foreach (var plugin in addedMethodsPlugin)
            {
                activePlugins.AddNotContained(plugin);
            }
        }

        /// <summary>
        /// Added plugins are activated before removed ones are deactivated, so in a Replace change
        /// the new plugin receives OnActivated first. The sender must be a PluginList, because its
        /// Project property is read and any other sender throws a NullReferenceException.
        /// </summary>
        private static void OnProjectPluginsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var project = (sender as PluginList)!.Project;
            if (e.NewItems != null)
            {
                foreach (IPlugin plugin in e.NewItems)
                {
                    plugin.OnActivated(project);
                }
            }

            if (e.OldItems != null)
            {
                foreach (IPlugin plugin in e.OldItems)
                {
                    plugin.OnDeActivated(project);
                }
            }
        }

        /// <summary>
        /// Gets the value of the <see cref="SceneProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the scene.</param>
        /// <returns></returns>
        public static ISceneNode<Vector3> Scene(this Project project)
        {
            return project[SceneProperty] as ISceneNode<Vector3>;
        }

        /// <summary>
        /// Sets the value of the <see cref="SceneProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the scene.</param>
        /// <param name="scene">The value.</param>
        public static void SetScene(this Project project, ISceneNode<Vector3> scene)
        {
            project[SceneProperty] = scene;
        }

        /// <summary>
        /// Gets the value of the <see cref="ViewMode3DProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the scene.</param>
        /// <returns></returns>
        public static ViewMode3D ViewMode3D(this Project project)
        {
            return (ViewMode3D)project[ViewMode3DProperty];
        }

        /// <summary>
        /// Sets the value of the <see cref="ViewMode3DProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the scene.</param>
        /// <param name="viewMode">The value.</param>
        public static void SetViewMode3D(this Project project, ViewMode3D viewMode)
        {
            project[ViewMode3DProperty] = viewMode;
        }

        /// <summary>
        /// Gets the value of the <see cref="CameraProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the scene node.</param>
        /// <returns></returns>
        public static ICameraNode<Vector3> Camera(this Project project)
        {
            return (ICameraNode<Vector3>)project[CameraProperty];
        }

        /// <summary>
        /// Sets the value of the <see cref="CameraProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the scene node.</param>
        /// <param name="camera">The value.</param>
        public static void SetCamera(this Project project, ICameraNode<Vector3> camera)
        {
            project[CameraProperty] = camera;
        }

        /// <summary>
        /// Gets the value of the <see cref="SnapperSettingsProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the scene.</param>
        /// <returns></returns>
        public static SnapperSettings SnapperSettings(this Project project)
        {
            return (SnapperSettings)project[SnapperSettingsProperty];
        }

        /// <summary>
        /// Sets the value of the <see cref="SnapperSettingsProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the scene.</param>
        /// <param name="snapperSettings">The value.</param>
        public static void SetSnapperSettings(this Project project, SnapperSettings snapperSettings)
        {
            project[SnapperSettingsProperty] = snapperSettings;
        }

        /// <summary>
        /// Gets the value of the <see cref="WorkingPlaneProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the scene.</param>
        /// <returns></returns>
        public static WorkingPlane<Vector3> WorkingPlane(this Project project)
        {
            return (WorkingPlane<Vector3>)project[WorkingPlaneProperty];
        }

        /// <summary>
        /// Sets the value of the <see cref="WorkingPlaneProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the scene.</param>
        /// <param name="workingPlane">The value.</param>
        public static void SetWorkingPlane(this Project project, WorkingPlane<Vector3> workingPlane)
        {
            project[WorkingPlaneProperty] = workingPlane;
        }

        /// <summary>
        /// Gets the value of the <see cref="ActivePluginsProperty"/> dynamic property.
        /// </summary>
        public static IEnumerable<IPlugin> ActivePlugins(this Project project)
        {
            return project.Value<PluginList>(ActivePluginsProperty);
        }

        /// <summary>
        /// Gets the value of the <see cref="UserSceneViewsProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the user scene views.</param>
        /// <returns></returns>
        public static NotifyChangeList<UserSceneView> UserSceneViews(this Project project)
        {
            return (NotifyChangeList<UserSceneView>)project[UserSceneViewsProperty];
        }

        /// <summary>
        /// Sets the value of the <see cref="UserSceneViewsProperty"/> dynamic property.
        /// </summary>
        /// <param name="project">The project containing the user scene views.</param>
        /// <param name="userSceneViews">The value.</param>
        public static void SetUserSceneViews(this Project project, NotifyChangeList<UserSceneView> userSceneViews)
        {
            project[UserSceneViewsProperty] = userSceneViews;
        }

        /// <summary>
        /// Gets the value of the <see cref="SemanticProperty"/> dynamic property.
        /// </summary>
        /// <param name="sceneNode">The scene node.</param>
        /// <returns></returns>
        public static string Semantic(this ISceneNode<Vector3> sceneNode)
        {
            return sceneNode.DP[SemanticProperty] as string;
        }

        /// <summary>
        /// Sets the value of the <see cref="SemanticProperty"/> dynamic property.
        /// </summary>
        /// <param name="sceneNode">The scene node.</param>
        /// <param name="semantic">The value.</param>
        public static void SetSemantic(this ISceneNode<Vector3> sceneNode, string semantic)
        {
            sceneNode.DP[SemanticProperty] = semantic;
        }

        /// <summary>
        /// Finds all children-nodes with the given semantic of a parent node.
        /// </summary>
        /// <param name="node">The parent node.</param>
        /// <param name="semantic">The semantic to find.</param>
        /// <returns></returns>
        public static IEnumerable<ISceneNode<Vector3>> FindSemanticChildren(this ISceneNode<Vector3> node, params string[] semantic)
        {
            // The node itself is included as well as all of its descendants. A null entry in the
            // semantic list matches nodes that have no semantic set.
            return node.ThisAndAllChildren().Where(n => semantic.Contains(n.Semantic()));
        }

        /// <summary>
        /// Finds the parent-node with the given semantic of a child node.
        /// </summary>
        /// <param name="node">The child node.</param>
        /// <param name="semantic">The semantic to find.</param>
        /// <returns></returns>
        public static ISceneNode<Vector3> FindSemanticParent(this ISceneNode<Vector3> node, params string[] semantic)
        {
            // The walk starts at the node itself, so a node that already has a matching semantic
            // is returned unchanged. The result is null when no ancestor matches.
            while (node != null && !semantic.Contains(node.Semantic()))
            {
                node = node.Parent;
            }

            return node;
        }

        /// <summary>
        /// Enables or disables all child-nodes with the given semantic of a parent node.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        /// <param name="semantic">The semantic to find.</param>
        /// <param name="isEnabled">The new enable state.</param>
        public static void SwitchSemanticNodes(this ISceneNode<Vector3> parent, string semantic, bool isEnabled)
        {
            var targets = FindSemanticChildren(parent, semantic);
            // With no matching nodes there is nothing to switch. Matches include the parent node
            // itself when its semantic fits.
            if (targets.IsNullOrEmpty())
            {
                return;
            }

            foreach (var target in targets)
            {
                target.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Creates a new 2D material.
        /// </summary>
        /// <returns></returns>
        private static D2Materials.SurfaceMaterial CreateDimensionsMaterial()
        {
            var brush = new ColorBrush(Colors.Black);
            var lineMaterial = new D2Materials.CurveMaterial
            {
                Fill = brush,
                MeshParameters = SurfaceMeshParametes2D,
                Thickness = 1,
            };
            // The line and surface materials refer to themselves as their selected and highlighted
            // states, so dimensions look the same in every state. Both share a single black brush.
            lineMaterial.HighlightedState = lineMaterial;
            lineMaterial.SelectedState = lineMaterial;
            var surfaceMaterial = new D2Materials.SurfaceMaterial
            {
                Fill = brush,
                MeshParameters = SurfaceMeshParametes2D,
                Wire = lineMaterial,
            };
            surfaceMaterial.HighlightedState = surfaceMaterial;
            surfaceMaterial.SelectedState = surfaceMaterial;
            surfaceMaterial.Mode = SurfaceModes.Solid;
            return surfaceMaterial;
        }

        /// <summary>
        /// Sets the clipboard via an exception-safe method.
        /// </summary>
        /// <param name="format">The data format.</param>
        /// <param name="data">The data to assign.</param>
        public static void SetClipboardData(string format, object data)
        {
            // The clipboard is tried at most three times, waiting 100 ms after each failure. If
            // the third try also fails, the exception is swallowed and the data is silently not
            // set.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    System.Windows.Clipboard.SetData(format, data);
                }
                catch
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Gets the default name for a scene node.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="semantic">The semantic.</param>
        /// <param name="namePrefix">The default prefix of the name.</param>
        /// <returns></returns>
        public static string GetDefaultName(ISceneNode<Vector3> parent, string semantic, string namePrefix)
        {
            // The number counts only the direct children that share the semantic, plus one. For
            // example, two existing "Level" children with the prefix "Level" give "Level 3". Names
            // can repeat after a child has been deleted.
            return namePrefix + " " + ((parent.Children.Where(n => n.Semantic() == semantic)).Count() + 1);
        }

        /// <summary>
        /// Creates a new scene-node with "building" semantic.
        /// </summary>
        /// <returns></returns>
        public static ISceneNode<Vector3> CreateBuildingNode()
        {
            var node = new SceneNode<Vector3>();
            node.SetSemantic(BuildingSemantic);
            return node;
        }

        /// <summary>
        /// Creates a new scene-node with "level" semantic.
        /// </summary>
        /// <returns></returns>
        public static ISceneNode<Vector3> CreateLevelNode()
        {
            var node = new SceneNode<Vector3>();
            node.SetSemantic(LevelSemantic);
            return node;
        }

        /// <summary>
        /// Sets the camera view.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="view">The view.</param>
        public static void SetCameraView(this ICameraNode<Vector3> camera, CameraView view)
        {
            // Only projection cameras are moved. Any other camera, and any view value not listed
            // below, leaves the camera unchanged.
            if (!(camera is ProjectionCameraNode projectionCamera))
            {
                return;
            }

            switch (view)
            {
                case CameraView.Top:
                    projectionCamera.SetView(Vector3.Zero, Vector3.E3.Negated, Vector3.E2);
                    break;
                case CameraView.Bottom:
                    projectionCamera.SetView(Vector3.Zero, Vector3.E3, Vector3.E2);
                    break;
                case CameraView.Front:
                    projectionCamera.SetView(Vector3.Zero, Vector3.E1, Vector3.E2);
                    break;
                case CameraView.Back:
                    projectionCamera.SetView(Vector3.Zero, Vector3.E1.Negated, Vector3.E2);
                    break;
                case CameraView.Left:
                    projectionCamera.SetView(Vector3.Zero, Vector3.E2.Negated, Vector3.E3);
                    break;
                case CameraView.Right:
                    projectionCamera.SetView(Vector3.Zero, Vector3.E2, Vector3.E3);
                    break;
            }
        }

        /// <summary>
        /// Adds (before) and then moves (after) the node to be the most right one of the peer-nodes.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="peerSource">The peer nodes.</param>
        /// <param name="parent">The parent to add to.</param>
        /// <param name="spacing">The spacing between them.</param>
        /// <param name="semantics">The semantic of the peer nodes.</param>
        public static void AddAndMoveByOthers(this ISceneNode<Vector3> node, ISceneNode<Vector3> peerSource, ISceneNode<Vector3> parent, double spacing, params string[] semantics)
        {
            // The peers are collected before the node is added. When peerSource contains the
            // parent, the node may be among them, and it is then skipped by the node != peer check
            // below.
            var peers = peerSource.FindSemanticChildren(semantics).ToArray();
            parent.Children.AddNotContained(node);
            if (peers.Length == 0)
            {
                return;
            }

            var nodeBox = node.GlobalBoundingBox;
            if (nodeBox == null)
            {
                return;
            }

            // The shift is measured from the node's left-most corner to the right-most peer
            // corner. For example, with a node minimum X of 2, a peer maximum X of 10 and a
            // spacing of 1, the node is moved by 9 along X, which puts its left edge at 11.
            var nodeX = nodeBox.Corners.Min(v => v.X1);
            // The move flag marks whether any peer with a bounding box was found. A node with no
            // such peer stays where it was added.
            var maxShift = double.MinValue;
            var move = false;
            foreach (var peer in peers)
            {
                if (node != peer)
                {
                    var peerBox = peer.GlobalBoundingBox;
                    if (peerBox != null)
                    {
                        var peerMaxX = peerBox.Corners.Max(v => v.X1);
                        var shift = peerMaxX - nodeX;
                        if (shift > maxShift)
                        {
                            maxShift = shift;
                            move = true;
                        }
                    }
                }
            }

            if (move)
            {
                var transformation = MatrixD3.Translation(new Vector3(maxShift + spacing, 0, 0));
                node.Transform(transformation);
            }
        }

        /// <summary>
        /// Sets the <see cref="SceneViewMode{V}.BrushViewers"/>'s effect file names to compiled ones.
        /// </summary>
        /// <param name="viewMode">The scene view mod.</param>
        public static void UseCompiledShaders<V>(this SceneViewMode<V> viewMode)
            where V : struct, IVector<V, double>
        {
            // Every entry is cast to BrushViewer<V>, so a viewer of any other type throws an
            // exception. A name such as "a.fx" becomes "a.fxo", and names that do not end in ".fx"
            // are left as they are.
            foreach (BrushViewer<V> viewer in viewMode.BrushViewers)
            {
                if (viewer.EffectFileName.EndsWith(".fx"))
                {
                    viewer.EffectFileName = viewer.EffectFileName + "o";
                }
            }
        }

        /// <summary>
        /// Concats two predicates via logical and.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="oldPredicate">The old predicate.</param>
        /// <param name="newPredicate">The new predicate.</param>
        /// <returns></returns>
        public static Predicate<T> AppendAnd<T>(this Predicate<T> oldPredicate, Predicate<T> newPredicate)
        {
            // A null starting predicate yields just the new predicate, which lets conditions be
            // chained from nothing. The && operator short-circuits, so the new predicate is not
            // evaluated once the old one returns false.
            if (oldPredicate == null)
            {
                return newPredicate;
            }

            return param => oldPredicate.Invoke(param) && newPredicate.Invoke(param);
        }

        #endregion
    }
}
