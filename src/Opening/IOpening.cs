using AstraSW.Math.LinearAlgebra;
using AstraSW.Modelling.Scene.Nodes;

namespace BuildingDesign.Opening
{
    /// <summary>
    /// An opening (window, door) in a wall segment of a room.
    /// </summary>
    public interface IOpening : ISceneNode<Vector3>
    {
    }
}
