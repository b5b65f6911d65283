/*
 * Holds a model's grid points, sorted by longitude and then latitude, together with the two counts
 * that describe their layout. It turns a latitude/longitude query into an interpolated height
 * through a grid cell.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;

namespace IxteNor
{
    public class GeoidModelGridInfo
    {
        public List<Point3d> GridPtsSorted = new();

        //class members
        public int GridPtsSortedWidthX = 0;
        public int GridPtsSortedHeightY = 0;

        public double CalculateElevationInGridCell(Point2d testPointLL, GeoidElevationTool.VerticalDatumInterpolation verticalDatumInterpolation)
        {
            // A grid that is empty or was never sized gives NegativeInfinity, the value callers
            // treat as no height.
            if (GridPtsSorted == null || GridPtsSorted.Count == 0 || GridPtsSortedWidthX <= 0 || GridPtsSortedHeightY <= 0)
                return double.NegativeInfinity;

            GeoidGridCell gridCell = Utils.GetGeoidGridCell(testPointLL, GridPtsSorted, GridPtsSortedWidthX, GridPtsSortedHeightY);

            // A point for which no cell is found also gives NegativeInfinity.
            if (gridCell == null)
                return double.NegativeInfinity;

            return gridCell.CalculateElevationInGridCell(testPointLL, verticalDatumInterpolation);
        }
    }
}
