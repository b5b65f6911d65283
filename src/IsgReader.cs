using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace IxteNor
{
    /// <summary>
    /// Reads ISG grids: a text header of "key = value" or "key : value" lines up to end_of_head, then
    /// the rows from "lat max" southwards, each from "lon min" eastwards. Here MinPoint and MaxPoint
    /// hold [latitude, longitude].
    /// </summary>
    internal class IsgReader
    {
        /// <summary>
        /// Read Header
        /// </summary>
        internal static bool ReadHeader(string fullName, ref GeoidModelFile gmf)
        {
            using (var reader = new StreamReader(fullName))
            {
                var header = ReadHeaderValues(reader);
                // Format 2.0 may give angles in degrees, minutes and seconds.
                bool dms = header.TryGetValue("coord units", out var units) && units == "dms";
                gmf.GeoidModelType = header.TryGetValue("ISG format", out var format) && format == "2.0" ? ModelType.KIsg2 : ModelType.KIsg;
                gmf.MinPoint = new[] { Angle(header["lat min"], dms), Angle(header["lon min"], dms) };
                gmf.MaxPoint = new[] { Angle(header["lat max"], dms), Angle(header["lon max"], dms) };
                gmf.DeltaLat = Angle(header["delta lat"], dms);
                gmf.DeltaLon = Angle(header["delta lon"], dms);
                gmf.NumberLat = int.Parse(header["nrows"], CultureInfo.InvariantCulture);
                gmf.NumberLong = int.Parse(header["ncols"], CultureInfo.InvariantCulture);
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
                var header = ReadHeaderValues(reader);
                double noData = header.TryGetValue("nodata", out var value) ? double.Parse(value, CultureInfo.InvariantCulture) : double.NaN;
                return GriReader.CreateGridFromRows(GriReader.Values(reader), minLL, maxLL, gmf, noData);
            }
        }

        /// <summary>
        /// Reads the header up to and including end_of_head, leaving the reader at the first row.
        /// </summary>
        static Dictionary<string, string> ReadHeaderValues(StreamReader reader)
        {
            var header = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string line;
            while ((line = reader.ReadLine()) != null && !line.Trim().StartsWith("end_of_head"))
            {
                int separator = line.IndexOfAny(new[] { '=', ':' });
                if (separator > 0)
                {
                    header[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
            return header;
        }

        /// <summary>
        /// Decimal degrees, or with dms for example 45°30'00" for 45.5.
        /// </summary>
        static double Angle(string value, bool dms)
        {
            if (!dms)
                return double.Parse(value, CultureInfo.InvariantCulture);

            var parts = value.TrimStart('-').Split(new[] { '°', '\'', '"' }, StringSplitOptions.RemoveEmptyEntries);
            double degrees = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                degrees += double.Parse(parts[i], CultureInfo.InvariantCulture) / Math.Pow(60, i);
            }
            return value.StartsWith("-") ? -degrees : degrees;
        }
    }
}
