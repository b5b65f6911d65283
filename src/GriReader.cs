using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace IxteNor
{
    /// <summary>
    /// Reads GRAVSOFT grids: a first line of six numbers (south, north, west, east, latitude step,
    /// longitude step, in degrees), then the heights in free format, rows from north to south, each
    /// from west to east. Here MinPoint and MaxPoint hold [latitude, longitude].
    /// </summary>
    internal class GriReader
    {
        /// <summary>
        /// Read Header
        /// </summary>
        internal static bool ReadHeader(string fullName, ref GeoidModelFile gmf)
        {
            using (var reader = new StreamReader(fullName))
            {
                var header = Values(reader).Take(6).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                gmf.MinPoint = new[] { header[0], header[2] };
                gmf.MaxPoint = new[] { header[1], header[3] };
                gmf.DeltaLat = header[4];
                gmf.DeltaLon = header[5];
                gmf.NumberLat = (int)Math.Round((header[1] - header[0]) / header[4]) + 1;
                gmf.NumberLong = (int)Math.Round((header[3] - header[2]) / header[5]) + 1;
                gmf.GeoidModelType = ModelType.KGri;
            }
            return true;
        }

        /// <summary>
        /// Create Grid
        /// </summary>
        internal static List<Point3d> CreateGrid(string fileName, Point2d minLL, Point2d maxLL, GeoidModelFile gmf)
        {
            using (var reader = new StreamReader(fileName))
            {
                reader.ReadLine();
                return CreateGridFromRows(Values(reader), minLL, maxLL, gmf, double.NaN);
            }
        }

        /// <summary>
        /// Takes the nodes that cover minLL..maxLL, with one extra node on every side where the model
        /// has it, from heights given row by row from MaxPoint[0] southwards, each row from
        /// MinPoint[1] eastwards. A height equal to noData becomes NegativeInfinity.
        /// </summary>
        internal static List<Point3d> CreateGridFromRows(IEnumerable<string> values, Point2d minLL, Point2d maxLL, GeoidModelFile gmf, double noData)
        {
            double north = gmf.MaxPoint[0], west = gmf.MinPoint[1];
            int firstRow = Math.Max(0, (int)Math.Floor((north - maxLL.Y) / gmf.DeltaLat) - 1);
            int lastRow = Math.Min(gmf.NumberLat - 1, (int)Math.Ceiling((north - minLL.Y) / gmf.DeltaLat) + 1);
            int firstColumn = Math.Max(0, (int)Math.Floor((minLL.X - west) / gmf.DeltaLon) - 1);
            int lastColumn = Math.Min(gmf.NumberLong - 1, (int)Math.Ceiling((maxLL.X - west) / gmf.DeltaLon) + 1);

            var gridPtsList = new List<Point3d>();
            int index = 0;
            foreach (var value in values)
            {
                int row = index / gmf.NumberLong, column = index % gmf.NumberLong;
                index++;
                if (row > lastRow)
                    break;
                if (row < firstRow || column < firstColumn || column > lastColumn)
                    continue;

                double height = double.Parse(value, CultureInfo.InvariantCulture);
                gridPtsList.Add(new Point3d(west + column * gmf.DeltaLon, north - row * gmf.DeltaLat, height == noData ? double.NegativeInfinity : height));
            }

            Utils.IsPointsInGridsDebugOnly(minLL, maxLL, gridPtsList);

            return gridPtsList;
        }

        /// <summary>
        /// The words of the rest of the text, whatever lines they stand on.
        /// </summary>
        internal static IEnumerable<string> Values(StreamReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                foreach (var value in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                    yield return value;
            }
        }
    }
}
