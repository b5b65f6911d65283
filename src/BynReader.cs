/*
 * Reads a geoid grid file whose header stores its bounds and steps as integer arc-seconds and
 * whose samples are Int32 values. ReadHeader turns the header into the fields of a GeoidModelFile.
 * CreateGrid then uses North, West, the integer steps and the counts to seek straight to the rows
 * and columns covering a latitude/longitude box. Rows run from north to south, so row indexes are
 * measured down from North.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IxteNor
{
    internal class BynReader
    {
        /// <summary>
        /// Read Header
        /// </summary>
        internal static bool ReadHeader(string fullName, ref GeoidModelFile gmf)
        {
          
            var info = new FileInfo(fullName);

            // The encoding only affects char and string reads, and this method reads only numbers.
            var enc = Encoding.UTF32;

            using (var br = new BinaryReader(File.OpenRead(info.FullName), enc))
            {
                // Fields are read strictly in file order; the reads whose results are discarded
                // only advance the stream past fields this code does not use.
                var south = br.ReadInt32();
                var north = br.ReadInt32();
                var west = br.ReadInt32();
                var east = br.ReadInt32();
                var delta_lat = br.ReadInt16();
                var delta_long = br.ReadInt16();
                br.ReadInt16();
                br.ReadInt16();
                br.ReadDouble();
                var data_offset = br.ReadInt16();
                br.ReadBytes(6);
                br.ReadInt16();
                br.ReadInt16();
                var datum_flag = br.ReadInt16(); // 0 for WGS84, 1 for NAD83
                br.ReadInt16();
                var endian_flag = br.ReadInt16();

                // Dividing the arc-second step by 3600 gives degrees; for example, a step of 60
                // gives 0.01666667 after rounding to 8 places.
                gmf.DeltaLat = Math.Round(delta_lat / 3600.0, 8);
                gmf.DeltaLon = Math.Round(delta_long / 3600.0, 8);
                // The count includes both edges; for example, south 162000, north 165600 and step
                // 60 give 3600 / 60 + 1 = 61 rows.
                gmf.NumberLat = (north - south) / delta_lat + 1;
                gmf.NumberLong = (east - west) / delta_long + 1;
                gmf.LittleEndian = (endian_flag == 1);

                // The bounds are held as [latitude, longitude] in degrees.
                gmf.MinPoint = new[] { south / 3600.0, west / 3600.0 };
                gmf.MaxPoint = new[] { north / 3600.0, east / 3600.0 };

                gmf.North = north;
                gmf.South = south;
                gmf.East = east;
                gmf.West = west;
                gmf.DeltaLatI = delta_lat;
                gmf.DeltaLonI = delta_long;
                // Only a flag value of 0 maps to WGS84; every other value maps to NAD83.
                gmf.Datum = datum_flag == 0 ? "WGS84" : "NAD83";
                gmf.ByteCount = data_offset;
                gmf.GeoidModelType = ModelType.KByn;
            }
            // This reader returns true whatever flags the header holds.
            return true;
        }

        /// <summary>
        /// Create Grid
        /// </summary>
        internal static List<Point3d> CreateGrid(string fileName, Point2d minLL, Point2d maxLL, GeoidModelFile gmf)
        {
            // The box is rounded outward to whole arc-seconds, taking the ceiling of the maximum
            // and the floor of the minimum, so the grid never falls short of it.
            int maxLatSec = (int)Math.Ceiling(maxLL.Y * 3600);
            int maxLonSec = (int)Math.Ceiling(maxLL.X * 3600);
            int minLatSec = (int)Math.Floor(minLL.Y * 3600);
            int minLonSec = (int)Math.Floor(minLL.X * 3600);

            var gridPtsList = new List<Point3d>();

            // Index to the first grid point
            int iin = gmf.North - maxLatSec;
            // The row offset is measured down from North, because rows run north to south, and the
            // column offset is measured east from West.
            int jin = minLonSec - gmf.West;
            // Integer division truncates, and the extra -1 adds one row of margin. For example,
            // North 165600, maxLatSec 165000 and a step of 60 give 600 / 60 - 1 = 9.
            iin = (iin / gmf.DeltaLatI) - 1;
            jin = (jin / gmf.DeltaLonI) - 1;
            // A box that lies above North or west of West gives a negative index, which the clamp
            // turns into 0.
            iin = Math.Min(Math.Max(0, iin), gmf.NumberLat);
            jin = Math.Min(Math.Max(0, jin), gmf.NumberLong);

            // Number of grid points to extract
            int nRows = (maxLatSec - minLatSec) / gmf.DeltaLatI + 4;
            int nColumns = (maxLonSec - minLonSec) / gmf.DeltaLonI + 4;
            nRows = nRows < 3 ? 3 : nRows;
            nColumns = nColumns < 3 ? 3 : nColumns;
            nRows = Math.Min(nRows, gmf.NumberLat - iin);
            nColumns = Math.Min(nColumns, gmf.NumberLong - jin);

            if (nRows == 0 && nColumns == 0)
                return gridPtsList;

            using (var br = new BinaryReader(File.OpenRead(fileName)))
            {
                // Skip to start
                br.BaseStream.Seek(80 + (4 * iin * gmf.NumberLong), SeekOrigin.Begin);

                for (int i = 0; i < nRows; i++)
                {
                    // Latitude falls as i grows; with the example above, row 9 is at (165600 -
                    // 540) / 3600 = 45.85 degrees.
                    double latIt = (gmf.North - ((iin + i) * gmf.DeltaLatI)) / 3600.0;
                    br.BaseStream.Seek((4 * jin), SeekOrigin.Current);
                    for (int iLon = 0; iLon < nColumns; ++iLon)
                    {
                        double longIt = (gmf.West + ((jin + iLon) * gmf.DeltaLonI)) / 3600.0;

                        // Samples are integers divided by 1000, so a stored -30512 becomes
                        // -30.512.
                        double cGeoid_height = br.ReadInt32() / 1000.0;   // geoid height in meters

                        var p = new Point3d(longIt, latIt, cGeoid_height);
                        gridPtsList.Add(p);
                    }
                    br.BaseStream.Seek((4 * (gmf.NumberLong - jin - nColumns)), SeekOrigin.Current); // get to the end of last grid point in row
                }
            }

            Utils.IsPointsInGridsDebugOnly(minLL, maxLL, gridPtsList);

            return gridPtsList;
        }
    }
}
