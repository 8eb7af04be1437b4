// Stand-in for the absent vendor framework: display texts of the modelling editor (commands, manipulators, factory modes).
namespace AstraSW.Modelling.WPF.Properties
{
    public static class Resources
    {
        public static string Template { get { return "Template"; } }
        public static string DirectionPointRotator { get { return "Rotate to point"; } }
        public static string Translator { get { return "Move"; } }
        public static string Rotator { get { return "Rotate"; } }
        public static string Selector { get { return "Select"; } }
        public static string PickPoint { get { return "Pick the next point"; } }
        public static string Cuboid { get { return "Cuboid"; } }
        public static string Prism { get { return "Prism"; } }
        public static string Ellipsoid { get { return "Ellipsoid"; } }
        public static string Cylinder { get { return "Cylinder"; } }
        public static string Rectangle { get { return "Rectangle"; } }
        public static string Triangle { get { return "Triangle"; } }
        public static string Polyline { get { return "Polyline"; } }
        public static string Polygon { get { return "Polygon"; } }
        public static string Ellipse { get { return "Ellipse"; } }
        public static string Line { get { return "Line"; } }
        public static string CuboidDescription { get { return "Cuboid from two base corners and a height point"; } }
        public static string PrismDescription { get { return "Prism from a base outline and a height point"; } }
        public static string EllipsoidDescription { get { return "Ellipsoid from a centre, a corner and a height point"; } }
        public static string CylinderDescription { get { return "Cylinder from a centre, a radius point and a height point"; } }
        public static string RectangleDescription { get { return "Rectangle from two corners"; } }
        public static string TriangleDescription { get { return "Triangle from three points"; } }
        public static string PolylineDescription { get { return "Polyline through picked points"; } }
        public static string PolygonDescription { get { return "Polygon through picked points"; } }
        public static string EllipseDescription { get { return "Ellipse from a centre and a corner"; } }
        public static string LineDescription { get { return "Line from a start and an end point"; } }
    }
}
