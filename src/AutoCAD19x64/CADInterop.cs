namespace BuildingDesign.AutoCAD19x64
{
    /// <summary>
    /// Bridge to AutoCAD 2019, 64-bit, reached through its COM automation object.
    /// </summary>
    public class CADInterop : CAD.CADInteropBase
    {
        public CADInterop()
            : base("AutoCAD.Application.23")
        {
        }
    }
}
