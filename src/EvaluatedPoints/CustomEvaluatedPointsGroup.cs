using System;
using System.Collections.Generic;
using AstraSW.Common;
using AstraSW.Common.XML;
using AstraSW.Common.Factories;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;
using BuildingDesign.Project;
using BuildingDesign.Properties;
using System.Linq;

namespace BuildingDesign.EvaluatedPoints
{
    /// <summary>
    /// The <see cref="IEvaluatedPointsGroup"/> which allows to define
    /// an <see cref="IEvaluatedPointValue"/> for all children and also
    /// allows to create custom evaluated points which have specific
    /// values.
    /// </summary>
    public class CustomEvaluatedPointsGroup : SceneNode<Vector3>, IEvaluatedPointsGroup
    {
        /// <summary>
        /// Only allow creation through <see cref="CreateInitialized"/>.
        /// </summary>
        private CustomEvaluatedPointsGroup()
        {
        }

        #region IEvaluatedPointsGroup

        ///<inheritdoc/>
        public IEnumerable<EvaluatedPoint> EvaluatedPoints
        {
            get
            {
                // Only children with the "EvaluatedPoint" semantic that are of type EvaluatedPoint
                // are counted.
                return this.FindSemanticChildren("EvaluatedPoint").OfType<EvaluatedPoint>();
            }
        }

        /// <summary>
        /// The value that should be evaluated for the children, 
        /// if not overidden by individual children.
        /// </summary>
        public IEvaluatedPointValue ObservedValue
        {
            get
            {
                return _observedValue;
            }
            set
            {
                // Null is refused here. Deserialization can still set null when the value is
                // missing.
                ValidationHelper.ValidateNonNullArgument(value, "ObservedValue");
                // The trailing true is also passed for this property only. It is not for
                // AutoUpdate.
                SetValue
                (
                    "ObservedValue",
                    value != _observedValue,
                    value,
                    _observedValue,
                    () => _observedValue = value,
                    true
                );
            }
        }

        /// <summary>
        /// When <b>true</b>, the children are evaluated as soon
        /// as they re-positioned or the ObservedValue property changes.
        /// Otherwise children are only evaluated when explicitly triggered
        /// or manipulated by a manipulator.
        /// </summary>
        public Boolean AutoUpdate
        {
            get { return _autoUpdate; }
            set
            {
                SetValue
                    (
                        "AutoUpdate",
                        value != _autoUpdate,
                        value,
                        _autoUpdate,
                        () => _autoUpdate = value
                    );
            }
        }

        #endregion

        public static CustomEvaluatedPointsGroup CreateInitialized()
        {
            CustomEvaluatedPointsGroup result = new CustomEvaluatedPointsGroup();

            result.SetSemantic("EvaluatedPointsGroup");
            result.Name = Resources.NewEvaluatedPointsGroup;
            result.Layer = Project.Helper.EvaluatedPointsLayer;

            // The first available value factory supplies the default, so that list must not be
            // empty.
            result.ObservedValue = Helper.AvailablePointsValueFactories.First().CreateObject();

            return result;
        }

        #region ISerializable

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType<Boolean>(AutoUpdate, "AutoUpdate");
            data.Add(ObservedValue, "ObservedValue", SerializationType.Element);
        }

        #endregion

        protected override void DoOnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.DoOnPropertyChanged(e);

            Helper.DoOnPropertyChanged(this, e);
        }

        protected override object DoClone()
        {
            CustomEvaluatedPointsGroup result = (base.DoClone() as CustomEvaluatedPointsGroup);

            // The clone gets its own observed value and registers for its changes, so editing the
            // clone's value does not touch the original.
            result._observedValue = _observedValue.CloneOrDefault<IEvaluatedPointValue>();
            result.RegisterSubChange(true, result._observedValue, "ObservedValue");

            return result;
        }

        private IEvaluatedPointValue _observedValue;

        private Boolean _autoUpdate;

        #region Serialization

        /// <summary>
        /// The <see cref="Activator"/> for
        /// the <see cref="CustomEvaluatedPointsGroup"/>.
        /// </summary>
        public new class Activator : SceneNode<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new CustomEvaluatedPointsGroup();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                CustomEvaluatedPointsGroup group = item as CustomEvaluatedPointsGroup;
                // A missing AutoUpdate reads as false, and a missing ObservedValue reads as null.
                group._autoUpdate = data.GetPropertyValue<Boolean>("AutoUpdate", false);
                group._observedValue = data.GetPropertyValue<IEvaluatedPointValue>("ObservedValue", null);
                // The observed value is registered after filling, as in DoClone, so changes inside
                // it are reported by the group.
                group.RegisterSubChange(true, group._observedValue, "ObservedValue");
            }
        }

        #endregion
    }
}
