using System;
using System.Collections.Generic;
using AstraSW.Math.LinearAlgebra;

namespace BuildingDesign.CAD
{
    /// <summary>
    /// Bridge to a running CAD application; a null result means the user cancelled the pick.
    /// </summary>
    public interface ICADInterop
    {
        bool Attach();
        void Detach();
        void FocusCad();
        IList<Vector3> GetTwoCorners();
        IList<Vector3> GetPoint();
        IList<Vector3> GetTwoPoints();
        void GetPoints(Action<IList<Vector3>> callback);
    }
}
