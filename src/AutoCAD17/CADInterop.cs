namespace BuildingDesign.AutoCAD17
{
    /// <summary>
    /// Bridge to AutoCAD 2017, 32-bit, reached through its COM automation object.
    /// </summary>
    public class CADInterop : CAD.CADInteropBase
    {
        public CADInterop()
            : base("AutoCAD.Application.21")
        {
        }
    }
}
