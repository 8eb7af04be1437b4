/*
 * Lays out evaluated points as a grid on a surface in a room, using an EvaluatedPoint as the grid
 * template. Beyond the base grid it keeps an observed value and an AutoUpdate flag, which are
 * serialized with the base data and restored by the Activator. A SurfaceNode change or turning on
 * the IsDeployedByStandard property runs standard deployment: step sizes come from the usable
 * rectangle, counts are computed from the steps, and the grid regenerates once. Regeneration
 * numbers the children and then hands the group to Helper.AutoUpdateValues. While an observed
 * value is assigned through ObservedValue, its own PropertyChanged events are re-raised on the
 * group as "ObservedValue.Material".
 */
namespace BuildingDesign.EvaluatedPoints
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using AstraSW.Common;
    using AstraSW.Common.Collections;
    using AstraSW.Common.PropertyDefinitions;
    using AstraSW.Common.XML;
    using AstraSW.Math.Helpers;
    using AstraSW.Math.LinearAlgebra;
    using AstraSW.Math.LinearAlgebra.Geometry;
    using AstraSW.Modelling.Geometry;
    using AstraSW.Modelling.Scene.Nodes;
    using BuildingDesign.Project;
    using Properties;

    public class GridEvaluatedPointsGroup : GridNodeOnSurfaceInRoomFactory, IEvaluatedPointsGroup
    {
        public static readonly IProperty ObservedValueProperty;

        static GridEvaluatedPointsGroup()
        {
            ObservedValueProperty = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<GridEvaluatedPointsGroup>( "ObservedValue", true, false, null );
            Metadata.Name.SetValue( ObservedValueProperty.Metadata, new BuildingDesign.ResourceValue<string>( "ObservedValue" ), null, null );
            Metadata.Group[ObservedValueProperty.Metadata] = Resources.Group_Design;
            // The typeof argument scopes this setting to GridEvaluatedPointsGroup. The
            // ObservedValue settings are written straight onto that property's metadata.
            Metadata.IsEnabled.SetValue( TemplateProperty.Metadata, false, typeof( GridEvaluatedPointsGroup ), null );
            Metadata.IsReadOnly[ObservedValueProperty.Metadata] = false;
            Metadata.IsReadOnlyValue[ObservedValueProperty.Metadata] = true;
            Metadata.IsReadOnlyValueAccess[ObservedValueProperty.Metadata] = false;

            Metadata.Name.SetValue( TransformationProperty.Metadata, Resources.NodeFactoryRotation, typeof( GridEvaluatedPointsGroup ), null );
            Metadata.Group.SetValue( TransformationProperty.Metadata, AstraSW.Modelling.Properties.Resources.Group_GridNodeFactoryProperties, typeof( GridEvaluatedPointsGroup ), null );
        }

        IEvaluatedPointValue _observedValue;
        bool _autoUpdate;

        GridEvaluatedPointsGroup() { }

        public class Activator : GridNodeOnSurfaceInRoomFactory.Activator
        {
            public override object CreateObject( IDeserializationData data )
            {
                return new GridEvaluatedPointsGroup();
            }

            public override void FillProperties( IDeserializationData data, object item )
            {
                base.FillProperties( data, item );

                var factory = item as GridEvaluatedPointsGroup;

                // When the stored data has no "AutoUpdate" entry, the flag defaults to false.
                factory._autoUpdate = data.GetPropertyValue<bool>( "AutoUpdate", false );
                // The as-cast leaves the field null if the stored value is not an
                // IEvaluatedPointValue.
                factory._observedValue = data.GetPropertyValue( "ObservedValue" ) as IEvaluatedPointValue;
                // The field is assigned directly rather than through the ObservedValue setter, so
                // the value is registered here explicitly. DoClone does the same.
                factory.RegisterSubChange( true, factory._observedValue, "ObservedValue" );
            }
        }

        public IEnumerable<EvaluatedPoint> EvaluatedPoints
        {
            // Keeps only children that carry the "EvaluatedPoint" semantic and are actually
            // EvaluatedPoint instances.
            get { return this.FindSemanticChildren( "EvaluatedPoint" ).OfType<EvaluatedPoint>(); }
        }

        public IEvaluatedPointValue ObservedValue
        {
            get { return _observedValue; }
            set
            {
                // Null is rejected. Because the change test compares references, assigning the
                // same instance again counts as no change.
                ValidationHelper.ValidateNonNullArgument( value, "ObservedValue" );

                SetValue( "ObservedValue",
                    !ReferenceEquals( value, _observedValue ),
                    value,
                    _observedValue,
                    () => _observedValue = value,
                    true );
            }
        }

        public bool AutoUpdate
        {
            get { return _autoUpdate; }
            set
            {
                SetValue( "AutoUpdate",
                    value != _autoUpdate,
                    value,
                    _autoUpdate,
                    () => _autoUpdate = value );
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // Adds ObservedValue and the IsDeployedByStandard dynamic property to the base
                // list of properties.
                return base.AvailableProperties.Concat(
                   ObservedValueProperty,
                   BuildingDesign.Helper.IsDeployedByStandardProperty.AsProperty() );
            }
        }

        public static GridEvaluatedPointsGroup CreateInitialized()
        {
            var result = new GridEvaluatedPointsGroup();

            // All the setup below runs with change notifications suppressed until the using block
            // ends.
            using( result.SuppressChangeNotifications() )
            {
                result.SetSemantic( "EvaluatedPointsGroup" );
                result.Template = EvaluatedPoint.CreateInitialized();
                // Takes the first available value factory. First() throws if none is available.
                result.ObservedValue = Helper.AvailablePointsValueFactories.First().CreateObject();
                result.Layer = BuildingDesign.Project.Helper.EvaluatedPointsLayer;
                // Starts as a 1 x 1 grid with unit steps.
                result.WidthCount = 1;
                result.DepthCount = 1;
                result.WidthStep = 1;
                result.DepthStep = 1;
            }

            return result;
        }

        public override void Serialize( ISerializationData data )
        {
            base.Serialize( data );

            // These key names must match the ones read back in Activator.FillProperties.
            data.Add( ObservedValue, "ObservedValue", SerializationType.StoredSemantic );
            data.AddValueType( AutoUpdate, "AutoUpdate" );
        }

        protected override void DoRegenerate()
        {
            base.DoRegenerate();

            // Names children in Children order, starting at 1: "<Point> 1", "<Point> 2", and so
            // on, where <Point> is the localized Resources.Point text.
            var pointId = 1;
            foreach( var child in Children )
            {
                child.Name = Resources.Point + " " + pointId++;
            }

            // Runs after the children are renamed.
            Helper.AutoUpdateValues( this, true );
        }

        protected override void DoOnPropertyChanged( System.ComponentModel.PropertyChangedEventArgs e )
        {
            base.DoOnPropertyChanged( e );

            Helper.DoOnPropertyChanged( this, e );
        }

        protected override void DoOnPropertyChanged( string propertyName, object newValue = null, object oldValue = null )
        {
            base.DoOnPropertyChanged( propertyName, newValue, oldValue );

            // A null or empty property name gets no handling here.
            if( String.IsNullOrEmpty( propertyName ) )
                return;

            // Any name beginning with "SurfaceNode" triggers deployment, unless the new value is
            // null.
            if( propertyName.StartsWith( "SurfaceNode" ) )
            {
                if( newValue == null )
                    return;

                DeployByStandard();
                return;
            }

            // Moves the PropertyChanged handler from the old value to the new one. Only concrete
            // EvaluatedPointValue objects are hooked, so a value that only implements the
            // interface is not forwarded.
            if( propertyName == "ObservedValue" )
            {
                var oldVal = oldValue as EvaluatedPointValue;
                if( oldVal != null )
                    oldVal.PropertyChanged -= OnObservedValuePropertyChanged;

                var newVal = newValue as EvaluatedPointValue;
                if( newVal != null )
                    newVal.PropertyChanged += OnObservedValuePropertyChanged;
            }
        }

        protected override void DoOnPropertyChanged( DynamicProperty property, object newValue, object oldValue )
        {
            base.DoOnPropertyChanged( property, newValue, oldValue );

            if( property == BuildingDesign.Helper.IsDeployedByStandardProperty )
            {
                // Only switching the flag on redeploys. Switching it off leaves the current grid
                // as it is.
                var doDeploy = (bool)newValue;
                if( doDeploy )
                    DeployByStandard();
            }
        }

        /// <summary>
        /// The base layout runs with _autoUpdate cleared, and the saved value is put back
        /// afterwards. The field is written directly, so neither write raises an AutoUpdate change.
        /// </summary>
        protected override void UpdateLayout()
        {
            var autoUpdate = AutoUpdate;
            _autoUpdate = false;
            base.UpdateLayout();
            _autoUpdate = autoUpdate;
        }

        protected override object DoClone()
        {
            var clone = base.DoClone() as GridEvaluatedPointsGroup;

            // The clone gets its own copy of the observed value through CloneOrDefault, and that
            // copy is then registered for sub-changes.
            clone._observedValue = ObservedValue.CloneOrDefault();
            clone.RegisterSubChange( true, clone._observedValue, "ObservedValue" );

            return clone;
        }

        void OnObservedValuePropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            // Re-raised whatever property changed on the observed value, because e.PropertyName is
            // ignored.
            OnPropertyChanged( "ObservedValue.Material" );
        }

        void DeployByStandard()
        {
            var isDeployedByStandard = BuildingDesign.Helper.IsDeployedByStandard( this );
            // Nothing happens unless standard deployment is on and the usable rectangle is a
            // number.
            if( !isDeployedByStandard || UsableRectangle.IsNaN )
                return;

            var max = Helper.GetStandardMaxPointsDistance( UsableRectangle.Width, UsableRectangle.Height );

            // SkipRegeneration stays set while steps and counts change. It is cleared before the
            // single explicit Regenerate call below.
            SkipRegeneration = true;
            // Each step is the standard maximum capped by that axis's extent. For example, a
            // usable rectangle of 3 x 10 with a maximum of 5 gives WidthStep 3 and DepthStep 5.
            WidthStep = max > UsableRectangle.Width ? UsableRectangle.Width : max;
            DepthStep = max > UsableRectangle.Height ? UsableRectangle.Height : max;

            ComputeCountFromStep( false, true );
            ComputeCountFromStep( true, true );
            SkipRegeneration = false;

            Regenerate();
        }
    }
}
