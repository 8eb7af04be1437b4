/*
 * Builds isolines for a group of evaluated points: the triangulated mesh of the point positions is
 * contoured at a set of iso values. CreateTriangleMesh cuts holes where points are disabled. When
 * the group has a surface, it also drops the points onto that surface and removes triangles that
 * cross its border. UpdateIsoValues picks which levels to draw from the group's observed value and
 * the displayed-values mode, using GetIsoValues and LogRound. Property-change notifications from
 * the group either rebuild the geometry or recompute the levels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AstraSW.Common.Collections;
using AstraSW.Math;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Modelling.Primitives;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Predicates;
using AstraSW.Modelling.Scene.Properties;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.D3.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.D3.Views;
using BuildingDesign.EvaluatedPoints;
using BuildingDesign.Viewers;

namespace BuildingDesign.Views
{
	public class EvaluationPointIsolinesView : NodesToIsolinesView
	{
		/// <summary>
		/// Selects which levels UpdateIsoValues keeps: only the desired value (Good), levels above
		/// it (Above) or levels below it (Below).
		/// </summary>
		EvaluationPointIsolinesViewer.DisplayedValues _displayedValues;

		public EvaluationPointIsolinesView(IEvaluatedPointsGroup group, IMaterial<Vector3> material, Func<ISceneNode<Vector3>, double> valueGetter, Predicate<ISceneNode<Vector3>> childPredicate, EvaluationPointIsolinesViewer.DisplayedValues dispValues, ISceneNodeViewer<Vector3> sceneNodeViewer, ISceneViewer<Vector3> sceneViewer)
			: base(group, material, valueGetter, childPredicate, null, sceneNodeViewer, sceneViewer)
		{
			// Must be assigned before UpdateIsoValues, because that method switches on it and
			// throws for any mode it does not handle.
			_displayedValues = dispValues;
			UpdateIsoValues();
		}

		public override bool IsEnabled
		{
			get
			{
				return base.IsEnabled && Helper.ViewIsoLines((SceneNode as IEvaluatedPointsGroup).ObservedValue.Material);
			}
		}

		protected override void OnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnSceneNodePropertyChanged(sender, e);

			var propertyName = e.PropertyName;
			if (String.IsNullOrEmpty(propertyName))
			{
				return;
			}

			// The branches are exclusive. Toggling isoline display and changes to children rebuild
			// the geometry, while min, max, desired or iso-value changes only recompute the
			// levels.
			if (propertyName.Equals("ObservedValue.Material.ViewIsoLines"))
			{
				InvalidateGeometry();
			}
			else if (propertyName.StartsWith("Children"))
			{
				InvalidateGeometry();
			}
			else 
			if(propertyName.EndsWith("MinValue")
			   || propertyName.EndsWith("MaxValue")
			   || propertyName.EndsWith("DesiredValue")
			   || propertyName.Contains("IsoValues"))
			{
				UpdateIsoValues();
			}
		}

		protected override TriangleMesh CreateTriangleMesh(List<Vector3> points)
		{
			var group = SceneNode as GridEvaluatedPointsGroup;
			// Indices at or beyond this count belong to the disabled points appended below, which
			// is how their triangles are recognised afterwards.
			var sourcePointsStartCount = points.Count;
			if (group != null)
			{
				// Each disabled point is added as an extra vertex at its transformed origin, so
				// the triangulation leaves a gap around it instead of bridging across it.
				foreach(var point in group.EvaluatedPoints.Where(p => !p.IsEnabled))
				{
					var pos = Vector3.Zero;
					if (point.Transformation != null)
					{
						point.Transformation.TransformPoint(ref pos);
					}
					points.Add(pos);
				}
			}
			var triangleMesh = base.CreateTriangleMesh(points);
			// Walks backwards so that RemoveChild(i) cannot shift triangles that have not been
			// visited yet; any triangle touching an appended vertex is removed.
			for (var i = triangleMesh.ChildrenIndexes.Count - 1; i >= 0; i--)
			{
				var index = triangleMesh.ChildrenIndexes[i];
				if (index.Index1 >= sourcePointsStartCount || index.Index2 >= sourcePointsStartCount ||
				    index.Index3 >= sourcePointsStartCount)
				{
					triangleMesh.RemoveChild(i);
				}
			}
			// Drops the appended vertices so the mesh again holds only the caller's points.
			for (var i = triangleMesh.Points.Count - 1; i >= sourcePointsStartCount; i--)
			{
				triangleMesh.Points.RemoveAt(i);
			}
			// Without a grid group or surface geometry, the mesh with its holes is the final
			// result.
			if (group == null || group.SurfaceNode == null || group.SurfaceNode.Geometry == null)
			{
				return triangleMesh;
			}
			// Each triangle is moved into the surface's local space by applying the group
			// transform and then the inverse surface transform, before being projected.
			for (var i = triangleMesh.ChildrenIndexes.Count - 1; i >= 0; i--)
			{
				var triangle = triangleMesh[i];
				if (group.Transformation != null)
				{
					triangle.Transform(group.Transformation);
				}
				if (group.SurfaceNode.Transformation != null)
				{
					triangle.Transform(group.SurfaceNode.Transformation.Inverse);
				}
				bool pointHasIntersection = true;
				for (var j = 0; j < 3; j++)
				{
					// Casts a line through the vertex along Vector3.E2 and moves the vertex to the
					// first intersection found, using a tolerance of 1e-6.
					var line = new Line((Vector3)triangle.Points[j], Vector3.E2);
					var intersections = group.SurfaceNode.Geometry.IntersectionPoints(line, 0.000001);
					// If any vertex misses the surface, projection stops and the triangle is kept
					// without the border test.
					if (!intersections.Any())
					{
						pointHasIntersection = false;
						break;
					}
					//Vertex point on surface, assign directly to triangle mesh
					switch (j)
					{
						case 0:
							triangle.Point1 = intersections.First().Point;
							break;
						case 1:
							triangle.Point2 = intersections.First().Point;
							break;
						default:
							triangle.Point3 = intersections.First().Point;
							break;
					}
				}
				// A projected triangle is removed as soon as one of its three edges meets any
				// border curve within 1e-4.
				if (pointHasIntersection)
				{
					var segments = triangle.Segments;
					foreach (var s in segments)
					{
						var border = (group.SurfaceNode.Geometry as IGeometryWithBorder<ICurve<Vector3>, Vector3>).Border;
						pointHasIntersection = false;
						foreach (var curve in border)
						{
							if (curve.Intersects(s, 0.0001))
							{
								triangleMesh.RemoveChild(i);
								pointHasIntersection = true;
								break;
							}
						}
						if (pointHasIntersection)
						{
							break;
						}
					}
				}
			}
			return triangleMesh;
		}

		/// <summary>
		/// For example, with desired value 5 and levels [2, 4, 6, 8], Above keeps [6, 8], Below
		/// keeps [2, 4] and Good draws only [5].
		/// </summary>
		void UpdateIsoValues()
		{
			var group = SceneNode as IEvaluatedPointsGroup;
			var minValue = group.ObservedValue.GetMinValue(group);
			var maxValue = group.ObservedValue.GetMaxValue(group);
			var desiredValue = group.ObservedValue.GetDesiredValue(group);
			switch (_displayedValues)
			{
				case EvaluationPointIsolinesViewer.DisplayedValues.Good:
					// With no desired value, Good and Below return early and leave the previous
					// IsoValues in place, while Above falls back to every level.
					if (Double.IsNaN(desiredValue))
					{
						return;
					}
					IsoValues = new[] {desiredValue};
					break;
				case EvaluationPointIsolinesViewer.DisplayedValues.Above:
					if (Double.IsNaN(desiredValue))
					{
						IsoValues = GetIsoValues(minValue, maxValue);
					}
					else
					{
						var values = GetIsoValues(minValue, maxValue);
						IsoValues = values != null ? values.Where(v => v > desiredValue).ToArray() : null;
					}
					break;
				case EvaluationPointIsolinesViewer.DisplayedValues.Below:
					if (Double.IsNaN(desiredValue))
					{
						return;
					}
					var values1 = GetIsoValues(minValue, maxValue);
					IsoValues = values1 != null ? values1.Where(v => v < desiredValue).ToArray() : null;
					break;
				default:
					throw new NotSupportedException("This part of code should not be reached!");
			}
		}

		/// <summary>
		/// Levels come from the first applicable source: explicit IsoValues, then DefaultIsoValues,
		/// then an automatically spaced scale over [min, max].
		/// </summary>
		double[] GetIsoValues(double min, double max)
		{
			var group = SceneNode as IEvaluatedPointsGroup;
			// Explicit levels are de-duplicated, sorted and clipped to the range.
			if (group.ObservedValue.IsoValues.Count > 0)
			{
				return group.ObservedValue.IsoValues.Distinct().OrderBy(v => v).Where(v => v >= min && v <= max).ToArray();
			}
			if (!group.ObservedValue.DefaultIsoValues.IsNullOrEmpty())
			{
				var defValues = group.ObservedValue.DefaultIsoValues.Where(v => v >= min && v <= max).ToArray();
				// More than two defaults in range are used as they are. Exactly two, or none, fall
				// through to the generated scale.
				if (defValues.Length > 2)
				{
					return defValues;
				}
				if (defValues.Length == 1)
				{
					// For a single default, neighbours are added from the default list, halving
					// the gap until it fits. Defaults [0, 10, 20] with range [5, 12] give 10, then
					// 5 (gap 10 halved once), then 11.25 (gap 10 halved three times).
					double val = defValues[0];
					var values = defValues.ToList();
					int index = group.ObservedValue.DefaultIsoValues.IndexOf(val);
					if (index > 0)
					{
						var prev = group.ObservedValue.DefaultIsoValues[index - 1];
						var delta = val - prev;
						while (val - delta < min)
						{
							delta *= 0.5;
						}
						values.Insert(0, val - delta);
					}
					if (index < group.ObservedValue.DefaultIsoValues.Length - 1)
					{
						var next = group.ObservedValue.DefaultIsoValues[index + 1];
						var delta = next - val;
						while (val + delta > max)
						{
							delta *= 0.5;
						}
						values.Add(val + delta);
					}
					return values.ToArray();
				}
			}
			// An empty or inverted range yields null, which callers pass through as no levels.
			if (max - min <= 0)
			{
				return null;
			}
			// Grids aim for as many lines as their smaller dimension; other groups aim for 10.
			var targetLineCount = 10;
			if (SceneNode is GridEvaluatedPointsGroup)
			{
				var gridGroup = SceneNode as GridEvaluatedPointsGroup;
				targetLineCount = Math.Min(gridGroup.WidthCount, gridGroup.DepthCount);
			}
			// For example, min 0, max 100 and target 10 give stepLog 1, step 10, startValue 10 and
			// startCount 10, so the levels are 10, 20 … 100.
			var stepLog = Math.Log10((max - min)/targetLineCount);
			var step = Math.Pow(10, LogRound(stepLog));

			var startValue = Math.Floor(min / step) * step + step;
			int startCount = Convert.ToInt32(Math.Floor((max - startValue)/step)) + 1;
			var diff = Math.Abs(startCount - targetLineCount);
			var stepFactor = 1.0;
			// Tries step factors 5, 2, 0.5 and 0.2, keeping whichever makes the level count
			// closest to the target. Each check uses integer division on startCount, and a later
			// factor wins only if it is strictly closer.
			if (Math.Abs((startCount/5) - targetLineCount) < diff)
			{
				diff = Math.Abs((startCount/5) - targetLineCount);
				stepFactor = 5.0;
			}
			if (Math.Abs((startCount/2) - targetLineCount) < diff)
			{
				diff = Math.Abs((startCount/2) - targetLineCount);
				stepFactor = 2.0;
			}
			if (Math.Abs((startCount*2) - targetLineCount) < diff)
			{
				diff = Math.Abs((startCount*2) - targetLineCount);
				stepFactor = 0.5;
			}
			if (Math.Abs((startCount*5) - targetLineCount) < diff)
			{
				diff = Math.Abs((startCount*5) - targetLineCount);
				stepFactor = 0.2;
			}
			if (stepFactor != 1.0)
			{
				step = step*stepFactor;
				// Rebuilds the first level and the count for the rescaled step, starting one step
				// above min.
				startValue = min - (min%step) + step;
				startCount = Convert.ToInt32(Math.Floor((max - startValue)/step)) + 1;
			}
			var result = new double[startCount];
			for (int i = 0; i < startCount; i++)
			{
				result[i] = startValue + i*step;
			}
			return result;
		}

		/// <summary>
		/// Rounds a base-10 exponent: the fractional part is taken in [0, 1), even for negative
		/// input. Below the threshold the exponent is floored, otherwise ceiled. For example, -1.5
		/// has fraction 0.5 and becomes -2.
		/// </summary>
		static double LogRound(double input)
		{
			var frac = input - Math.Truncate(input);
			if (frac < 0)
			{
				frac++;
			}
			if (frac < 0.69897000433)
			{
				return Math.Floor(input);
			}
			return Math.Ceiling(input);
		}

	}
}
