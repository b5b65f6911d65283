// Stand-in for the CAD host's API (Autodesk.AutoCAD.Geometry): only the members that the plug-in calls.
namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public double[] ToArray() => new[] { X, Y };
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// Unlike AutoCAD's Vector3d, this stub keeps its constructor private and exposes only Z, not X
    /// or Y.
    /// </summary>
    public struct Vector3d
    {
        readonly double x, y;

        Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            Z = z;
        }

        public static Vector3d ZAxis => new(0, 0, 1);

        public double Z { get; }

        public static Vector3d operator *(Vector3d vector, double factor) => new(vector.x * factor, vector.y * factor, vector.Z * factor);
    }
}
