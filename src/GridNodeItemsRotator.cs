using System.Linq;
using System.Windows.Input;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.Modelling.WPF.Scene.D3;
using AstraSW.UI.WPF;

namespace BuildingDesign
{
	/// <summary>
	/// Rotates the items of the selected grid node factory about the centre of rotation, leaving the
	/// factory itself in place.
	/// </summary>
	public class GridNodeItemsRotator : Rotator
	{
		private ITransformation<Vector3, double> _startRotation;

		protected override RoutedUICommandEx[] CreateCommands()
		{
			return new[] { Project.ProjectEditor.GridNodeItemsRotationCommand };
		}

		protected override ITransformation<Vector3, double> CreateRotation()
		{
			var factory = SelectedFactory;
			var rotation = base.CreateRotation();
			if (factory != null && rotation != null)
			{
				factory.ItemRotation = _startRotation == null ? rotation : _startRotation.Append(rotation);
			}
			// The items are rotated through the factory, so nothing is left to apply to the selection.
			return null;
		}

		protected override bool DoSubscribe(SceneViewer<Vector3> observable)
		{
			observable.MouseDown += OnObservableMouseDown;
			return base.DoSubscribe(observable);
		}

		protected override bool DoUnsubscribe(SceneViewer<Vector3> observable)
		{
			observable.MouseDown -= OnObservableMouseDown;
			return base.DoUnsubscribe(observable);
		}

		private GridNodeFactory SelectedFactory
		{
			get { return Observable.SceneManager.SelectedNodes.FirstOrDefault() as GridNodeFactory; }
		}

		private void OnObservableMouseDown(object sender, MouseButtonEventArgs e)
		{
			var factory = SelectedFactory;
			if (IsEnabled && factory != null)
			{
				_startRotation = factory.ItemRotation;
			}
		}
	}
}
