namespace BuildingDesign.AutoCAD19
{
    /// <summary>
    /// Bridge to AutoCAD 2019, 32-bit, reached through its COM automation object.
    /// </summary>
    public class CADInterop : CAD.CADInteropBase
    {
        public CADInterop()
            : base("AutoCAD.Application.23")
        {
        }
    }
}
