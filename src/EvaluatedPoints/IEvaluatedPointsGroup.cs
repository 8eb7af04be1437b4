#region Using Directives

using System;
using System.Collections.Generic;
using AstraSW.Common;
using AstraSW.Common.Collections;
using AstraSW.Common.Events;
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Common.XML;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Math.LinearAlgebra.Geometry;
using AstraSW.Modelling;
using AstraSW.Modelling.Scene;
using AstraSW.Modelling.Scene.DataHolders;
using AstraSW.Modelling.Scene.Nodes;
using Property = AstraSW.Common.PropertyDefinitions.IProperty;

#endregion

namespace BuildingDesign.EvaluatedPoints
{
    /// <summary>
    /// Interface for evaluated points group
    /// </summary>
    public interface IEvaluatedPointsGroup : ISceneNode<Vector3>, ISceneItem, ICloneable, ISuppressChangeNotifications,
        IParentWritable<ISceneNode<Vector3>>, IEnableableWritable, IVisibleWritable, IHaveBoundingRegion<Vector3>, 
        IHaveDynamicProperties, ITransformable<Vector3>
    {
        /// <summary>
        /// Points whose values are evaluated for the observed value of this group.
        /// </summary>
        IEnumerable<EvaluatedPoint> EvaluatedPoints { get; }

        /// <summary>
        /// Gets or sets value that is observed
        /// </summary>
        IEvaluatedPointValue ObservedValue { get; set; }

        /// <summary>
        /// Gets or sets value determining if auto update is turned on
        /// </summary>
        bool AutoUpdate { get; set; }
    }
}
