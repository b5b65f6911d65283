using Autodesk.AutoCAD.Geometry;
using System;

namespace IxteNor
{
    /// <summary>
    /// The four corner points of one grid cell, with their geoid heights in Z.
    /// </summary>
    public class GeoidGridCell
    {
        private readonly Point3d lowerLeft, lowerRight, upperLeft, upperRight;

        public GeoidGridCell(Point3d lowerLeft, Point3d lowerRight, Point3d upperLeft, Point3d upperRight)
        {
            this.lowerLeft = lowerLeft;
            this.lowerRight = lowerRight;
            this.upperLeft = upperLeft;
            this.upperRight = upperRight;
        }

        /// <summary>
        /// The height at the point, or NegativeInfinity when a corner has no height.
        /// </summary>
        public double CalculateElevationInGridCell(Point2d point, GeoidElevationTool.VerticalDatumInterpolation interpolation)
        {
            Point3d[] corners = { lowerLeft, lowerRight, upperLeft, upperRight };
            if (Array.Exists(corners, c => double.IsNegativeInfinity(c.Z)))
                return double.NegativeInfinity;

            if (interpolation == GeoidElevationTool.VerticalDatumInterpolation.Bilinear)
            {
                double tx = (point.X - lowerLeft.X) / (lowerRight.X - lowerLeft.X);
                double ty = (point.Y - lowerLeft.Y) / (upperLeft.Y - lowerLeft.Y);
                return (1 - tx) * (1 - ty) * lowerLeft.Z + tx * (1 - ty) * lowerRight.Z + (1 - tx) * ty * upperLeft.Z + tx * ty * upperRight.Z;
            }

            // Inverse distance weighting with weights 1/d².
            double weightSum = 0, heightSum = 0;
            foreach (var corner in corners)
            {
                double d2 = (point.X - corner.X) * (point.X - corner.X) + (point.Y - corner.Y) * (point.Y - corner.Y);
                if (d2 == 0)
                    return corner.Z;

                weightSum += 1 / d2;
                heightSum += corner.Z / d2;
            }
            return heightSum / weightSum;
        }
    }
}
