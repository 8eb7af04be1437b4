/*
 * Turns property-change notifications from observed scene nodes into two coarser events, one for
 * any visible scene change and one for geometry-only changes. Observe subscribes to a node. Each
 * notification is first unwrapped through nested sub-property arguments by ToLastNode, then its
 * property name is matched by prefix for each event that has subscribers.
 */
using System;
using AstraSW.Common;
using AstraSW.Modelling;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Common.Events;
using AstraSW.Modelling.Scene.Geometries;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using AstraSW.Math.LinearAlgebra;
using BuildingDesign.CAD;

namespace BuildingDesign.Project
{
    public class SceneGraphObserver<V> where V : struct, IVector<V, double> 
    {
        public event EventHandler SceneChanged;
        public event EventHandler SceneGeometryChanged;

        public void Observe(ISceneNode<V> node)
        {
            node.PropertyChanged += OnNodePropertyChanged;
        }

        private void OnNodePropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            ToLastNode(ref sender, ref eventArgs);

            if (SceneChanged != null)
            {
                DoSceneChanged(sender, eventArgs);
            }

            if (SceneGeometryChanged != null)
            {
                DoSceneGeometryChanged(sender, eventArgs);
            }
        }

        private void DoSceneChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            string propertyName = eventArgs.PropertyName;

            // This is a prefix match, so longer names beginning with these words also count; a
            // "Material" change raises this event but not SceneGeometryChanged.
            if (propertyName.StartsWith("Geometry") ||
                propertyName.StartsWith("Material") ||
                propertyName.StartsWith("Children") ||
                propertyName.StartsWith("GlobalTransformation"))
            {
                SceneChanged(sender, eventArgs);
            }
        }

        private void DoSceneGeometryChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            string propertyName = eventArgs.PropertyName;

            if (propertyName.StartsWith("Geometry") ||
                propertyName.StartsWith("Children") ||
                propertyName.StartsWith("GlobalTransformation"))
            {
                SceneGeometryChanged(sender, eventArgs);
            }
        }

        /// <summary>
        /// Walks down nested SubPropertyChangedEventArgs. Hops through "Children" are descended but
        /// not adopted. A hop through any other property whose sender is a SceneNode&lt;V&gt;
        /// replaces sender and eventArgs with the inner pair, and a hop from any other sender stops
        /// the walk.
        /// </summary>
        private void ToLastNode(ref object sender, ref PropertyChangedEventArgs eventArgs)
        {
            var currentEventArgs = eventArgs;
            var currentSender = sender;

            while (true)
            {
                var subEventArgs = currentEventArgs as SubPropertyChangedEventArgs;

                if (subEventArgs == null)
                {
                    break;
                }

                currentSender = subEventArgs.SubSender();
                // An inner argument that is not a PropertyChangedEventArgs becomes null here and
                // ends the loop on the next pass.
                currentEventArgs = subEventArgs.SubArguments() as PropertyChangedEventArgs;

                if (!subEventArgs.ParentPropertyName.Equals("Children"))
                {
                    if (!(subEventArgs.Sender is SceneNode<V>))
                    {
                        break;
                    }

                    sender = currentSender;
                    eventArgs = currentEventArgs;
                }
            }
        }
    }
}
