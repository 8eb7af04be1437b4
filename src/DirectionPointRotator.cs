using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AstraSW.Common.Collections;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Geometry.D3;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.Scene.Nodes.D3;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.Modelling.WPF.Scene.D3;
using AstraSW.UI.WPF;
using BuildingDesign.Project;

namespace BuildingDesign
{
	/// <summary>
	/// Rotates selected elements so their negative E2 axis points toward the cursor, and stores the
	/// cursor point on each element in its room or area's local coordinates.
	/// </summary>
	public class DirectionPointRotator : Rotator
	{
		private GeometryNode<Line> _lineNode;
		
		// Overrides of Rotator
		protected override RoutedUICommandEx[] CreateCommands()
		{
			return new []
			{
				new RoutedUICommandEx(AstraSW.Modelling.WPF.Properties.Resources.DirectionPointRotator, null, nameof(DirectionPointRotator), GetType())
			};
		}

		public DirectionPointRotator()
		{
			_lineNode = new GeometryNode<Line>(new Line());
		}

		protected override ITransformation<Vector3, double> CreateRotation()
		{
			var centerOfRotation = CenterOfRotation;
			var direction = Observable.CursorPositionInWorld - centerOfRotation;
			Vector3 dir2 = direction.Normalized;
			Vector3 sourceDirection = Vector3.E2.Negated;
			// r1 turns the reference direction -E2 onto the cursor direction around the origin.
			var r1 = AstraSW.Math.LinearAlgebra.MatrixD3.Rotation(sourceDirection, dir2, Vector3.Zero);
			
			// Find axis of rotation as right vector of rotated direction
			Vector3 dir2rotated = dir2;
			// Mirroring X2 and crossing with the original gives a horizontal-plane right axis;
			// used to roll the rotated E1 onto it so the element does not twist about the
			// direction.
			dir2rotated.X2 = -dir2rotated.X2;
			var rightAxis = dir2.CrossProduct(dir2rotated);
			var sourceRightAxis = Vector3.E1;
			
			sourceRightAxis = r1.TransformVector(Vector3.E1);
			
			var rightRotation = AstraSW.Math.LinearAlgebra.MatrixD3.Rotation(sourceRightAxis, rightAxis, Vector3.Zero);
			r1 = r1.Append(rightRotation);
			
			if (_lineNode != null)
			{
				var geometry = _lineNode.Geometry;
				geometry.Start = centerOfRotation;
				geometry.End = Observable.CursorPositionInWorld;
			}

			// Rotation to local coordinate system and set point
			foreach (var node in Observable.SceneManager.SelectedNodes)
			{
				Vector3 rotatorPoint = Observable.CursorPositionInWorld;
				var parent = BuildingDesign.Project.Helper.FindSemanticParent(node, "Room", "Area");
				if (parent == null)
				{
					// A selected node without a Room or Area parent gets no stored point; later
					// nodes still do.
					continue;
				}
				if (parent.GlobalTransformation != null)
				{
					parent.InverseGlobalTransformation.TransformPoint(ref rotatorPoint);
				}

				// Remember whether the point property already existed, so the property list is
				// refreshed only when it is newly added.
				var containsProperty = false;
				if (node.DP.Contains(Helper.DirectionRotatorPointProperty))
				{
					containsProperty = true;
				}
				node.SetDirectionRotatorPoint(rotatorPoint);
				if (!containsProperty)
				{
					node.DP.NotifyAvailablePropertiesChanged();
				}
			}

			return r1;
		}

		protected override void DoOnPropertyChanged(string propertyName, Object newValue = null, Object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			// Enabled by command
			if (propertyName == "IsEnabled")
			{
				if (IsEnabled)
				{
					var node = Observable.SceneManager.SelectedNodes.FirstOrDefault();
					if (node != null && node.Transformation != null)
					{
						// Global translation
						var translation = node.Transformation.TransformPoint(Vector3.Zero);
						var tr = MatrixD3.Translation(translation);
						// Cache the inverse of the node's rotation without its translation, so the
						// next ApplyRotation replaces rather than stacks rotation.
						_rotationInverse = node.Transformation.Append(tr.Inverse).Inverse;
					}
				}
				else
				{
					Observable.SceneManager.Root.Children.Remove(_lineNode);
				}
			}
		}

		// Override DoSubscribe to subscribe to used observable events
		protected override Boolean DoSubscribe(SceneViewer<Vector3> observable)
		{
			observable.MouseDown += OnObservableMouseDown;
			observable.MouseUp += OnObservableMouseUp;
			return base.DoSubscribe(observable);
		}

		// Override DoUnsubscribe to unsubscribe to used observable events
		protected override Boolean DoUnsubscribe(SceneViewer<Vector3> observable)
		{
			observable.MouseDown -= OnObservableMouseDown;
			observable.MouseUp -= OnObservableMouseUp;
			return base.DoUnsubscribe(observable);
		}

		// Handle event when mouse button on rotator is pressed
		private void OnObservableMouseDown(Object sender, MouseButtonEventArgs e)
		{
			// Allow only left button
			if (!IsEnabled || e.ChangedButton != MouseButton.Left)
			{
				return;
			}

			var node = Observable.SceneManager.SelectedNodes.FirstOrDefault();
			if (node == null)
			{
				return;
			}

			// Set selected node at first position of new geometry
			Vector3 centerOfRotation = AstraSW.Math.LinearAlgebra.Vector3.Zero;
			if (node.GlobalTransformation != null)
			{
				node.GlobalTransformation.TransformPoint(ref centerOfRotation);
			}
			CenterOfRotation = centerOfRotation;

			// Global translation setting
			if (node != null && node.Transformation != null)
			{
				var translation = node.Transformation.TransformPoint(Vector3.Zero);
				var tr = MatrixD3.Translation(-translation);
				_rotationInverse = node.Transformation.Append(tr).Inverse;
			}

			// Show line from center of rotation to cursor position
			_lineNode.Geometry.Start = CenterOfRotation;
			_lineNode.Geometry.End = Observable.CursorPositionInWorld;
			Observable.SceneManager.Root.Children.Add(_lineNode);

			// Unsubscribe from selected nodes
			foreach (var selected in Observable.SceneManager.SelectedNodes)
			{
				// Handlers are detached while rotating so the rotation's own transform changes do
				// not clear the stored point.
				selected.PropertyChanged -= OnNodePropertiesChanged;
			}

			var rotation = CreateRotation();
			ApplyRotation(rotation, _rotationInverse);
			// The inverse of the applied rotation is kept to undo it on the next rotation step.
			_rotationInverse = rotation.Inverse;
		}

		// Handle mouse button release event on rotator
		private void OnObservableMouseUp(Object sender, MouseButtonEventArgs e)
		{
			// Ignore if rotator isn't enabled or not left button
			if (!IsEnabled || e.ChangedButton != MouseButton.Left)
			{
				return;
			}


			Observable.SceneManager.Root.Children.Remove(_lineNode);


			foreach (var selected in Observable.SceneManager.SelectedNodes)
			{
				// Recalculate scene after moving element in scene
				selected.PropertyChanged += OnNodePropertiesChanged;
			}
		}
		
		/// <summary>
		/// Fires once: on a global transformation change it clears the stored point, refreshes the
		/// property list and detaches itself.
		/// </summary>
		private static void OnNodePropertiesChanged(object sender, PropertyChangedEventArgs e)
		{
			// Must be only for rotator point not Room etc.
			if (e.PropertyName == nameof(ISceneNode<Vector3>.GlobalTransformation))
			{
				var node = sender as ISceneNode<Vector3>;
				node.ClearValue(Helper.DirectionRotatorPointProperty);
				node.DP.NotifyAvailablePropertiesChanged();
				node.PropertyChanged -= OnNodePropertiesChanged;
			}
		}
	}
}
