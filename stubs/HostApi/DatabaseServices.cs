// Stand-in for the CAD host's API (Autodesk.AutoCAD.DatabaseServices): only the members that the plug-in calls.
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// A default value means "no extents".
    /// </summary>
    public struct Extents3d
    {
        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }

        public static bool operator ==(Extents3d a, Extents3d b) => a.MinPoint.Equals(b.MinPoint) && a.MaxPoint.Equals(b.MaxPoint);
        public static bool operator !=(Extents3d a, Extents3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Extents3d other && this == other;
        public override int GetHashCode() => (MinPoint, MaxPoint).GetHashCode();
    }
}
