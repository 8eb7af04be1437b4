/*
 * Holds the state of a one-page wizard that adds an evaluated-points group under a parent node.
 * Choosing a group factory (the first available one at the start) creates a new group, which
 * replaces the previous one in the parent's children. A grid group also gets the wizard's Height
 * and a surface: the given surface node, or the room base when the parent is a room. While the
 * parent is a room, mesh changes refresh the grid's surface, and Clear detaches that handler. The
 * wizard has no back or next step, can finish once the group has an observed value, and offers no
 * Result.
 */
namespace BuildingDesign.EvaluatedPoints.Wizard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using AstraSW.Common;
    using AstraSW.Common.Collections;
    using AstraSW.Common.Events;
    using AstraSW.Common.Factories;
    using AstraSW.Common.PropertyDefinitions;
    using AstraSW.Common.WPF;
    using AstraSW.Math.LinearAlgebra;
    using AstraSW.Modelling.Geometry;
    using AstraSW.Modelling.Scene.Nodes;
    using AstraSW.Modelling.WPF;
    using AstraSW.UI.WPF;
    using AstraSW.UI.WPF.Wizard;
    using BuildingDesign.Project;
    using Properties;

    public class Data : NotifyPropertyChange, IWizardData
    {
        #region Fields

        public static readonly IProperty EvaluatedPointsGroupFactoryProperty;

        public double _height;

        ISceneNode<Vector3> _parentNode;
        IGeometryNode<Vector3> _surfaceNode;
        IEvaluatedPointsGroup _pointsGroup;
        IFactory<IEvaluatedPointsGroup> _evaluatedPointsGroupFactory;

        #endregion








        #region Class Constructor

        static Data()
        {
            var property = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<Data>( "EvaluatedPointsGroupFactory", true, false, null );
            EvaluatedPointsGroupFactoryProperty = property;
            AstraSW.Common.Metadata.Name[EvaluatedPointsGroupFactoryProperty.Metadata] = AstraSW.Modelling.WPF.Properties.Resources.Template;
            AstraSW.Common.Metadata.Group[EvaluatedPointsGroupFactoryProperty.Metadata] = AstraSW.Common.Properties.Resources.Group_General;

            // The editor is a ComboBox bound to SelectedItem. Its items come from
            // AvailableEvaluatedPointsGroupFactories, and each item is shown by its Name.
            var template = AstraSW.UI.WPF.Helper.CreateTemplate<ComboBox>(
               Selector.SelectedItemProperty,
               ValueControl.AssigningEditorBinding );

            template.VisualTree.SetValue( ItemsControl.ItemsSourceProperty, AvailableEvaluatedPointsGroupFactories );
            template.VisualTree.SetValue( ItemsControl.ItemTemplateProperty,
                                          AstraSW.UI.WPF.Helper.CreateTemplate<TextBlock>( TextBlock.TextProperty, "Name" ) );

            AstraSW.Common.WPF.Metadata.AssigningEditorTemplate[property.Metadata] = template;
        }

        #endregion


        #region Constructor

        public Data( ISceneNode<Vector3> parentNode, IGeometryNode<Vector3> surfaceNode, double height )
        {
            ValidationHelper.ValidateNonNullArgument( parentNode, "parentNode" );

            // Only a Room parent is subscribed to. Clear is what unsubscribes it.
            if( parentNode is Room.Room )
                ( parentNode as Room.Room ).Geometry.MeshChanged += OnRoomGeometryChanged;

            _parentNode = parentNode;
            _surfaceNode = surfaceNode;
            _height = height;

            // This runs after the fields are set because the factory change creates the group in
            // DoOnPropertyChanged, and that step needs the parent, the surface and the height. It
            // throws if no factory is registered.
            EvaluatedPointsGroupFactory = AvailableEvaluatedPointsGroupFactories.First();
        }

        #endregion


        #region Implementation of IWizardData

        public bool CanFinish
        {
            // Finishing needs a created group that has an observed value.
            get { return PointsGroup != null && PointsGroup.ObservedValue != null; }
        }

        public bool CanGoBack
        {
            get { return false; }
        }

        public bool CanGoNext
        {
            get { return false; }
        }

        public object Current
        {
            get { return this; }
        }

        public object Result
        {
            // Always throws. The outcome is the group already added to the parent's children.
            get { throw new InvalidOperationException( "This wizzard does not supply any result." ); }
        }

        public void GoBack()
        {
        }

        public void GoNext()
        {
        }

        #endregion



        #region Implementation of IAvailablePropertiesAccessor

        public IEnumerable<IProperty> AvailableProperties
        {
            get
            {
               // The factory choice is the only property exposed for editing.
               yield return EvaluatedPointsGroupFactoryProperty;
            }
        }

        #endregion


        #region Properties

        public IFactory<IEvaluatedPointsGroup> EvaluatedPointsGroupFactory
        {
            get { return _evaluatedPointsGroupFactory; }
            set
            {
                SetValue( "EvaluatedPointsGroupFactory",
                          !ReferenceEquals( value, _evaluatedPointsGroupFactory ),
                          value,
                          _evaluatedPointsGroupFactory,
                          () => _evaluatedPointsGroupFactory = value );
            }
        }

        public ISceneNode<Vector3> ParentNode
        {
            get { return _parentNode; }
        }

        public IGeometryNode<Vector3> SurfaceNode
        {
            get { return _surfaceNode; }
        }

        public IEvaluatedPointsGroup PointsGroup
        {
            get { return _pointsGroup; }
            set
            {
                SetValue( "PointsGroup",
                   !ReferenceEquals( _pointsGroup, value ),
                   value,
                   _pointsGroup,
                   () => _pointsGroup = value );
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                SetValue( "Height",
                   _height != value,
                   value,
                   _height,
                   () => _height = value,
                   true );
            }
        }

        public static IEnumerable<EvaluatedPointsGroupFactory> AvailableEvaluatedPointsGroupFactories
        {
            // Re-queries the provider on every access and keeps only EvaluatedPointsGroupFactory
            // instances, in the provider's order.
            get { return FactoryProvider.Instance.Factories.OfType<EvaluatedPointsGroupFactory>(); }
        }

        #endregion


        public void Clear()
        {
            if( _parentNode is Room.Room )
                ( _parentNode as Room.Room ).Geometry.MeshChanged -= OnRoomGeometryChanged;
            // The parent is cleared before PointsGroup is set to null, so the PointsGroup change
            // handler returns early and the group is left among the former parent's children.
            _parentNode = null;

            PointsGroup = null;
        }

        protected override void DoOnPropertyChanged( string propertyName, object newValue = null, object oldValue = null )
        {
            base.DoOnPropertyChanged( propertyName, newValue, oldValue );

            if( propertyName == "EvaluatedPointsGroupFactory" )
            {
                // Any factory change builds a brand-new group. Setting PointsGroup first runs the
                // branch below, which removes the old group, adds the new one and gives it a
                // default name.
                var previousGroup = PointsGroup;
                PointsGroup = EvaluatedPointsGroupFactory.CreateObject();
                PointsGroup.AutoUpdate = false;
                if( previousGroup != null )
                    PointsGroup.Name = previousGroup.Name;
            }
            else if( propertyName == "PointsGroup" )
            {
                var parent = ParentNode;

                // Once Clear has run there is no parent, and no children are touched.
                if( TypeHelper.IsNull( parent ) )
                    return;

                if( oldValue != null )
                    parent.Children.Remove( oldValue as ISceneNode<Vector3> );

                if( newValue != null )
                {
                    var group = newValue as ISceneNode<Vector3>;
                    // Gets a default name for the "EvaluatedPointsGroup" semantic within the
                    // parent.
                    group.Name = BuildingDesign.Project.Helper.GetDefaultName(
                                   parent, "EvaluatedPointsGroup", Resources.EvaluatedPointsGroup );

                    parent.Children.Add( group );

                    var evaluatedGroup = newValue as GridEvaluatedPointsGroup;
                    if( evaluatedGroup != null )
                    {
                        evaluatedGroup.Height = Height;
                        // An explicit surface that has geometry wins. Otherwise a Room parent
                        // supplies its base. In any other case the grid's surface is left
                        // unchanged.
                        if( SurfaceNode == null || SurfaceNode.Geometry == null )
                        {
                            if( parent is Room.Room )
                                evaluatedGroup.SurfaceNode = ( parent as Room.Room ).GetRoomBase();
                        }
                        else
                            evaluatedGroup.SurfaceNode = SurfaceNode;
                    }
                }
            }
            else if( propertyName == "Height" )
            {
                // Height edits reach the group only when it is a grid group.
                var gridGroup = PointsGroup as GridEvaluatedPointsGroup;
                if( gridGroup != null )
                    gridGroup.Height = Height;
            }
        }

        /// <summary>
        /// Re-fetches the room base after a mesh change so the grid follows the updated room
        /// geometry.
        /// </summary>
        void OnRoomGeometryChanged( object sender, EventArgs e )
        {
            var gridGroup = PointsGroup as GridEvaluatedPointsGroup;
            if( gridGroup != null && ParentNode is Room.Room )
                gridGroup.SurfaceNode = ( ParentNode as Room.Room ).GetRoomBase();
        }
    }
}
