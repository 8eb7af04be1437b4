namespace BuildingDesign.CAD
{
    /// <summary>
    /// How points are picked in the CAD application: a polygon is picked as a polyline, a rectangle by two corners.
    /// </summary>
    public enum CADPointsGetTypes
    {
        SinglePoint,
        TwoCorners,
        Polyline,
        Polygon = Polyline,
        Rectangle = TwoCorners
    }
}
