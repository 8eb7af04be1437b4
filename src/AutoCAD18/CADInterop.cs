namespace BuildingDesign.AutoCAD18
{
    /// <summary>
    /// Bridge to AutoCAD 2018, 32-bit, reached through its COM automation object.
    /// </summary>
    public class CADInterop : CAD.CADInteropBase
    {
        public CADInterop()
            : base("AutoCAD.Application.22")
        {
        }
    }
}
