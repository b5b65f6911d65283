using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace IxteNor
{
    /// <summary>
    /// Reads the combined OSTN15/OSGM15 data file: comma separated, one header line, then Point_ID,
    /// easting, northing, easting shift, northing shift, height shift and datum flag, with nodes every
    /// 1000 m. This model works in drawing coordinates, so points are (northing, easting, height) and
    /// MinPoint and MaxPoint hold [easting, northing].
    /// </summary>
    internal class OsgmReader
    {
        private const double NodeSpacing = 1000.0;

        /// <summary>
        /// Read Header
        /// </summary>
        internal static bool ReadHeader(string fullName, ref GeoidModelFile gmf)
        {
            double minE = double.MaxValue, minN = double.MaxValue, maxE = double.MinValue, maxN = double.MinValue;
            foreach (var record in Records(fullName))
            {
                minE = Math.Min(minE, record[1]);
                minN = Math.Min(minN, record[2]);
                maxE = Math.Max(maxE, record[1]);
                maxN = Math.Max(maxN, record[2]);
            }

            gmf.MinPoint = new[] { minE, minN };
            gmf.MaxPoint = new[] { maxE, maxN };
            gmf.GeoidModelType = ModelType.KOsgm;
            return true;
        }

        /// <summary>
        /// Create Grid. minLL.X and maxLL.X are northings, .Y eastings.
        /// </summary>
        internal static List<Point3d> CreateGrid(string fileName, Point2d minLL, Point2d maxLL)
        {
            // One extra node on every side of the nodes that cover the area.
            double minE = Math.Floor(minLL.Y / NodeSpacing) * NodeSpacing - NodeSpacing;
            double maxE = Math.Ceiling(maxLL.Y / NodeSpacing) * NodeSpacing + NodeSpacing;
            double minN = Math.Floor(minLL.X / NodeSpacing) * NodeSpacing - NodeSpacing;
            double maxN = Math.Ceiling(maxLL.X / NodeSpacing) * NodeSpacing + NodeSpacing;

            var gridPtsList = new List<Point3d>();
            foreach (var record in Records(fileName))
            {
                double easting = record[1], northing = record[2];
                if (easting >= minE && easting <= maxE && northing >= minN && northing <= maxN)
                {
                    gridPtsList.Add(new Point3d(northing, easting, record[5]));
                }
            }

            Utils.IsPointsInGridsDebugOnly(minLL, maxLL, gridPtsList);

            return gridPtsList;
        }

        static IEnumerable<double[]> Records(string fileName)
        {
            return File.ReadLines(fileName).Skip(1).Where(line => line.Trim() != "")
                .Select(line => line.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray());
        }
    }
}
