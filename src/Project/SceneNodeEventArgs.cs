/*
 * Event data carrying one scene node, which the constructor requires to be non-null. PluginBase's
 * node-created and node-pasted handlers receive it.
 */
using System;
using AstraSW.Modelling.Scene.Nodes;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Common;

namespace BuildingDesign.Project
{
    public class SceneNodeEventArgs : EventArgs
    {
        #region Fields

        private ISceneNode<Vector3> _sceneNode;

        #endregion

        #region Constructors

        public SceneNodeEventArgs(ISceneNode<Vector3> sceneNode)
        {
            ValidationHelper.ValidateNonNullArgument(sceneNode, "sceneNode");

            _sceneNode = sceneNode;
        }

        #endregion

        #region Properties

        public ISceneNode<Vector3> SceneNode
        {
            get { return _sceneNode; }
        }

        #endregion
    }
}
