/*
 * Shows a text label for one evaluated point, visible only when its enclosing evaluated-points
 * group exists and that group's observed-value material allows names.
 */
using System;
using System.ComponentModel;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry.D23;
using AstraSW.Math.LinearAlgebra.Geometry.D3;
using AstraSW.Modelling.Primitives;
using AstraSW.Modelling.Scene.Materials;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Properties;
using AstraSW.Modelling.Scene.Viewers;
using AstraSW.Modelling.Sharpdx.Scene.D3.Views;
using AstraSW.Modelling.Sharpdx.Scene.Views;
using AstraSW.Modelling.Sharpdx.Views;
using AstraSW.Modelling.Sharpdx.Views.Texts;
using BuildingDesign.EvaluatedPoints;
using BuildingDesign.Project;

namespace BuildingDesign.Views
{
	public class EvaluationPointNameView :NodeDynamicPropertyView<Vector3>
	{
		IEvaluatedPointsGroup _group;

		public EvaluationPointNameView(EvaluatedPoint sceneNode, ISceneNodeViewer<Vector3> sceneNodeViewer, ISceneViewer<Vector3> sceneViewer, TextMaterial<Vector3> material, Func<ISceneNode<Vector3>, string> getter, string propertyName)
			: base(sceneNode, sceneNodeViewer, sceneViewer, material, getter, propertyName)
		{
			// The group is looked up once; if none is found the view stays disabled and no handler
			// is attached.
			_group = sceneNode.FindSemanticParent("EvaluatedPointsGroup") as IEvaluatedPointsGroup;
			if (_group != null)
			{
				_group.PropertyChanged += OnGroupPropertyChanged;
			}
		}

		public override bool IsEnabled
		{
			get
			{
				return base.IsEnabled && _group != null && _group.ObservedValue != null && _group.ObservedValue.Material != null && Helper.ViewNames(_group.ObservedValue.Material);
			}
		}

		/// <summary>
		/// Detaches the group handler so the group does not keep this view alive after disposal.
		/// </summary>
		public override void Dispose()
		{
			if (_group != null)
			{
				_group.PropertyChanged -= OnGroupPropertyChanged;
			}
			base.Dispose();
		}

		/// <summary>
		/// The name text is rebuilt when the names setting toggles or the observed value itself is
		/// replaced.
		/// </summary>
		void OnGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ObservedValue.Material.ViewNames")
			{
				InvalidateText();
				return;
			}
			if (e.PropertyName == "ObservedValue")
			{
				InvalidateText();
				return;
			}
		}
	}
}
