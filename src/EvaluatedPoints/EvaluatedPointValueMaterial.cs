/*
 * Bundles the materials used to draw evaluated points: a point material, Less, Equal and Greater
 * text materials, Less, Equal and Greater isoline materials, and optional materials for the
 * selected and highlighted states. Each setter counts only a different reference as a change.
 * CreateInitialized builds an instance with blue, green and red defaults and sets view flags on
 * it. Serialize and the nested Activator round-trip all nine materials by name, and both DoClone
 * and the Activator end with RegisterSubChanges, so the nine sub-materials are registered on the
 * resulting object.
 */
using System;
using System.ComponentModel;

using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;

using AstraSW.Math;

using AstraSW.Modelling.Scene.Materials;

using AstraSW.Math.LinearAlgebra;

namespace BuildingDesign.EvaluatedPoints
{
    public class EvaluatedPointValueMaterial : DynamicProperties, IMaterial<Vector3>
    {
        /// <summary>
        /// The name comes from a resource string and is the same for every instance.
        /// </summary>
        public string Name { get { return Properties.Resources.EvaluatedPointsGroup; } }
        public string Description { get { return String.Empty; } }

        #region Selected state
        /// <summary>
        /// A change is judged by reference, not by equality: assigning a different instance with
        /// identical settings still counts as a change, while assigning the same instance again
        /// does not. The same rule holds for all nine material setters. This state may hold the
        /// material itself, a case DoClone handles separately.
        /// </summary>
        public IMaterial<Vector3> SelectedState
        {
            get { return _selectedStateMaterial; }
            set
            {
                SetValue("SelectedState", !object.ReferenceEquals(_selectedStateMaterial, value), value, _selectedStateMaterial, () => _selectedStateMaterial = value, true);
            }
        }
        #endregion

        #region Highlighted state
        /// <summary>
        /// Like SelectedState, this may reference the material itself; DoClone then points the
        /// copy's state at the copy.
        /// </summary>
        public IMaterial<Vector3> HighlightedState
        {
            
            get { return _highlightedStateMaterial; }
            set
            {
                SetValue("HighlightedState", !object.ReferenceEquals(_highlightedStateMaterial, value), value, _highlightedStateMaterial, () => _highlightedStateMaterial = value, true);
            }
        }
        #endregion

        #region Point material
        public PointMaterial<Vector3> PointMaterial
        {
            get { return _pointMaterial; }
            set
            {
                SetValue("PointMaterial", !object.ReferenceEquals(_pointMaterial, value), value, _pointMaterial, () => _pointMaterial = value, true);
            }
        }
        #endregion

        #region Less text material
        /// <summary>
        /// The text materials come as a set of three; CreateInitialized gives Less, Greater and
        /// Equal blue, red and green defaults respectively.
        /// </summary>
        public TextMaterial<Vector3> LessTextMaterial
        {
            get { return _lessTextMaterial; }
            set
            {
                SetValue("LessTextMaterial", !object.ReferenceEquals(_lessTextMaterial, value), value, _lessTextMaterial, () => _lessTextMaterial = value, true);
            }
        }
        #endregion

        #region Greater text material
        public TextMaterial<Vector3> GreaterTextMaterial
        {
            get { return _greaterTextMaterial; }
            set
            {
                SetValue("GreaterTextMaterial", !object.ReferenceEquals(_greaterTextMaterial, value), value, _greaterTextMaterial, () => _greaterTextMaterial = value, true);
            }
        }
        #endregion

        #region Equal text material
        public TextMaterial<Vector3> EqualTextMaterial
        {
            get { return _equalTextMaterial; }
            set
            {
                SetValue("EqualTextMaterial", !object.ReferenceEquals(_equalTextMaterial, value), value, _equalTextMaterial, () => _equalTextMaterial = value, true);
            }
        }
        #endregion

        #region Less isolines material
        /// <summary>
        /// The isoline materials mirror the text ones: by default blue for Less, green for Equal
        /// and red for Greater.
        /// </summary>
        public CurveMaterial<Vector3> LessIsolinesMaterial
        {
            get { return _lessIsolinesMaterial; }
            set
            {
                SetValue("LessIsolinesMaterial", !object.ReferenceEquals(_lessIsolinesMaterial, value), value, _lessIsolinesMaterial, () => _lessIsolinesMaterial = value, true);
            }
        }
        #endregion

        #region Greater isolines material
        public CurveMaterial<Vector3> GreaterIsolinesMaterial
        {
            get { return _greaterIsolinesMaterial; }
            set
            {
                SetValue("GreaterIsolinesMaterial", !object.ReferenceEquals(_greaterIsolinesMaterial, value), value, _greaterIsolinesMaterial, () => _greaterIsolinesMaterial = value, true);
            }
        }
        #endregion

        #region Equal isolines material
        public CurveMaterial<Vector3> EqualIsolinesMaterial
        {
            get { return _equalIsolinesMaterial; }
            set
            {
                SetValue("EqualIsolinesMaterial", !object.ReferenceEquals(_equalIsolinesMaterial, value), value, _equalIsolinesMaterial, () => _equalIsolinesMaterial = value, true);
            }
        }
        #endregion

        /// <summary>
        /// Base dynamic properties are written first, then each material as an element under the
        /// name the Activator reads back. The two state materials are written from their fields,
        /// which hold the same values their getters return.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.Add(_highlightedStateMaterial, "HighlightedState", SerializationType.Element);
            data.Add(_selectedStateMaterial, "SelectedState", SerializationType.Element);
            data.Add(PointMaterial, "PointMaterial", SerializationType.Element);
            data.Add(LessTextMaterial, "LessTextMaterial", SerializationType.Element);
            data.Add(GreaterTextMaterial, "GreaterTextMaterial", SerializationType.Element);
            data.Add(EqualTextMaterial, "EqualTextMaterial", SerializationType.Element);
            data.Add(LessIsolinesMaterial, "LessIsolinesMaterial", SerializationType.Element);
            data.Add(GreaterIsolinesMaterial, "GreaterIsolinesMaterial", SerializationType.Element);
            data.Add(EqualIsolinesMaterial, "EqualIsolinesMaterial", SerializationType.Element);
        }

        #region Private methods and members

        /// <summary>
        /// All nine fields start as null. CreateInitialized fills seven of them and leaves the
        /// selected and highlighted states null.
        /// </summary>
        private PointMaterial<Vector3> _pointMaterial = null;
        private TextMaterial<Vector3> _lessTextMaterial = null;
        private TextMaterial<Vector3> _greaterTextMaterial = null;
        private TextMaterial<Vector3> _equalTextMaterial = null;
        private CurveMaterial<Vector3> _lessIsolinesMaterial = null;
        private CurveMaterial<Vector3> _greaterIsolinesMaterial = null;
        private CurveMaterial<Vector3> _equalIsolinesMaterial = null;
        private IMaterial<Vector3> _highlightedStateMaterial = null;
        private IMaterial<Vector3> _selectedStateMaterial = null;

        /// <summary>
        /// The object initializer assigns through the property setters. Afterwards the view helpers
        /// turn point and isoline display on and turn value and name display off.
        /// </summary>
        public static EvaluatedPointValueMaterial CreateInitialized()
        {
            EvaluatedPointValueMaterial material = new EvaluatedPointValueMaterial()
            {
                LessTextMaterial    = Project.Helper.DefaultBlueTextMaterial,
                EqualTextMaterial   = Project.Helper.DefaultGreenTextMaterial,
                GreaterTextMaterial = Project.Helper.DefaultRedTextMaterial,
                PointMaterial       = Project.Helper.DefaultPointMaterial,
                LessIsolinesMaterial    = Project.Helper.DefaultBlueWireMaterial,
                EqualIsolinesMaterial   = Project.Helper.DefaultGreenWireMaterial,
                GreaterIsolinesMaterial = Project.Helper.DefaultRedWireMaterial,
            };

            BuildingDesign.Helper.SetViewEvaluationPoints(material, true);
            BuildingDesign.Helper.SetViewEvaluationPointsValues(material, false);
            BuildingDesign.Helper.SetViewIsoLines(material, true);
            BuildingDesign.Helper.SetViewNames(material, false);

            return material;
        }

        /// <summary>
        /// Copies the seven plain sub-materials through CloneOrDefault. For the two state
        /// materials, a reference to this object is redirected to the clone, so a copy that uses
        /// itself as its selected or highlighted look keeps doing so instead of pointing back at
        /// the original; any other state material is cloned like the rest. RegisterSubChanges runs
        /// last, once every field holds its final value.
        /// </summary>
        protected override object DoClone()
        {
            EvaluatedPointValueMaterial clone = base.DoClone() as EvaluatedPointValueMaterial;

            clone._pointMaterial = AstraSW.Common.Helper.CloneOrDefault(_pointMaterial, null);
            clone._lessTextMaterial = AstraSW.Common.Helper.CloneOrDefault(_lessTextMaterial, null);
            clone._equalTextMaterial = AstraSW.Common.Helper.CloneOrDefault(_equalTextMaterial, null);
            clone._greaterTextMaterial = AstraSW.Common.Helper.CloneOrDefault(_greaterTextMaterial, null);
            clone._lessIsolinesMaterial = AstraSW.Common.Helper.CloneOrDefault(_lessIsolinesMaterial, null);
            clone._equalIsolinesMaterial = AstraSW.Common.Helper.CloneOrDefault(_equalIsolinesMaterial, null);
            clone._greaterIsolinesMaterial = AstraSW.Common.Helper.CloneOrDefault(_greaterIsolinesMaterial, null);

            if (object.ReferenceEquals(this, _highlightedStateMaterial))
            {
                clone._highlightedStateMaterial = clone;
            }
            else
            {
                clone._highlightedStateMaterial = AstraSW.Common.Helper.CloneOrDefault(_highlightedStateMaterial, null);
            }
            if (object.ReferenceEquals(this, _selectedStateMaterial))
            {
                clone._selectedStateMaterial = clone;
            }
            else
            {
                clone._selectedStateMaterial = AstraSW.Common.Helper.CloneOrDefault(_selectedStateMaterial, null);
            }

            clone.RegisterSubChanges();

            return clone;
        }

        /// <summary>
        /// Registers each of the nine sub-materials under its property name, reading them through
        /// the getters. It is called after the fields have been set directly, by DoClone and by the
        /// Activator.
        /// </summary>
        private void RegisterSubChanges()
        {
            RegisterSubChange(true, SelectedState, "SelectedState");
            RegisterSubChange(true, HighlightedState, "HighlightedState");
            RegisterSubChange(true, PointMaterial, "PointMaterial");
            RegisterSubChange(true, LessTextMaterial, "LessTextMaterial");
            RegisterSubChange(true, GreaterTextMaterial, "GreaterTextMaterial");
            RegisterSubChange(true, EqualTextMaterial, "EqualTextMaterial");
            RegisterSubChange(true, LessIsolinesMaterial, "LessIsolinesMaterial");
            RegisterSubChange(true, GreaterIsolinesMaterial, "GreaterIsolinesMaterial");
            RegisterSubChange(true, EqualIsolinesMaterial, "EqualIsolinesMaterial");
        }
        #endregion

        #region Serialization Activator
        /// <summary>
        /// Declared with new to hide the base activator type. CreateObject returns an empty
        /// material, and FillProperties lets the base restore the dynamic properties before reading
        /// the nine materials.
        /// </summary>
        public new class Activator : DynamicProperties.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new EvaluatedPointValueMaterial();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                var material = item as EvaluatedPointValueMaterial;

                // Each value is read by the name Serialize wrote and cast with as, so a missing or
                // wrongly typed entry leaves that field null instead of throwing. The fields are
                // set directly, bypassing the setters, and RegisterSubChanges then registers them
                // all at once.
                material._highlightedStateMaterial = data.GetPropertyValue("HighlightedState") as IMaterial<Vector3>;
                material._selectedStateMaterial = data.GetPropertyValue("SelectedState") as IMaterial<Vector3>;

                material._pointMaterial = data.GetPropertyValue("PointMaterial") as PointMaterial<Vector3>;
                material._lessTextMaterial = data.GetPropertyValue("LessTextMaterial") as TextMaterial<Vector3>;
                material._greaterTextMaterial = data.GetPropertyValue("GreaterTextMaterial") as TextMaterial<Vector3>;
                material._equalTextMaterial = data.GetPropertyValue("EqualTextMaterial") as TextMaterial<Vector3>;
                material._lessIsolinesMaterial = data.GetPropertyValue("LessIsolinesMaterial") as CurveMaterial<Vector3>;
                material._greaterIsolinesMaterial = data.GetPropertyValue("GreaterIsolinesMaterial") as CurveMaterial<Vector3>;
                material._equalIsolinesMaterial = data.GetPropertyValue("EqualIsolinesMaterial") as CurveMaterial<Vector3>;

                material.RegisterSubChanges();
            }
        }
        #endregion
    }
}
