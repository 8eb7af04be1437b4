namespace BuildingDesign.AutoCAD16
{
    /// <summary>
    /// Bridge to AutoCAD 2016, reached through its COM automation object.
    /// </summary>
    public class CADInterop : CAD.CADInteropBase
    {
        public CADInterop()
            : base("AutoCAD.Application.20.1")
        {
        }
    }
}
