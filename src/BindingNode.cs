/*
 * Declares the byte-backed BindingType enumeration and an interface through which a node exposes
 * the scene nodes it binds, together with a list of the binding types applied.
 */
#region Using Directives

using System.Collections.Generic;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.Nodes;
using BuildingDesign.Project;
using AstraSW.Common.Events;
using AstraSW.Modelling;
using AstraSW.Math;

#endregion

namespace BuildingDesign
{
    /// <summary>
    /// Backed by byte, so the values are 0, 1 and 2 in declaration order.
    /// </summary>
    public enum BindingType : byte
    {
        LongitudinalSymetry,
        TraverseSymetry,
        DiagonalSymetry
    }

    /// <summary>
    /// Interface for nodes that bind other nodes
    /// </summary>
    public interface IBindingNode
    {
        /// <summary>
        /// Nodes bound by this node, each positioned with Vector3.
        /// </summary>
        IEnumerable<ISceneNode<Vector3>> BindingNodes { get; }

        NotifyChangeList<BindingType> BindingTypes { get; }
    }
}
