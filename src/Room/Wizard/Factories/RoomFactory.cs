using System;
using System.Collections.Generic;





using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.Exceptions;
using AstraSW.Common.Factories;
using AstraSW.Lighting.Materials;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Physics.Material;

namespace BuildingDesign.Room.Wizard.Factories
{
    /// <summary>
    /// Represents a base-class for RoomFactories.
    /// </summary>
    public abstract class RoomFactory : Factory<ISceneNode<Vector3>>
    {
        #region Declarations

        /// <summary>
        /// Represents the RoomHeightProperty.
        /// </summary>
        public static readonly AstraSW.Common.PropertyDefinitions.IProperty RoomHeightProperty;
        #endregion

        #region FIELDS

        /// <summary>
        /// Represents the value of the RoomHeight.
        /// </summary>
        private double _roomHeight;
        #endregion

        #region Static Constructor

        /// <summary>
        /// Registers RoomHeight once per type, with its display name, group and meter unit, so
        /// property grids can label and convert it.
        /// </summary>
        static RoomFactory()
        {
            RoomHeightProperty =
                AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<RoomFactory>("RoomHeight");

            AstraSW.Common.Metadata.Name[RoomHeightProperty.Metadata] = AstraSW.Common.Properties.Resources.Height;
            AstraSW.Common.Metadata.Group[RoomHeightProperty.Metadata] = AstraSW.Math.Properties.Resources.Geometry;
            AstraSW.Common.Metadata.Quality[RoomHeightProperty.Metadata] = AstraSW.Physics.Qualities.SI.Base.Meter;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="RoomFactory"/>.
        /// </summary>
        /// <param name="name">A <see cref="string"/> represents the Name of the RoomFactory.</param>
        /// <param name="description">A <see cref="string"/> represents the Description of the RoomFactory.</param>
        public RoomFactory(string name, string description = null) : base(name, description) { }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Properties that describe room geometry; derived factories append their own to this
        /// sequence.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<AstraSW.Common.PropertyDefinitions.IProperty> RoomGeometryProperties
        {
            get
            {
                yield return RoomHeightProperty;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets/Sets the Height of Room.
        /// </summary>
        public double RoomHeight
        {
            get { return _roomHeight; }
            set
            {
                // Rejects zero and negative heights before any change is raised.
                AstraSW.Common.ValidationHelper.ValidateArgument<double>(value, 0, AstraSW.Common.ComparisonOperators.MateriallySuperior, "RoomHeight");

                // The change is raised only when the value actually differs.
                SetValue("RoomHeight", value != _roomHeight, value, _roomHeight, () => { _roomHeight = value; });
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the instance of the type that this Factory is representing. 
        /// </summary>
        /// <returns>An instance of the produced Value-Type within this Factory(It can be null).</returns>
        public override AstraSW.Modelling.Scene.Nodes.ISceneNode<AstraSW.Math.LinearAlgebra.Vector3> CreateObject()
        {
            ITransformation<Vector3, double> roomTransformation;

            // A null geometry means the factory has no input yet, and no room is created.
            ExtrudedGeometryVector roomGeometry = CreateRoomGeometry(out roomTransformation);

            if (roomGeometry == null)
            {
                return null;
            }

            // Each room gets its own copy of the default material, or null when none exists.
            Room room = new Room(roomGeometry, BuildingDesign.Project.Helper.DefaultMaterial.CloneOrDefault(null));
            room.Transformation = roomTransformation;

            BuildingDesign.Project.Helper.SetSemantic(room, "Room");

            return room;
        }

        /// <summary>
        /// Writes the field directly so that resetting raises no change notification; 2.8 is in
        /// meters, matching the property's unit.
        /// </summary>
        public virtual void SetDefaultValues()
        {
            _roomHeight = 2.8;
        }
        #endregion

        #region Protected Methods

        protected abstract ExtrudedGeometryVector CreateRoomGeometry(out ITransformation<Vector3, double> roomTransformation);

        #endregion

        #region Public Abstract Properties

        /// <summary>
        /// Gets whether or not this room requires a Graphical Representation on the View, so that user can select it expilicitely and give room geometry interactively!
        /// </summary>
        public abstract bool IsInteractive { get; }
        #endregion

        #region Public Abstract Properties

        /// <summary>
        /// Gets a boolean value indicates whether or not the factory creates new Room which ineract dividely with roomBase to find its own transformation!
        /// </summary>
        public abstract bool MoveByOthers { get; }
        #endregion
    }
}
