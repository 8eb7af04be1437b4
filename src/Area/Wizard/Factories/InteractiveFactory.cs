using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using AstraSW.Common.Events;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Modelling.WPF.Scene;
using BuildingDesign.Project;
using AstraSW.Modelling.WPF.Scene.Factories;
using AstraSW.Modelling.WPF.Scene.D3.Factories;
using AstraSW.UI.WPF;
using AstraSW.DesignCenter;

namespace BuildingDesign.Area.Wizard.Factories
{
    /// <summary>
    /// Factory whose parameters are configured interactively.
    /// </summary>
    public abstract class InteractiveFactory : AreaFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InteractiveFactory"/> class.
        /// </summary>
        public InteractiveFactory(string name, string description = null)
            : base(name, description)
        { }

        /// <summary>
        /// Gets a value indicating whether this factory should be configured interactively.
        /// </summary>
        /// <value>
        /// <c>true</c> if this factory should be configured interactively; otherwise, <c>false</c>.
        /// </value>
        public override Boolean IsInteractive
        { get { return true; } }

        /// <summary>
        /// Gets a value indicating whether [move by others].
        /// </summary>
        /// <value><c>true</c> if [move by others]; otherwise, <c>false</c>.</value>
        public override Boolean MoveByOthers
        { get { return false; } }

        /// <summary>
        /// Gets the properties of the Area.
        /// </summary>
        /// <value>
        /// The area properties.
        /// </value>
        public override IEnumerable<IProperty> AreaGeometryProperties
        { get { return Enumerable.Empty<IProperty>(); } }

        /// <summary>
        /// Activates the scene node factory.
        /// </summary>
        public void ActivateSceneNodeFactory(ProjectEditor projectEditor)
        {
            SceneNodeFactory<Vector3> sceneNodeFactory;

            sceneNodeFactory = SelectGeometryFactory(projectEditor);
            sceneNodeFactory.IsEnabled = true;
            // The scene factory's own add handler is saved on a stack and replaced;
            // OnFactoryPropertyChanged pops it back under the same key, so the two strings must
            // match and every push needs a pop, so a repeated activation pushes nothing.
            if (sceneNodeFactory.AddNodeToEditor != (Action<ISceneNode<Vector3>, SceneEditor<Vector3>>)AddNodeToProject)
            {
                projectEditor.SceneEditor.ModellingHelper.PushValue(
                    @"InteractiveFactory.Factory.AddNodeToEditor",
                    sceneNodeFactory.AddNodeToEditor);
                // Drawn nodes are redirected to AddNodeToProject, which tags them with this factory
                // for later lookup.
                sceneNodeFactory.AddNodeToEditor = AddNodeToProject;
            }
            sceneNodeFactory.PropertyChanged -= OnFactoryPropertyChanged;
            sceneNodeFactory.PropertyChanged += OnFactoryPropertyChanged;
        }

        /// <summary>
        /// Selects the geometry factory.
        /// </summary>
        /// <returns></returns>
        protected abstract SceneNodeFactory<Vector3> SelectGeometryFactory(ProjectEditor projectEditor);

        /// <summary>
        /// Called when [factory property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnFactoryPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabled")
            {
                SceneNodeFactory<Vector3> sceneNodeFactory;
                ProjectEditor projectEditor;

                sceneNodeFactory = sender as SceneNodeFactory<Vector3>;
                // Disabling marks the end of drawing: the handler is detached, the original add
                // handler restored, then the area factory is started to build the area from the
                // tagged node.
                if (sceneNodeFactory.IsEnabled == false)
                {
                    projectEditor = AppInitialization<MainPage, BuildingDesignInitialization>.Instance.Page.ProjectsEditor.GetCurrentProjectEditor() as ProjectEditor;
                    sceneNodeFactory.PropertyChanged -= OnFactoryPropertyChanged;
                    sceneNodeFactory.AddNodeToEditor = projectEditor
                        .SceneEditor
                        .ModellingHelper
                        .PopValue<Action<ISceneNode<Vector3>, SceneEditor<Vector3>>>(@"InteractiveFactory.Factory.AddNodeToEditor");
                    projectEditor.StartAreaFactory(this, 1);
                }
            }
        }

        /// <summary>
        /// Adds the node to Area.
        /// </summary>
        /// <param name="sceneNode">The scene node.</param>
        /// <param name="sceneEditor">The scene editor.</param>
        private void AddNodeToProject(ISceneNode<Vector3> sceneNode, SceneEditor<Vector3> sceneEditor)
        {
            sceneNode.Tag = this;
            sceneEditor.SceneManager.Root.Children.Add(sceneNode);
            // Clearing first leaves exactly the new node selected.
            sceneEditor.SceneManager.SelectedNodes.Clear();// if group set, some can already be selected
            sceneEditor.SceneManager.SelectedNodes.Add(sceneNode);
        }
    }
}
