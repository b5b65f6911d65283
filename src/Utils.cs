using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IxteNor
{
    public static class Utils
    {
        private const double Tolerance = 1e-9;

        /// <summary>
        /// Writes a line to the command line of the active drawing, and nothing when none is open.
        /// </summary>
        public static void WriteLine(string message)
        {
            Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage(message + "\n");
        }

        public static void WriteErrorLine(string message)
        {
            WriteLine("Error: " + message);
        }

        /// <summary>
        /// Transforms x and y in place. When the transformation throws, an error line is written and
        /// x and y keep their values.
        /// </summary>
        public static void TransformNoException(CoordinateReferenceSystemTransformation transformation, ref double x, ref double y)
        {
            double tx = x, ty = y;
            try
            {
                transformation.Transform(ref tx, ref ty);
                x = tx;
                y = ty;
            }
            catch (Exception e)
            {
                WriteErrorLine($"Transformation failed: {e.Message}");
            }
        }

        /// <summary>
        /// In debug builds only, writes an error line when a corner lies outside the points' X/Y range.
        /// </summary>
        [Conditional("DEBUG")]
        public static void IsPointsInGridsDebugOnly(Point2d minLL, Point2d maxLL, List<Point3d> points)
        {
            bool inside = points.Count > 0
                && points.Min(p => p.X) <= minLL.X && maxLL.X <= points.Max(p => p.X)
                && points.Min(p => p.Y) <= minLL.Y && maxLL.Y <= points.Max(p => p.Y);
            if (!inside)
            {
                WriteErrorLine("The area is not inside the grid points");
            }
        }

        /// <summary>
        /// Equal within a small tolerance that absorbs floating-point noise.
        /// </summary>
        public static bool EqualsEx(this double value, double other)
        {
            return Math.Abs(value - other) <= Tolerance;
        }

        /// <summary>
        /// Finds the cell that holds the point in a grid sorted by X, then Y: column c and row r are at
        /// index c * widthX + r. A point on the grid's last line belongs to the last cell. Returns null
        /// when the point lies outside the grid.
        /// </summary>
        public static GeoidGridCell GetGeoidGridCell(Point2d testPoint, List<Point3d> gridPts, int widthX, int heightY)
        {
            int column = FindCellIndex(testPoint.X, c => gridPts[c * widthX].X, heightY);
            int row = FindCellIndex(testPoint.Y, r => gridPts[r].Y, widthX);
            if (column < 0 || row < 0)
                return null;

            int lowerLeft = column * widthX + row;
            int lowerRight = lowerLeft + widthX;
            return new GeoidGridCell(gridPts[lowerLeft], gridPts[lowerRight], gridPts[lowerLeft + 1], gridPts[lowerRight + 1]);
        }

        /// <summary>
        /// The index of the first of the two lines that enclose the value, or -1 when no two do.
        /// </summary>
        private static int FindCellIndex(double value, Func<int, double> line, int count)
        {
            if (count < 2 || value < line(0) || value > line(count - 1))
                return -1;

            int i = 0;
            while (i < count - 2 && value >= line(i + 1))
                i++;
            return i;
        }
    }
}
