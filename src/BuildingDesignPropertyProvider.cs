/*
 * Decides which properties are shown for an object and reacts when a DynamicProperties object
 * announces that its "AvailableProperties" changed. For Vector3 scene nodes it drops the
 * transformation property when the node or its parent is generated. Under a SceneNodeFactory
 * parent it yields read-only clones of each property instead of the originals. Register and
 * unregister use weak listeners, and FireNeedDoPropertiesOf matches the same notification they
 * subscribe to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Modelling.Scene.Nodes.Factories;
using static AstraSW.Common.Metadata;
using AstraSW.Common;
using AstraSW.Common.Events;

namespace BuildingDesign
{
	/// <summary>
	/// The <see cref="AvailablePropertiesProvider"/> for this application.
	/// </summary>
	public class BuildingDesignPropertyProvider : AstraSW.Common.WPF.WeakEventAvailablePropertiesProvider
	{
        /// <summary>
		/// The singleton instance.
		/// </summary>
		public static BuildingDesignPropertyProvider Instance = new BuildingDesignPropertyProvider();

		/// <summary>
		/// Only DynamicProperties items get a listener; any other INotifyPropertyChanged is
		/// ignored. The weak event manager keeps the subscription from holding the item alive.
		/// </summary>
		public override void RegisterWeakEvent(INotifyPropertyChanged item)
		{
            if (item is AstraSW.Common.Collections.DynamicProperties)
            {
                PropertyChangedEventManager.AddListener(item as AstraSW.Common.Collections.DynamicProperties, this, "AvailableProperties");
            }
		}

		/// <summary>
		/// Must use the same type filter and property name as RegisterWeakEvent, or the listener
		/// added there would not be removed.
		/// </summary>
		public override void UnRegisterWeakEvent(INotifyPropertyChanged item)
		{
            if (item is AstraSW.Common.Collections.DynamicProperties)
            {
                PropertyChangedEventManager.RemoveListener(item as AstraSW.Common.Collections.DynamicProperties, this, "AvailableProperties");
            }
		}

		/// <summary>
		/// Runs lazily as an iterator, so the filtering below is redone on each enumeration of the
		/// result.
		/// </summary>
		protected override IEnumerable<IProperty> DoPropertiesOf(Object item)
		{
			IEnumerable<IProperty> result = base.DoPropertiesOf(item);

			ISceneNode<AstraSW.Math.LinearAlgebra.Vector3> node = item as ISceneNode<AstraSW.Math.LinearAlgebra.Vector3>;

			if (node != null)
			{
				Boolean isGenerated = node.IsGenerated();
				ISceneNode<AstraSW.Math.LinearAlgebra.Vector3> parent = node.Parent;
				Boolean parentIsGenerated = false;
				if (parent != null)
				{
					parentIsGenerated = parent.IsGenerated();
				}

				foreach (IProperty property in result)
				{
					// For example, a generated child of a non-generated node still loses its
					// transformation property, because either flag is enough.
					if (property == SceneNode<AstraSW.Math.LinearAlgebra.Vector3>.TransformationProperty && (isGenerated || parentIsGenerated))
					{
						continue;
					}

					// Clones are made on every enumeration, and only the clone is marked
					// read-only.
					if(node.Parent is SceneNodeFactory<AstraSW.Math.LinearAlgebra.Vector3>)
					{
						IProperty clone = property.CloneWithForcedMetadata();
						clone.Metadata.IsReadOnly(true);
						yield return clone;
					}
					else
					{
                        yield return property; 
					}
				}
			}
			else
			{
				// Items that are not Vector3 scene nodes get the base properties unchanged.
				foreach (IProperty property in result)
				{
					yield return property;
				}
			}
		}

		/// <summary>
		/// Returns true only for an "AvailableProperties" change raised by a DynamicProperties
		/// sender, which is the only case RegisterWeakEvent subscribes to.
		/// </summary>
		protected override bool FireNeedDoPropertiesOf(object sender, EventArgs e)
		{
			return sender is AstraSW.Common.Collections.DynamicProperties && e.PropertyName() == "AvailableProperties";
		}
    }
}
