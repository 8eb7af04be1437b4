/*
 * Draws the marker for one evaluated point, using the point material from its group's observed
 * value. The final material is cached in ActualMaterial and recomputed lazily after highlight,
 * selection or material changes. Group notifications update the material or trigger geometry
 * rebuilds.
 */
using System;
using System.ComponentModel;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Scene.Views;
using BuildingDesign.EvaluatedPoints;

namespace BuildingDesign.Views
{
	public class EvaluationPointView : SceneNodeViewBase<Vector3>
	{
		IEvaluatedPointsGroup _group;
		PointMaterial<Vector3> _material;
		PointMaterial<Vector3> _actualMaterial;

		public EvaluationPointView(EvaluatedPoint pointNode, IEvaluatedPointsGroup group, ISceneNodeViewer<Vector3> sceneNodeViewer, ISceneViewer<Vector3> sceneViewer)
			: base(pointNode, sceneNodeViewer, sceneViewer)
		{
			Group = group;
			UpdateMaterial();
		}

		public override bool IsEnabled
		{
			get
			{
				return base.IsEnabled && Group.ObservedValue?.Material != null && Helper.ViewEvaluationPoints(Group.ObservedValue.Material);
			}
		}

		/// <summary>
		/// Swapping the group moves the PropertyChanged subscription, and setting null only
		/// unsubscribes, which is what Dispose relies on.
		/// </summary>
		public IEvaluatedPointsGroup Group
		{
			get
			{
				return _group;
			}
			set
			{
				if (_group == value)
				{
					return;
				}
				if (_group != null)
				{
					_group.PropertyChanged -= GroupPropertyChanged;
				}
				_group = value;
				if (_group != null)
				{
					_group.PropertyChanged += GroupPropertyChanged;
				}
			}
		}

		public PointMaterial<Vector3> Material
		{
			get
			{
				return _material;
			}
			set
			{
				if (value == _material)
				{
					return;
				}
				_material = value;
				InvalidateActualMaterial();
			}
		}

		public PointMaterial<Vector3> ActualMaterial
		{
			// When the cache has been cleared, it is rebuilt from Material and the geometry views
			// are invalidated so they pick up the new material.
			get
			{
				if (_actualMaterial == null)
				{
					_actualMaterial = this.GetActualMaterial(Material);
					InvalidateGeometryViews(false);
				}
				return _actualMaterial;
			}
			// Setting null is the invalidation path; setting the value it already holds does
			// nothing, not even a redraw.
			private set
			{
				if (value == _actualMaterial)
				{
					return;
				}
				_actualMaterial = value;
				InvalidateGeometryViews(false);
				SceneViewer.ForceRedraw();
			}
		}

		public override void Dispose()
		{
			Group = null;
			base.Dispose();
		}

		protected override void OnIsHighlightedChanged()
		{
			base.OnIsHighlightedChanged();
			InvalidateActualMaterial();
		}

		protected override void OnIsSelectedChanged()
		{
			base.OnIsSelectedChanged();
			InvalidateActualMaterial();
		}

		void GroupPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var propertyName = e.PropertyName;
			if (propertyName.Equals("ObservedValue") || propertyName.Equals("ObservedValue.Material") || propertyName.Equals("ObservedValue.Material.PointMaterial"))
			{
				UpdateMaterial();
				return;
			}
			if (propertyName.Equals("ObservedValue.Material.ViewEvaluationPoints"))
			{
				// Geometry views are recreated only when the points are now visible; otherwise a
				// redraw just hides them.
				if (IsEnabled)
				{
					NeedsRecreateGeometryViews = true;
				}
				SceneViewer.ForceRedraw();
			}
		}

		void UpdateMaterial()
		{
			// If any link in the chain is null, the current material is kept.
			if (Group.ObservedValue != null && Group.ObservedValue.Material != null && Group.ObservedValue.Material.PointMaterial != null)
			{
				Material = Group.ObservedValue.Material.PointMaterial;
			}
		}

		void InvalidateActualMaterial()
		{
			ActualMaterial = null;
		}

	}
}
