/*
 * Base for room factories whose geometry the user draws with one of the scene editor's node
 * factories. ActivateSceneNodeFactory enables the chosen factory, watches its properties and swaps
 * its add handler for one that tags the new node with this room factory and selects it. When
 * IsEnabled turns false, the handler is unhooked, the saved add handler is popped back and the
 * project editor starts this room factory again. A subclass can then find the tagged node.
 */
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using AstraSW.Common.Events;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.WPF.Scene;
using AstraSW.Modelling.WPF.Scene.Factories;
using BuildingDesign.Project;
using AstraSW.UI.WPF;

namespace BuildingDesign.Room.Wizard.Factories
{
	public abstract class InteractiveFactory : RoomFactory
	{
		public override bool IsInteractive
		{
			get { return true; }
		}

		public override bool MoveByOthers
		{
			get { return false; }
		}

		public InteractiveFactory(string name, string description = null)
			: base(name, description)
		{
		}

		protected abstract SceneNodeFactory<Vector3> SelectGeometryFactory(ProjectEditor projectEditor);

		public void ActivateSceneNodeFactory(ProjectEditor projectEditor)
		{
			var factory = SelectGeometryFactory(projectEditor);
			factory.IsEnabled = true;
			// Removing the handler before adding it keeps a single subscription when activation
			// runs more than once.
			factory.PropertyChanged -= OnFactoryPropertyChanged;
			factory.PropertyChanged += OnFactoryPropertyChanged;

			// The editor's own add handler is saved so it can be restored when drawing ends; every
			// push needs a matching pop, so a repeated activation pushes nothing.
			if (factory.AddNodeToEditor != (System.Action<ISceneNode<Vector3>, SceneEditor<Vector3>>)AddNodeToProject)
			{
				projectEditor.SceneEditor.ModellingHelper.PushValue("InteractiveFactory.Factory.AddNodeToEditor", factory.AddNodeToEditor);
				factory.AddNodeToEditor = AddNodeToProject;
			}
		}

		#region Private

		private void OnFactoryPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsEnabled")
			{
				var factory = sender as SceneNodeFactory<Vector3>;
				if (!factory.IsEnabled)
				{
					var projectEditor = BuildingDesignInitialization.Instance.Page.ProjectsEditor.GetCurrentProjectEditor() as ProjectEditor;
					factory.PropertyChanged -= OnFactoryPropertyChanged;
					// This pop matches the push in ActivateSceneNodeFactory under the same key. It
					// uses the current project editor, which must be the editor that was passed at
					// activation for the saved values to balance.
					factory.AddNodeToEditor = projectEditor.SceneEditor.ModellingHelper.PopValue<System.Action<ISceneNode<Vector3>, SceneEditor<Vector3>>>("InteractiveFactory.Factory.AddNodeToEditor");

					// The room factory is started only after the original add handler is back in
					// place.
					projectEditor.StartRoomFactory(this, 1);
				}
			}
		}

		private void AddNodeToProject(ISceneNode<Vector3> sceneNode, SceneEditor<Vector3> sceneEditor)
		{
			// The tag links the node to this factory instance, and the selection is replaced by
			// the new node alone.
			sceneNode.Tag = this;
			sceneEditor.SceneManager.Root.Children.Add(sceneNode);
			sceneEditor.SceneManager.SelectedNodes.Clear();
			sceneEditor.SceneManager.SelectedNodes.Add(sceneNode);
		}

		#endregion
	}
}
