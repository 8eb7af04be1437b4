namespace BuildingDesign.AutoCAD18x64
{
    /// <summary>
    /// Bridge to AutoCAD 2018, 64-bit, reached through its COM automation object.
    /// </summary>
    public class CADInterop : CAD.CADInteropBase
    {
        public CADInterop()
            : base("AutoCAD.Application.22")
        {
        }
    }
}
