/*
 * Holds one kind of evaluated value for groups of evaluated points: the Material used to draw it
 * and a list of iso values. The desired, min, mid and max numbers are not kept here; they are
 * stored on each IEvaluatedPointsGroup under DynamicProperty keys that a subclass supplies. Update
 * clears a group's computed values and then hands off to the subclass's DoUpdate, and Clear also
 * removes the per-node value from every child. Serialize and the nested Activator write and read
 * Id, Material and IsoValues, and DoClone gives a copy its own list and material and registers
 * them on the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.Events;
using AstraSW.Common.XML;

using AstraSW.Modelling.Scene.Nodes;

using AstraSW.Math.LinearAlgebra;

namespace BuildingDesign.EvaluatedPoints
{
    public abstract class EvaluatedPointValue : NotifyPropertyChange, IEvaluatedPointValue, ISerializable, IHaveAvailableProperties
    {
        #region Constructors
        public EvaluatedPointValue(string id)
        {
            _id = id;
            // The iso value list is created here, so it exists from construction on; the Activator
            // relies on this when it appends deserialized values.
            _isoValues = new NotifyChangeList<double>(false);
            // The list is registered under the name IsoValues; DoClone repeats this registration
            // for a copy's new list.
            RegisterSubChanged(true, _isoValues, "IsoValues");
        }
        #endregion

        /// <summary>
        /// Builds the two property descriptors once for the type. IsoValues is placed in the
        /// ViewEvaluationPointsSettings group, the same group AvailableProperties uses to pick the
        /// material's properties; Material only gets a display name.
        /// </summary>
        static EvaluatedPointValue()
        {
            var property = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<EvaluatedPointValue>("Material", true, false, null);
            MaterialProperty = property;
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("EvaluatedPointValueMaterial"));

            property = AstraSW.Common.PropertyDefinitions.Helper.PropertyOf<EvaluatedPointValue>("IsoValues", true, false, null);
            IsoValuesProperty = property;
            Metadata.Group[property.Metadata] = Properties.Resources.ViewEvaluationPointsSettings;
            Metadata.Name.SetValue(property.Metadata, new ResourceValue<string>("IsoValues"));
        }

        #region Public properties

        #region NeedsUpdate
        /// <summary>
        /// Not read anywhere in this class. The setter hands SetValue an explicit changed test, so
        /// assigning the current value again passes false as the changed flag.
        /// </summary>
        public bool NeedsUpdate
        {
            get { return _needsUpdate; }
            set
            {
                SetValue("NeedsUpdate", value != _needsUpdate, value, _needsUpdate, () => _needsUpdate = value, false);
            }
        }
        #endregion

        #region Id
        public string Id { get { return _id; } }
        #endregion

        #region Material
        public  static readonly IProperty MaterialProperty;
        public EvaluatedPointValueMaterial Material
        {
            get { return _material; }
            set
            {
                SetValue("Material", value, _material, () => _material = value, true);
            }
        }
        #endregion

        #region IsoValues
        public static readonly IProperty IsoValuesProperty;
        public NotifyChangeList<double> IsoValues { get { return _isoValues; } }
        #endregion

        #region AvailableProperties
        /// <summary>
        /// Yields the material's properties whose group is ViewEvaluationPointsSettings, each
        /// wrapped as a sub-property of MaterialProperty, and then IsoValuesProperty last. Material
        /// must be set before enumerating, because its AvailableProperties are read on the first
        /// step.
        /// </summary>
        public virtual IEnumerable<IProperty> AvailableProperties
        {
            get 
            {
                foreach (var property in Material.AvailableProperties)
                {
                    if (Properties.Resources.ViewEvaluationPointsSettings.Equals(property.Metadata[Metadata.Group]))
                    {
                        yield return AstraSW.Common.PropertyDefinitions.Helper.SubProperty(MaterialProperty, property);
                    }
                }

                yield return IsoValuesProperty;
            }
        }
        #endregion

        #endregion

        #region Interface IEvaluatedPointValue

        #region DefaultIsoValues
        public abstract double[] DefaultIsoValues { get; }
        #endregion

        #region Name
        public abstract string Name { get; }
        #endregion

        #region Property
        public abstract DynamicProperty Property { get; }
        #endregion

        #region GetDefaultDesiredValue
        public abstract double GetDefaultDesiredValue(IEvaluatedPointsGroup group);
        #endregion

        #region Update
        /// <summary>
        /// Clear is called with clearDesiredValue false, so the group's computed value, min, mid
        /// and max values and each child's value are removed but a desired value set earlier
        /// survives. Only then does the subclass recompute; async is passed straight through to
        /// DoUpdate.
        /// </summary>
        public void Update(IEvaluatedPointsGroup group, bool async)
        {
            Clear(group, false);
            DoUpdate(group, async);
        }
        #endregion

        #region SetDesiredValue
        /// <summary>
        /// These values live on the group and not on this object, so one EvaluatedPointValue can
        /// serve many groups, each keeping its own desired, min, mid and max numbers.
        /// </summary>
        public void SetDesiredValue(IEvaluatedPointsGroup group, double value)
        {
            group.SetValue(DesiredValueProperty, value, false);
        }
        #endregion

        #region GetDesiredValue
        public double GetDesiredValue(IEvaluatedPointsGroup group)
        {
            return group.Value<double>(DesiredValueProperty);
        }
        #endregion

        #region SetMinValue
        public void SetMinValue(IEvaluatedPointsGroup group, double value)
        {
            group.SetValue(MinValueProperty, value, false);
        }
        #endregion

        #region GetMinValue
        public double GetMinValue(IEvaluatedPointsGroup group)
        {
            return group.Value<double>(MinValueProperty);
        }
        #endregion

        #region SetMaxValue
        public void SetMaxValue(IEvaluatedPointsGroup group, double value)
        {
            group.SetValue(MaxValueProperty, value, false);
        }
        #endregion

        #region GetMaxValue
        public double GetMaxValue(IEvaluatedPointsGroup group)
        {
            return group.Value<double>(MaxValueProperty);
        }
        #endregion

        #region SetMidValue
        public void SetMidValue(IEvaluatedPointsGroup group, double value)
        {
            group.SetValue(MidValueProperty, value, false);
        }
        #endregion

        #region GetMidValue
        public double GetMidValue(IEvaluatedPointsGroup group)
        {
            return group.Value<double>(MidValueProperty);
        }
        #endregion

        #region Clear
        /// <summary>
        /// Property is read once, so the group and all of its children are cleared under the same
        /// key. Min, mid and max are always removed; the desired value is removed only when
        /// clearDesiredValue is true.
        /// </summary>
        public virtual void Clear(IEvaluatedPointsGroup group, bool clearDesiredValue)
        {
            var property = Property;
            group.ClearValue(property, false);
            if (clearDesiredValue)
            {
                group.ClearValue(DesiredValueProperty, false);
            }
            group.ClearValue(MinValueProperty, false);
            group.ClearValue(MidValueProperty, false);
            group.ClearValue(MaxValueProperty, false);

            // Each child must implement IHaveDynamicProperties, or the explicit cast throws
            // InvalidCastException partway through the loop.
            foreach (ISceneNode<Vector3> node in group.Children)
            {
                ((IHaveDynamicProperties)node).ClearValue(property, false);
            }
        }
        #endregion

        #endregion

        #region Protected properties

        #region DesiredValueProperty
        protected abstract DynamicProperty DesiredValueProperty { get; }
        #endregion

        #region MinValueProperty
        protected abstract DynamicProperty MinValueProperty { get; }
        #endregion

        #region MidValueProperty
        protected abstract DynamicProperty MidValueProperty { get; }
        #endregion

        #region MaxValueProperty
        protected abstract DynamicProperty MaxValueProperty { get; }
        #endregion

        #endregion

        #region Protected methods

        #region DoUpdate
        protected abstract void DoUpdate(IEvaluatedPointsGroup group, bool async);
        #endregion

        #region DoClone
        /// <summary>
        /// Swaps in results from CloneOrDefault for the iso value list and the material, then
        /// registers those objects on the clone, so the clone registers its own list and material
        /// rather than the original's.
        /// </summary>
        protected override object DoClone()
        {
            EvaluatedPointValue clone = base.DoClone() as EvaluatedPointValue;

            clone._isoValues = AstraSW.Common.Helper.CloneOrDefault(_isoValues, null);
            clone._material = AstraSW.Common.Helper.CloneOrDefault(_material, null);
            clone.RegisterSubChange(true, clone._material, "Material");
            clone.RegisterSubChanged(true, clone._isoValues, "IsoValues");

            return clone;
        }
        #endregion

        #endregion

        #region Private members

        #region _id
        private string _id;
        #endregion

        #region _material
        private EvaluatedPointValueMaterial _material = null;
        #endregion

        #region _needsUpdate
        private bool _needsUpdate = false;
        #endregion

        #region _isoValues
        private NotifyChangeList<double> _isoValues;
        #endregion

        #endregion

        #region Serialization
        /// <summary>
        /// Id and Material are written as elements. Iso values are written as an attribute only
        /// when the list has entries, deduplicated and sorted ascending; for example, a list
        /// holding 5, 2, 5 is written as 2, 5.
        /// </summary>
        public virtual void Serialize(ISerializationData data)
        {
            data.Add(Id, "Id", SerializationType.Element);
            data.Add(Material, "Material", SerializationType.Element);
            if (_isoValues.Count > 0)
            {
                data.AddArray(_isoValues.Distinct().OrderBy(v => v).ToArray(), "IsoValues", true, SerializationType.Attribute);
            }
        }

        /// <summary>
        /// Subclasses supply CreateObject to build the concrete value; FillProperties then restores
        /// the fields this base class owns.
        /// </summary>
        public abstract class Activator : IObjectActivator
        {
            #region Interface IActivator
            public abstract object CreateObject(IDeserializationData data);

            public bool CanFillProperties { get { return true; } }
            #endregion
            
            /// <summary>
            /// item must be an EvaluatedPointValue, since the as cast yields null otherwise and the
            /// first assignment would throw. The material is registered here just as DoClone does.
            /// Iso values are added to the list the constructor created, so when the attribute is
            /// absent the list stays as it was.
            /// </summary>
            public virtual void FillProperties(IDeserializationData data, object item)
            {
                var pointValue = item as EvaluatedPointValue;
                pointValue._id = data.GetPropertyValue("Id") as String;
                pointValue._material = data.GetPropertyValue<EvaluatedPointValueMaterial>("Material", null);
                pointValue.RegisterSubChange(true, pointValue._material, "Material");

                var values = data.GetPropertyValue<IEnumerable<double>>("IsoValues", null);
                if (values != null)
                    pointValue._isoValues.Add(values);
            }
        }
        #endregion
    }
}
