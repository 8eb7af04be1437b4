/*
 * Draws the isovalue of each isoline as text labels placed along the line. IsCompatible accepts
 * only views whose geometry is a valid PolylineMesh with an "IsoValues" child channel.
 * CreateTextItems formats each line's value and colours it by comparing it with the observed
 * value's desired value. It then places labels at regular spacing along long lines, or a single
 * label at the midpoint of short ones. The spacing comes from DefaultLabelSpacing, or from the
 * grid's extent when the group is a grid.
 */
namespace BuildingDesign.Viewers
{
	using System;
	using System.Collections.Generic;
	using BuildingDesign.EvaluatedPoints;

	using AstraSW.Common;
	using AstraSW.Common.Collections;
	using AstraSW.Common.Collections.Sorted;
	using AstraSW.Math.LinearAlgebra;
	using AstraSW.Math.LinearAlgebra.Geometry;
	using AstraSW.Math.LinearAlgebra.Geometry.D3;
	using AstraSW.Modelling.Geometry;
	using AstraSW.Modelling.Scene.Materials;
	using AstraSW.Modelling.Scene.Nodes;
	using AstraSW.Modelling.Scene.Views;
	using AstraSW.Modelling.Sharpdx;
	using AstraSW.Modelling.Sharpdx.Scene.Viewers;
	using AstraSW.Modelling.Sharpdx.Scene.Views;
	using AstraSW.Modelling.Sharpdx.Views;

	public class IsolinesValueViewer : TextSpriteViewerBase<Vector3>
	{
		/// <summary>
		/// Distance along an isoline between labels, used when the evaluated-points group is not a
		/// grid.
		/// </summary>
		public double DefaultLabelSpacing = 2;

		public IsolinesValueViewer()
			: base()
		{
		}

		public override bool IsCompatible(ISceneNodeView<Vector3> item)
		{
			//Must be a geometry
			GeometryNodeView<Vector3> geometryView = item as GeometryNodeView<Vector3>;
			if (geometryView == null)
			{
				return false;
			}

			//Must be a polyline geometry					
			PolylineMesh polyline = geometryView.Geometry as PolylineMesh;
			if (polyline == null || !polyline.IsValid)
			{
				return false;
			}

			//must contain isovalues
			if (polyline.ChildrenChannel<double>("IsoValues") == null)
			{
				return false;
			}

			//Ok					
			return true;
		}


		/// <summary>
		/// Relies on IsCompatible having passed and on the scene node being an
		/// IEvaluatedPointsGroup; the casts here are not checked.
		/// </summary>
		protected override IList<AstraSW.Modelling.Sharpdx.Views.TextsMesh<Vector3>.TextItem> CreateTextItems(ISceneNodeView<Vector3> view)
		{
			PolylineMesh polyline = ((view as GeometryNodeView<Vector3>).Geometry as PolylineMesh);
			SharpDXControl sceneViewerControl = view.SceneViewer.SceneViewerHost as SharpDXControl;

			IEvaluatedPointsGroup epGroup = view.SceneNode as IEvaluatedPointsGroup;

			// Two decimals unless the observed property's metadata supplies a number format.
			string format = "F2";
			if (epGroup.ObservedValue.Property.Metadata.ContainsKey(AstraSW.Common.Metadata.NumberFormat.Key))
			{
				format = epGroup.ObservedValue.Property.Metadata[AstraSW.Common.Metadata.NumberFormat.Key] as string;
			}

			var isoValues = polyline.ChildrenChannel<double>("IsoValues");
			if (isoValues == null)
			{
				return null;
			}

			//Spacing
			double spacing = DefaultLabelSpacing;
			GridEvaluatedPointsGroup grid = epGroup as GridEvaluatedPointsGroup;
			if (grid != null)
			{
				// A quarter of the summed width and depth extents, e.g. 10 × 1 + 6 × 1 = 16,
				// giving a spacing of 4.
				spacing = ((grid.WidthCount * grid.WidthStep + grid.DepthCount * grid.DepthStep) / 4);
			}


			List<TextItem> textItems = new List<TextItem>();

			//Labels' material
			EvaluatedPointValueMaterial isovalueMaterial = null;
			if (epGroup.ObservedValue.Material != null)
			{
				isovalueMaterial = epGroup.ObservedValue.Material;
			}
			// Without a material there is nothing to colour the labels with, so none are made.
			if (isovalueMaterial == null)
			{
				return textItems;
			}

			//the desired value
			double desiredValue = epGroup.ObservedValue.GetDesiredValue(epGroup);

			// Child polyline k is labelled with entry k of the IsoValues channel, so the two must
			// stay aligned.
			for (int k = 0; k < polyline.ChildrenIndexes.Count; k++)
			{
				Polyline isoline = polyline[k];

				//Isovalues
				object isoValueObj = isoValues[k];
				string text;
				if (isoValueObj is IFormattable)
				{
					// A null provider means the current culture's separators are used.
					text = (isoValueObj as IFormattable).ToString(format, null);
				}
				else
				{
					text = isoValueObj.ToString();
				}

				//Skip empty labels
				if (text == string.Empty)
				{
					continue;
				}


				//Material
				TextMaterial<Vector3> material = isovalueMaterial.EqualTextMaterial;
				try
				{
					double isoVal = Convert.ToDouble(isoValueObj);
					if (isoVal < desiredValue)
					{
						material = isovalueMaterial.LessTextMaterial;
					}
					else if (isoVal > desiredValue)
					{
						material = isovalueMaterial.GreaterTextMaterial;
					}
					else
					{
						material = isovalueMaterial.EqualTextMaterial;
					}
				}
				catch { }

				double totalLength = isoline.Length;

				//Starting position
				Vector3 position;

				//If the polyline is longer than the needed spacing, split the label
				if (isoline.Length > spacing)
				{
					//Split. Start from the start toward the end.
					double loc = spacing / 2;
					double length = 0;
					foreach (Line line in isoline.Segments)
					{
						Vector3 dir = line.Direction.Normalized;

						double prev = length;
						length += line.Length;

						//More than one label may fall on this segment.
						while (length > loc)
						{
							// loc − prev is the distance into the current segment. loc carries
							// over between segments, so the spacing stays continuous across the
							// polyline's corners.
							position = line.Start + dir * (loc - prev);
							textItems.Add(new TextItem(text, position, material, sceneViewerControl.DPI));


							//Add the proper amount
							loc += spacing;
						}
					}

				}
				else
				{
					//Add a single one that would be in the middle
					double mid = totalLength / 2;
					double length = 0;
					foreach (Line line in isoline.Segments)
					{
						double prev = length;
						length += line.Length;
						if (length > mid)
						{
							position = line.Start + line.Direction.Normalized * (mid - prev);
							textItems.Add(new TextItem(text, position, material, sceneViewerControl.DPI));
							break;
						}
					}
				}

			}

			return textItems;
		}
	}
}
