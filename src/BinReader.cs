/*
 * Reads a geoid grid file that has a 44-byte binary header followed by a row-major block of 4-byte
 * floats. ReadHeader fills a GeoidModelFile with the grid origin, spacing, counts and bounds.
 * CreateGrid later takes that same GeoidModelFile and a latitude/longitude box and returns the
 * samples covering the box, padded by a margin. It seeks row by row so that only the needed values
 * are read.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxteNor
{
    internal class BinReader
    {
        /// <summary>
        /// Read Header
        /// </summary>
        internal static bool ReadHeader(string fullName, ref GeoidModelFile gmf)
        {
            // The header is four doubles (start latitude, start longitude, latitude step,
            // longitude step) and then three Int32 values (row count, column count, a flag), which
            // is 32 + 12 = 44 bytes. CreateGrid skips exactly that many bytes.
            var dArr = new double[4];
            var lArr = new long[3];
            var info = new FileInfo(fullName);

            using (var br = new BinaryReader(File.OpenRead(info.FullName)))
            {
                for (var i = 0; i < 4; i++)
                {
                    dArr[i] = br.ReadDouble();
                }

                for (var i = 0; i < 3; i++)
                {
                    lArr[i] = br.ReadInt32();
                }
            }

            // if lat=43.066...,long=-89.156...
            // .bin file start at 44.000...,-91.000
            // SO start_long=-91.000
            var start_lat = dArr[0];
            var start_long = dArr[1];
            var delta_lat = dArr[2];
            var delta_long = dArr[3];
            var num_lat = lArr[0];
            var num_long = lArr[1];
            var little_endian = lArr[2];

            // The far edge is the start plus step times count; for example, 44.0 + 0.25 * 8 gives
            // 46.0.
            var end_lat = start_lat + delta_lat * num_lat;
            var end_long = start_long + delta_long * num_long;

            // Only values above 180 are shifted, so a start longitude of 269.0 becomes -91.0 while
            // -91.0 is left as it is.
            start_long = start_long > 180.0 ? start_long - 360.0 : start_long;
            end_long = end_long > 180.0 ? end_long - 360.0 : end_long;

            var point1 = new Point2d(start_lat, start_long);
            var point2 = new Point2d(end_lat, end_long);
            gmf.DisplayName = info.Name;
            gmf.DeltaLat = delta_lat;
            gmf.DeltaLon = delta_long;
            gmf.NumberLat = (int)num_lat;
            gmf.NumberLong = (int)num_long;
            gmf.LittleEndian = false;
            gmf.GeoidModelType = ModelType.KBin;
            // Both arrays hold latitude at index 0 and longitude at index 1, and CreateGrid
            // indexes them in that order.
            gmf.MinPoint = point1.ToArray();
            gmf.MaxPoint = point2.ToArray();

            gmf.DeltaLatI = GeoidModelLibrary.DecimalToArcSecond(delta_lat);
            gmf.DeltaLonI = GeoidModelLibrary.DecimalToArcSecond(delta_long);
            gmf.South = GeoidModelLibrary.DecimalToArcSecond(start_lat);
            // North and East are built by adding the integer step times the count to the converted
            // start, not by converting end_lat or end_long.
            gmf.North = GeoidModelLibrary.DecimalToArcSecond(start_lat) + (int)(gmf.DeltaLatI * num_lat);
            gmf.West = GeoidModelLibrary.DecimalToArcSecond(start_long);
            gmf.East = GeoidModelLibrary.DecimalToArcSecond(start_long) + (int)(gmf.DeltaLonI * num_long);
            gmf.Datum = "NAD83";

            // The caller gets the third header integer as a boolean, true only when it equals 1.
            return little_endian == 1;
        }

        /// <summary>
        /// Create Grid
        /// </summary>
        internal static List<Point3d> CreateGrid(string fileName, Point2d minLL, Point2d maxLL, GeoidModelFile gmf)
        {
            if (gmf.DeltaLat < 0)
            {
                // A negative step is only logged; the method still goes on to use it.
                Utils.WriteErrorLine("BinReader CreateGrid - DeltaLat is negative");
            }

            // Index to the first  grid point
            var gridPtsList = new List<Point3d>();
            var latMin_modelStart = minLL.Y - gmf.MinPoint[0];
            var longMin_modelStart = minLL.X - gmf.MinPoint[1];
            // The index lands one row before the row holding minLL. For example, with a start of
            // 44.0, a step of 0.25 and a minimum latitude of 45.1, floor(1.1 / 0.25) - 1 gives 3.
            int iin = (int)Math.Floor(latMin_modelStart / gmf.DeltaLat) - 1;
            int jin = (int)Math.Floor(longMin_modelStart / gmf.DeltaLon) - 1;
            // The clamp keeps the index in 0..count, so a box south or west of the model starts at
            // the first row or column.
            iin = Math.Min(Math.Max(0, iin), gmf.NumberLat);
            jin = Math.Min(Math.Max(0, jin), gmf.NumberLong);

            // Edge (latitude/longitude location) of starting cell
            double latMinEdge = gmf.MinPoint[0] + (iin * gmf.DeltaLat);
            double longMinEdge = gmf.MinPoint[1] + (jin * gmf.DeltaLon);

            // Number of grid points to extract
            int nRows = (int)Math.Ceiling((maxLL.Y - latMinEdge) / gmf.DeltaLat) + 4;
            int nColumns = (int)Math.Ceiling((maxLL.X - longMinEdge) / gmf.DeltaLon) + 4;
            nRows = Math.Min(nRows, gmf.NumberLat - iin);
            nColumns = Math.Min(nColumns, gmf.NumberLong - jin);
            // An empty list comes back only when both counts are zero.
            if (nRows == 0 && nColumns == 0)
            {
                return gridPtsList;
            }

            using (var br = new BinaryReader(File.OpenRead(fileName)))
            {
                // Skip to start
                br.BaseStream.Seek((44 + (4 * iin * gmf.NumberLong)), SeekOrigin.Begin);
                for (var i = 0; i < nRows; i++)
                {
                    double latIt = gmf.MinPoint[0] + ((iin + i) * gmf.DeltaLat);
                    // The column skip is relative, so it depends on the previous row's trailing
                    // skip having left the stream at the start of this row.
                    br.BaseStream.Seek((4 * jin), SeekOrigin.Current); // get to the start of first grid point in row

                    for (int iLon = 0; iLon < nColumns; ++iLon)
                    {
                        double longIt = (gmf.MinPoint[1] + ((jin + iLon) * gmf.DeltaLon));
                        // Each point stores longitude as X, latitude as Y and the raw float as Z.
                        double cGeoid_height = br.ReadSingle();

                        var p = new Point3d(longIt, latIt, cGeoid_height);
                        gridPtsList.Add(p);
                    }
                    // Skipping the unread tail of the row leaves the stream at column 0 of the
                    // next row.
                    br.BaseStream.Seek((4 * (gmf.NumberLong - jin - nColumns)), SeekOrigin.Current); // get to the end of last grid point in row
                }
            }

            Utils.IsPointsInGridsDebugOnly(minLL, maxLL, gridPtsList);

            return gridPtsList;
        }
    } 
} 
