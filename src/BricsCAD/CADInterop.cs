namespace BuildingDesign.BricsCAD
{
    /// <summary>
    /// Bridge to BricsCAD, reached through its COM automation object.
    /// </summary>
    public class CADInterop : CAD.CADInteropBase
    {
        public CADInterop()
            : base("BricscadApp.AcadApplication")
        {
        }
    }
}
