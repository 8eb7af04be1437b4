namespace BuildingDesign.Room.Wizard
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
	using System.Linq;

	using AstraSW.Common;
	using AstraSW.Common.Collections;
	using AstraSW.Common.Factories;
	using AstraSW.Common.PropertyDefinitions;
	using AstraSW.Common.UI.Navigation;
	using AstraSW.Lighting;
	using AstraSW.Lighting.Materials;
	using AstraSW.Math.LinearAlgebra;
	using AstraSW.Modelling.Scene;
	using AstraSW.Modelling.Scene.Nodes;
	using AstraSW.UI.WPF;
	using AstraSW.UI.WPF.Wizard;

	using BuildingDesign.Project;

	using AstraSW.Modelling.Geometry;
	using System.Windows.Data;
	using AstraSW.Modelling.Scene.Materials;
	using AstraSW.Math.LinearAlgebra.Geometry.D3;
	using AstraSW.Modelling.Scene.Views;
	using AstraSW.Modelling.Scene.Views.WPF;
	using AstraSW.Modelling.Scene.Views.WPF.Views3D;
	using AstraSW.Common.Events;
	using BuildingDesign.Room.Wizard.Factories;
	using AstraSW.DesignCenter;
	using BuildingDesign.Plugin;
	using BuildingDesign.Properties;

	/// <summary>
	/// Wizard Data for creating a Room
	/// </summary>
	public class Data : WizardDataBase
	{
		/// <summary>
		/// Room Output
		/// </summary>
		public static readonly IProperty RoomProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Data>(p => p.Room, Metadata: new MetadataCollection(true) { { Metadata.Name, Resources.Room } });

		private ISceneNode<Vector3> _roomParent;
		private Room _room;
		private IList<string> _requiredRoomAditionalPropertyGroups;

		/// <summary>
		/// Initializes a new instance of the <see cref="Data"/> class.
		/// </summary>
		/// <param name="roomParent">The room parent.</param>
		/// <param name="factory">The room factory.</param>
		/// <param name="startingPageIndex">Index of the starting page.</param>
		public Data(ISceneNode<Vector3> roomParent, RoomFactory factory = null, int startingPageIndex = 0)
		{
			ValidationHelper.ValidateNonNullArgument(roomParent, "roomParent");

			_roomParent = roomParent;

			// Pages must exist before an interactive factory builds a room, since CreateRoom reads
			// RoomTypePage and DynamicPropertiesPage.
			this.InitPages(roomParent, this, factory, startingPageIndex);

			if (factory is InteractiveFactory)
			{
				this.RoomTypePage.CreateRoom();

                // If the interactive factory produced no room, the wizard goes back to the first
                // page so a type can be picked again.
                if (this.Room == null)
                {
                    this.Pages.CurrentIndex = 0;
                }
			}
		}

		/// <summary>
		/// Gets the Root parent instance where to add the new created Room.
		/// </summary>
		public ISceneNode<Vector3> RoomParent
		{
			get
			{
				return _roomParent;
			}
		}

		/// <summary>
		/// Gets the new created Room.
		/// </summary>
		public Room Room
		{
			get
			{
				return _room;
			}
			private set
			{
				// SetValue takes the changed flag, both values and the assignment, so
				// DoOnPropertyChanged sees the old and new room for updating the scene.
				base.SetValue("Room", _room != value, value, _room, () =>
				{
					_room = value;
				});
			}
		}

		/// <summary>
		/// Gets the data for Room definition page.
		/// </summary>
		public RoomTypePageData RoomTypePage
		{
			get
			{
				return this.Pages.OfType<RoomTypePageData>().FirstOrDefault();
			}
		}

		/// <summary>
		/// Gets the data for Room geometry page.
		/// </summary>
		public RoomGeometryPageData RoomGeometryPage
		{
			get
			{
				return this.Pages.OfType<RoomGeometryPageData>().FirstOrDefault();
			}
		}

		/// <summary>
		/// Gets the data for Room dynamic properties page.
		/// </summary>
		public DynamicPropertiesPageData DynamicPropertiesPage
		{
			get
			{
				return this.Pages.OfType<DynamicPropertiesPageData>().FirstOrDefault();
			}
		}

		/// <summary>
		/// Gets the wizard result.
		/// </summary>
		public override object Result
		{
			get
			{
				var room = this.Room;
				// Exploded nodes are read by position: the first is taken as the ceiling, index 1
				// seeds the walls material and the last is the floor (see
				// DynamicPropertiesPageData). The material at index 2 is copied to every node from
				// index 3 up to the floor, so those faces finish with the same material as index 2.
				var mat = room.ExplodedNodes.ElementAt(2).Material;
				foreach (var face in room.ExplodedNodes.Skip(3).SkipLast(1))
				{
					// Each face gets its own clone, so later edits to one face's material do not
					// reach the others. A material that is not an IMaterial<Vector3> reaches
					// CloneOrDefault as null.
					face.Material = (mat as AstraSW.Modelling.Scene.Materials.IMaterial<Vector3>).CloneOrDefault();
				}

				return room;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the wizard can finish.
		/// </summary>
		/// <returns><c>true</c> if the wizard can finish, else <c>false</c>.</returns>
		public override bool CanFinish
		{
			get
			{
				// Finishing needs a room with valid geometry before the base checks are asked.
				if (this.Room == null || !this.Room.Geometry.IsValid)
					return false;

				return base.CanFinish;
			}
		}

		/// <summary>
		/// Gets the required room aditional property groups.
		/// </summary>
		/// <value>The required room aditional property groups.</value>
		public IList<string> RequiredRoomAditionalPropertyGroups
		{
			get
			{
				return _requiredRoomAditionalPropertyGroups;
			}
		}

		/// <summary>
		/// Gets the value indicating whether the wizard can go forward
		/// </summary>
		/// <value><c>true</c> if wizard can go forward; otherwise, <c>false</c>.</value>
		public override bool CanGoNext
		{
			get
			{
				// The type page cannot move on until a factory is chosen, because the geometry
				// page builds the room from it.
				if (this.Current is RoomTypePageData && this.RoomTypePage.RoomFactory == null)
					return false;

				return base.CanGoNext;
			}
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			_roomParent = null;
			this.Room = null;
			if (this.DynamicPropertiesPage != null)
				this.DynamicPropertiesPage.Clear();

			// RoomFactory is reset last. This goes through its setter, so the factory's change
			// handler is detached in DoOnPropertyChanged.
			this.RoomTypePage.RoomFactory = null;
		}

		/// <summary>
		/// Goes the next.
		/// </summary>
		public override void GoNext()
		{
			base.GoNext();

			// The room is rebuilt each time the geometry page is entered, so a factory changed on
			// the type page takes effect.
			if (this.Current is RoomGeometryPageData)
				this.RoomTypePage.CreateRoom();
		}

		/// <summary>
		/// Initializes the pages.
		/// </summary>
		/// <param name="roomParent">The room parent.</param>
		/// <param name="data">The data.</param>
		/// <param name="factory">The room factory.</param>
		/// <param name="startingPageIndex">The starting page index.</param>
		protected virtual void InitPages(ISceneNode<Vector3> roomParent, Data data, RoomFactory factory, int startingPageIndex)
		{
			// Plug-in requirements come from the project that is open in the current editor.
			var projectEditor = AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.GetCurrentProjectEditor() as ProjectEditor;
			var project = projectEditor.Project;
            var activePlugins = project.Value(BuildingDesign.Project.Helper.ActivePluginsProperty);

			var roomTypePage = new RoomTypePageData(data);
			roomTypePage.RoomFactory = factory;
			this.Pages.Add(roomTypePage);

			var roomGeometryPage = new RoomGeometryPageData(data);
			this.Pages.Add(roomGeometryPage);

            _requiredRoomAditionalPropertyGroups = new List<string>();

            // Groups are merged across active plug-ins without duplicates, keeping first-seen
            // order. For example, plug-ins needing {A,B} and {B,C} give A, B, C.
            foreach (var plugins in activePlugins)
            {
                if (!plugins.RequiredRoomAditionalPropertyGroups.IsNullOrEmpty())
                {
                    foreach (var property in plugins.RequiredRoomAditionalPropertyGroups)
                    {
                        if (!this.RequiredRoomAditionalPropertyGroups.Contains(property))
                        {
                            this.RequiredRoomAditionalPropertyGroups.Add(property);
                        }
                    }
                }
            }

            // The dynamic properties page is added only when some plug-in needs extra groups, so
            // DynamicPropertiesPage may be null.
            if (!this.RequiredRoomAditionalPropertyGroups.IsNullOrEmpty())
            {
                this.Pages.Add(new DynamicPropertiesPageData(data));
            }
        
			this.Pages.CurrentIndex = startingPageIndex;
		}

		/// <summary>
		/// Function called when a property changed.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="newValue">The new value.</param>
		/// <param name="oldValue">The old value.</param>
		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			// Setting Room moves the scene contents along with it. The old room is removed from
			// the parent and the new one is added, so only one wizard room sits in the scene at a
			// time. After Clear, RoomParent is null, so setting Room no longer touches the scene.
			if (propertyName == "Room" && this.RoomParent != null)
			{
				if (oldValue != null)
					this.RoomParent.Children.Remove(oldValue as Room);
				if (newValue != null)
				{
					Room room = newValue as Room;
					// A room with no name gets a default name from the parent's children, taken
					// before the room is added, so the name it picks does not count this room.
					if (string.IsNullOrEmpty(room.Name))
						room.Name = BuildingDesign.Project.Helper.GetDefaultName(this.RoomParent, "Room", Resources.Room);
                    
                    if (this.RoomTypePage.RoomFactory.MoveByOthers)
                    {
                        // Places the room relative to the nearest ancestor with an empty semantic
                        // and shifts neighbouring elements by the initial wall thickness.
                        BuildingDesign.Project.Helper.AddAndMoveByOthers(room, this.RoomParent.FindParent(p => string.IsNullOrEmpty((p as ISceneNode<Vector3>).Semantic())) as ISceneNode<Vector3>, this.RoomParent, BuildingDesign.Helper.InitialWallThickness, "Room", "Area");
                    }
                    else
                    {
                        this.RoomParent.Children.Add(newValue as Room);
                    }

					ProjectEditor editor = AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.GetCurrentProjectEditor() as ProjectEditor;
					editor.OnNodeCreated(room);

					// Interactive factories skip selection and camera zoom, so the view does not
					// jump while the user is still placing the room.
					if (!this.RoomTypePage.RoomFactory.IsInteractive)
					{
						editor.SelectedItem = newValue as Room;
						editor.ZoomCamera((newValue as Room).GlobalBoundingBox);
					}
				}
			}
		}

        /// <summary>
        /// Class representing data context usefull for Room kind / type wizard page
        /// </summary>
        public class RoomTypePageData : WizardDataBase.SubDataBase<Data>
        {
            private RoomFactory _roomFactory;
            private ICollectionView _availableRoomFactories;

            /// <summary>
            /// Initializes a new instance of the <see cref="RoomTypePageData"/> class.
            /// </summary>
            /// <param name="parentData">The parent data.</param>
            public RoomTypePageData(Data parentData) :
                base(parentData)
            {
            }

            /// <summary>
            /// Gets the room factory.
            /// </summary>
            public RoomFactory RoomFactory
            {
                get
                {
                    return _roomFactory;
                }
                set
                {
                    this.SetValue("RoomFactory", _roomFactory != value, value, _roomFactory, () =>
                    {
                        _roomFactory = value;
                    });
                }
            }

            /// <summary>
            /// Gets the available room factories.
            /// </summary>
            public ICollectionView AvailableRoomFactories
            {
                get
                {
                    if (_availableRoomFactories == null)
                    {
                        // The view is built once, over a snapshot of the factories registered at
                        // that moment, and grouped by description for the picker.
                        _availableRoomFactories =
                           CollectionViewSource.GetDefaultView(FactoryProvider.Instance.Factories.OfType<RoomFactory>().ToArray()) as ListCollectionView;

                        if (_availableRoomFactories != null)
                        {
                            _availableRoomFactories.GroupDescriptions.Clear();
                            _availableRoomFactories.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
                        }
                    }
                    return _availableRoomFactories;
                }
            }

            /// <summary>
            /// Creates the Room.
            /// </summary>
            public void CreateRoom()
            {
                var data = this.ParentData;

                var room = this.RoomFactory.CreateObject() as Room;

                // Carries the name, description, data and child materials over from the previous
                // room, so switching factories keeps the user's edits.
                if (room != null && data.Room != null)
                {
                    this.CopyRoomProperties(data.Room, room);
                }

                data.Room = room;

                if (room != null)
                {
                    var propertiesPage = this.ParentData.DynamicPropertiesPage;
                    if (propertiesPage != null)
                    {
                        // Reading these getters builds the cached materials for the new room and
                        // sets the default reflectance of those not carried over.
                        // A null material means the room's
                        // exploded nodes do not hold IlluminationMaterial, which is raised as an
                        // error.
                        if (propertiesPage.FloorMaterial == null || propertiesPage.CeilingMaterial == null || propertiesPage.WallsMaterial == null)
                            throw new InvalidOperationException();
                    }
                }
            }

            /// <summary>
            /// Registers the factory changes.
            /// </summary>
            public void RegisterFactoryChanges()
            {
                if (this.RoomFactory != null)
                {
                    this.RoomFactory.PropertyChanged += this.OnRoomFactoryPropertyChanged;
                }
            }

            /// <summary>
            /// Removes the factory changes.
            /// </summary>
            public void UnRegisterFactoryChanges()
            {
                if (this.RoomFactory != null)
                {
                    this.RoomFactory.PropertyChanged -= this.OnRoomFactoryPropertyChanged;
                }
            }

            /// <summary>
            /// Function called when a property changed.
            /// </summary>
            /// <param name="propertyName">Name of the property.</param>
            /// <param name="newValue">The new value.</param>
            /// <param name="oldValue">The old value.</param>
            protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
            {
                base.DoOnPropertyChanged(propertyName, newValue, oldValue);

                if (propertyName == "RoomFactory")
                {
                    if (oldValue is RoomFactory)
                    {
                        (oldValue as RoomFactory).PropertyChanged -= this.OnRoomFactoryPropertyChanged;
                    }
                    // A newly chosen factory is reset to its defaults before it is listened to, so
                    // resetting it does not rebuild the room.
                    if (newValue is RoomFactory)
                    {
                        (newValue as RoomFactory).SetDefaultValues();
                        (newValue as RoomFactory).PropertyChanged += this.OnRoomFactoryPropertyChanged;
                    }
                }
            }

            /// <summary>
            /// Copies the room properties from an old room to a new room.
            /// </summary>
            /// <param name="oldRoom">The old room.</param>
            /// <param name="newRoom">The new room.</param>
            protected virtual void CopyRoomProperties(Room oldRoom, Room newRoom)
            {
                newRoom.Name = oldRoom.Name;
                newRoom.Description = oldRoom.Description;
                oldRoom.CopyTo(newRoom);

                // Child materials are matched by index. Extra children in either room are ignored,
                // and so are children that are not geometry nodes.
                if (oldRoom.HasChildren && newRoom.HasChildren)
                {
                    for (int i = 0; i <= oldRoom.Children.Count - 1; i++)
                    {
                        var childNode = oldRoom.Children[i] as IGeometryNode<Vector3>;
                        if (childNode != null && i <= newRoom.Children.Count - 1)
                        {
                            var childNewNode = newRoom.Children[i] as IGeometryNode<Vector3>;
                            if (childNewNode != null)
                            {
                                childNewNode.Material = childNode.Material;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Called when a room factory property changed.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
            private void OnRoomFactoryPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // A height change is applied to the current room in place. Any other factory
                // change, or a height change while there is no room, rebuilds the whole room.
                if (e.PropertyName == "RoomHeight" && this.ParentData.Room != null)
                {
                    this.ParentData.Room.Geometry.Height = (sender as RoomFactory).RoomHeight;                    
 				}
                else
                {
                    this.ParentData.RoomTypePage.CreateRoom();
                }
            }
        }

		/// <summary>
		/// Class representing data context usefull for Room geometry wizard page
		/// </summary>
		public class RoomGeometryPageData : WizardDataBase.SubDataBase<Data>
		{
			private static readonly IProperty RoomFactoryProperty =
				AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<RoomGeometryPageData>(p => p.RoomFactory);

			private static readonly IProperty RoomProperty =
				AstraSW.Common.PropertyDefinitions.Helper.SubProperty(AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<RoomGeometryPageData>(p => p.ParentData),
								   Data.RoomProperty);

			/// <summary>
			/// Initializes a new instance of the <see cref="RoomGeometryPageData"/> class.
			/// </summary>
			/// <param name="parentData">The parent data.</param>
			public RoomGeometryPageData(Data parentData) :
				base(parentData)
			{
				// Listens to the parent so the properties list can be refreshed when Room is
				// replaced.
				this.RegisterSubChange(true, this.ParentData, "ParentData");
			}

			/// <summary>
			/// Gets the room factory.
			/// </summary>
			public RoomFactory RoomFactory
			{
				get
				{
					return this.ParentData.RoomTypePage.RoomFactory;
				}
			}

			/// <summary>
			/// Gets the available properties.
			/// </summary>
			public override IEnumerable<IProperty> AvailableProperties
			{
				get
				{
					// Lists the factory's geometry properties followed by the room's General
					// group, each routed through this page.
					if (this.RoomFactory != null)
						foreach (IProperty property in this.RoomFactory.RoomGeometryProperties)
							yield return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(RoomFactoryProperty, property);

					if (this.ParentData.Room != null)
						foreach (IProperty property in this.ParentData.Room.AvailableProperties.Where(p => Equals(Metadata.Group[p.Metadata], AstraSW.Common.Properties.Resources.Group_General)))
							yield return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(RoomProperty, property);
				}
			}

			/// <summary>
			/// Called when one of the sub object of the main object changed.
			/// </summary>
			/// <param name="sender">The sender.</param>
			/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
			/// <param name="data">The data.</param>
			protected override void OnSubChanged(object sender, EventArgs e, object data)
			{
				base.OnSubChanged(sender, e, data);

				if (sender == this.ParentData && e.PropertyName() == "Room")
					this.OnPropertyChanged("AvailableProperties");
			}
		}

		/// <summary>
		/// Class representing data context usefull for disscipline wizard page
		/// </summary>
		public class DynamicPropertiesPageData : WizardDataBase.SubDataBase<Data>
		{
			/// <summary>
			/// Properties
			/// </summary>
			public static readonly IProperty
				FloorMaterialProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf((DynamicPropertiesPageData p) => p.FloorMaterial,
																Metadata: new MetadataCollection(true) { { Metadata.Group, Resources.Floor },
																										{ Metadata.Name, AstraSW.Modelling.Properties.Resources.Material } }),
				CeilingMaterialProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf((DynamicPropertiesPageData p) => p.CeilingMaterial,
																Metadata: new MetadataCollection(true) { { Metadata.Group, Resources.Ceiling },
																										{ Metadata.Name, AstraSW.Modelling.Properties.Resources.Material } }),
				WallsMaterialProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf((DynamicPropertiesPageData p) => p.WallsMaterial,
																Metadata: new MetadataCollection(true) { { Metadata.Group, Resources.Walls },
																										{ Metadata.Name, AstraSW.Modelling.Properties.Resources.Material } });

			private IlluminationMaterial _floorMaterial, _ceilingMaterial, _wallsMaterial;
			private bool _keepReflectance;

			/// <summary>
			/// Initializes a new instance of the <see cref="DynamicPropertiesPageData"/> class.
			/// </summary>
			/// <param name="parentData">The parent data.</param>
			public DynamicPropertiesPageData(Data parentData) :
				base(parentData)
			{
				this.ParentData.PropertyChanged += this.OnParentDataPropertyChanged;

				if (this.ParentData.Room != null)
					this.ParentData.Room.PropertyChanged += this.OnRoomPropertyChanged;
			}

			/// <summary>
			/// Gets floor material.
			/// </summary>
			public IlluminationMaterial FloorMaterial
			{
				get
				{
					var parentData = this.ParentData;
					if (parentData != null && _floorMaterial == null && parentData.Room != null)
					{
                        // Floor and ceiling use the node's own material instance, not a clone, so
                        // the reflectance set here changes the room directly.
                        _floorMaterial = parentData.Room.ExplodedNodes.Last().Material as IlluminationMaterial;
						// Reflectance defaults are set only for a room that carries no materials
						// over from a previous one: floor 0.3, ceiling 0.7, walls 0.5.
						if (!_keepReflectance)
							_floorMaterial.Reflectance = 0.3;
					}
					return _floorMaterial;
				}
			}

			/// <summary>
			/// Gets ceiling material.
			/// </summary>
			public IlluminationMaterial CeilingMaterial
			{
				get
				{
					var parentData = this.ParentData;
					if (parentData != null && _ceilingMaterial == null && parentData.Room != null)
					{
						_ceilingMaterial = parentData.Room.ExplodedNodes.First().Material as IlluminationMaterial;
						if (!_keepReflectance)
							_ceilingMaterial.Reflectance = 0.7;
					}
					return _ceilingMaterial;
				}
			}

			/// <summary>
			/// Gets walls material.
			/// </summary>
			public IlluminationMaterial WallsMaterial
			{
				get
				{
					var parentData = this.ParentData;
					if (parentData != null && _wallsMaterial == null && parentData.Room != null)
					{
						// The walls material is a clone of the node at index 1, not that node's
						// own material, so edits here change nothing until
						// OnWallsMaterialPropertyChanged copies it out.
						_wallsMaterial = parentData.Room.ExplodedNodes.ElementAt(1).Material.Clone() as IlluminationMaterial;
						// This handler is attached only when the cached material is built.
						// Clearing the cache on a room change drops the reference but leaves the
						// handler on the old material.
						_wallsMaterial.PropertyChanged += OnWallsMaterialPropertyChanged;
						if (!_keepReflectance)
							_wallsMaterial.Reflectance = 0.5;
					}
					return _wallsMaterial;
				}
			}

			/// <summary>
			/// Handles the PropertyChanged event of the Walls material exploded node.
			/// </summary>
			/// <param name="sender">The source of the event.</param>
			/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
			private void OnWallsMaterialPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				var walls = this.ParentData.Room.ExplodedNodes.ToList();
				// Starts at 1 and stops before the last node, so the ceiling (first) and floor
				// (last) keep their own materials. A room with two or fewer exploded nodes gets no
				// wall update.
				for (int i = 1; i < walls.Count - 1; i++)
				{
					// Each wall gets a separate clone of the shared walls material, so the walls
					// never share one instance.
					walls[i].Material = this.WallsMaterial.Clone() as AstraSW.Modelling.Scene.Materials.IMaterial<Vector3>;
				}
			}

			/// <summary>
			/// Gets the available properties.
			/// </summary>
			public override IEnumerable<IProperty> AvailableProperties
			{
				get
				{
					if (this.ParentData != null && this.ParentData.Room != null)
					{
						// Extra properties are listed group by group, in the merged plug-in order,
						// and routed through the parent's Room.
						foreach (string group in this.ParentData.RequiredRoomAditionalPropertyGroups)
						{
							var properties = this.ParentData.Room.AvailableProperties.Where(p => group.Equals(Metadata.Group[p.Metadata]));
							var subProperties = properties.Select(p => AstraSW.Common.PropertyDefinitions.Helper.SubProperty(ParentDataProperty, AstraSW.Common.PropertyDefinitions.Helper.SubProperty(RoomProperty, p)));
							foreach (var property in subProperties)
								yield return property;
						}
					}
				}
			}

			/// <summary>
			/// Clears this object.
			/// </summary>
			public void Clear()
			{
				// Only the parent subscription is removed. The handler stays attached to the
				// current room.
				this.ParentData.PropertyChanged -= this.OnParentDataPropertyChanged;
			}

			/// <summary>
			/// Called when one of the parent data properties changes
			/// </summary>
			/// <param name="sender">The sender.</param>
			/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
			private void OnParentDataPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (e.PropertyName == "Room")
				{
					_floorMaterial = null;
					_ceilingMaterial = null;
					_wallsMaterial = null;

					// Room hand-over is possible only with the library's event args that carry the
					// old and new values. Plain args only clear the cached materials.
					var newOldValue = e as AstraSW.Common.Events.PropertyChangedEventArgs;
					// A room built in place of another one takes over its materials
					// (CopyRoomProperties). When it keeps the previous floor, their reflectance is
					// kept and not reset to the defaults.
					var previousRoom = newOldValue != null ? newOldValue.OldValue as Room : null;
					_keepReflectance = previousRoom != null && this.ParentData.Room != null && previousRoom.GetRoomBase()?.Material == this.ParentData.Room.GetRoomBase()?.Material;
					if (newOldValue != null)
					{
						var newValue = newOldValue.NewValue as Room;
						if (newValue != null)
						{
							newValue.PropertyChanged += this.OnRoomPropertyChanged;
						}
						var oldValue = newOldValue.OldValue as Room;
						if (oldValue != null)
						{
							oldValue.PropertyChanged -= this.OnRoomPropertyChanged;
						}
					}
				}
			}

			/// <summary>
			/// Called when a property changed in room.
			/// </summary>
			/// <param name="sender">The sender.</param>
			/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
			private void OnRoomPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (e.PropertyName == "AvailableProperties")
				{
					this.OnPropertyChanged("AvailableProperties");
				}
			}
		}
	}
}
