/*
 * Shows the observed value of one evaluated point as text. The text material is picked by
 * comparing the value with the group's desired value: less, greater or equal. The group's property
 * notifications and the point's own notifications decide when the text is rebuilt and the scene
 * redrawn.
 */
using System;
using System.ComponentModel;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Properties;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.D3.Materials;
using AstraSW.Modelling.Sharpdx.Scene.Views;
using AstraSW.Modelling.Sharpdx.Views.Texts;
using BuildingDesign.EvaluatedPoints;

namespace BuildingDesign.Views
{
	public class EvaluationPointValueView :NodeTextPropertyView<Vector3>
	{
		EvaluatedPoint _point;
		IEvaluatedPointsGroup _group;

		/// <summary>
		/// The initial material is the equal-text material, or null when no material is given.
		/// </summary>
		public EvaluationPointValueView(IEvaluatedPointsGroup group, EvaluatedPoint point, ISceneNodeViewer<Vector3> sceneNodeViewer, ISceneViewer<Vector3> sceneViewer, EvaluatedPointValueMaterial material)
			: base(point, sceneNodeViewer, sceneViewer, material?.EqualTextMaterial)
		{
			_point = point;
			_group = group;
			// Subscribing here must be matched by the removal in Dispose.
			_group.PropertyChanged += OnGroupPropertyChanged;
		}

		public override bool IsEnabled
		{
			get
			{
				return base.IsEnabled && _group.ObservedValue?.Material != null && Helper.ViewEvaluationPointsValues(_group.ObservedValue.Material);
			}
		}

		public override void Dispose()
		{
			_group.PropertyChanged -= OnGroupPropertyChanged;
			base.Dispose();
		}

		protected override void OnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnSceneNodePropertyChanged(sender, e);

			var propertyName = e.PropertyName;
			// A change to the point's property currently observed by the group, or to a min, max
			// or desired value, rebuilds the text.
			if (_group.ObservedValue != null && _group.ObservedValue.Property.Name.Equals(propertyName))
			{
				InvalidateText();
				return;
			}

			if (propertyName.EndsWith("MinValue") || propertyName.EndsWith("MaxValue") || propertyName.EndsWith("DesiredValue"))
			{
				InvalidateText();
			}
		}

		protected override string TextValue
		{
			get
			{
				if (_group.ObservedValue == null)
				{
					return String.Empty;
				}
				// Text is empty when nothing is observed or the point has no value for the
				// observed property; otherwise the material is updated before the point's text is
				// returned.
				var value = _point.DP[_group.ObservedValue.Property];
				if (value == null)
				{
					return String.Empty;
				}
				SetMaterial(value);
				return _point.TextValue();
			}
		}

		void SetMaterial(object value)
		{
			try
			{
				var val = Convert.ToDouble(value);
				if (_group.ObservedValue == null || _group.ObservedValue.Material == null)
				{
					return;
				}
				var desiredValue = _group.ObservedValue.GetDesiredValue(_group);
				var material = _group.ObservedValue.Material;
				// For example, value 3 with desired 5 selects LessTextMaterial. If the desired
				// value is NaN, both comparisons fail and the equal material is used.
				if (val < desiredValue)
				{
					Material = material.LessTextMaterial;
					return;
				}
				if (val > desiredValue)
				{
					Material = material.GreaterTextMaterial;
					return;
				}
				Material = material.EqualTextMaterial;
			}
			catch
			{
			}
		}

		void OnGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var propertyName = e.PropertyName;
			if (propertyName.Equals("ObservedValue") || propertyName.Equals("ObservedValue.Material.ViewEvaluationPointsValues"))
			{
				// The text is refreshed only while the view is enabled, but a redraw is always
				// forced so that turning the display off also takes effect.
				if (IsEnabled)
				{
					InvalidateText();
				}
				SceneViewer.ForceRedraw();
				return;
			}
			if (propertyName.Equals("DesiredValue"))
			{
				if (IsEnabled)
				{
					InvalidateText();
				}
				SceneViewer.ForceRedraw();
			}
		}
	}
}
