/*
 * Holds a reader for a grid file laid out from 90 degrees latitude downward, along with a
 * BinaryReader helper that reads one sample at a given byte offset. ReadHeader reads the same
 * 44-byte header layout used by the bin format into a GeoidModelFile. CreateGrid works out row and
 * column indexes from the pole and from longitude 0. It then reads each sample by its absolute
 * offset through ReadBinary, as 4-byte floats or as byte-swapped 2-byte integers, depending on
 * LittleEndian.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxteNor
{
    /// <summary>
    /// Every call seeks to an absolute offset, so reads do not depend on where the stream currently
    /// is. Any failure is logged and returns NegativeInfinity, which means no height.
    /// </summary>
    internal static class BinaryReaderExtension
    {
        internal static double ReadBinary(this BinaryReader br, long off, int byteCount)
        {
            try
            {
                // The two bytes are reversed before BitConverter reads them. For example, stored
                // bytes 0x01 0x2C give 300 on a little-endian host.
                if (byteCount == 2)
                {
                    br.BaseStream.Seek(off, SeekOrigin.Begin);
                    var b = br.ReadBytes(2);
                    Array.Reverse(b);
                    // If fewer than two bytes remain, BitConverter throws, and the catch below
                    // turns that into NegativeInfinity.
                    return BitConverter.ToInt16(b, 0);
                }
                else
                {
                    // Every byte count other than 2 is read as a 4-byte float.
                    br.BaseStream.Seek(off, SeekOrigin.Begin);
                    return br.ReadSingle();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLine(e.Message);
            }
            return double.NegativeInfinity;
        }
    }

    internal class DatReader
    {
        /// <summary>
        /// Read Header
        /// </summary>
        /// <param name="fullName"></param>
        /// <param name="gmf"></param>
        /// <returns></returns>
        internal static bool ReadHeader(string fullName, ref GeoidModelFile gmf)
        {
            // The header has the same layout as the one BinReader reads: four doubles and then
            // three Int32 values.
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

            var start_lat = dArr[0];
            var start_long = dArr[1];
            var delta_lat = dArr[2];
            var delta_long = dArr[3];
            var num_lat = lArr[0];
            var num_long = lArr[1];
            var little_endian = lArr[2];

            var end_lat = start_lat + delta_lat * num_lat;
            var end_long = start_long + delta_long * num_long;

            // Unlike the other readers, these arrays hold longitude at index 0 and latitude at
            // index 1.
            gmf.MinPoint = new[] { start_long, start_lat };
            gmf.MaxPoint = new[] { end_long, end_lat };

            gmf.NumberLat = (int)num_lat;
            gmf.NumberLong = (int)num_long;
            gmf.DeltaLat = delta_lat;
            gmf.DeltaLon = delta_long;
            // The flag sets LittleEndian, which picks the 2-byte branch in CreateGrid, and it is
            // also returned to the caller.
            gmf.LittleEndian = (little_endian == 1);
            // Only bounds, counts, steps, the flag and the datum label are set here; DisplayName
            // and GeoidModelType are left unchanged.
            gmf.Datum = "LL84";

            return (little_endian == 1);
        }

        /// <summary>
        /// Create Grid
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="minLL"></param>
        /// <param name="maxLL"></param>
        /// <param name="gmf"></param>
        /// <returns></returns>
        internal static List<Point3d> CreateGrid(string fileName, Point2d minLL, Point2d maxLL, GeoidModelFile gmf)
        {
            var gridPtsList = new List<Point3d>();
            // The step is forced negative, and because it is written back to gmf, later calls see
            // the negative value too.
            gmf.DeltaLat = gmf.DeltaLat > 0.0 ? -gmf.DeltaLat : gmf.DeltaLat;

            // Index to the start of  grid points
            var latMin_modelStart = minLL.Y - 90d;
            var longMin_modelStart = minLL.X;
            // Rows are counted down from 90 degrees. For example, a step of -0.25 and a minimum
            // latitude of 45.1 give ceil(179.6) = 180, which is row 180 at 45.0, the row at or
            // just south of the box.
            var iin = (long)Math.Ceiling(latMin_modelStart / gmf.DeltaLat);
            // Columns are counted from longitude 0 in whole steps, taking the floor, so the first
            // column is at or west of minLL.X.
            var jin = (long)Math.Floor(longMin_modelStart / gmf.DeltaLon);

            // Number of grid points to extract
            var nRows = Math.Ceiling((maxLL.Y - minLL.Y) / Math.Abs(gmf.DeltaLat)) + 2.0;
            var nColumns = Math.Ceiling((maxLL.X - minLL.X) / gmf.DeltaLon) + 2.0;

            // the bin file has a 44 byte header
            var headerBinoff = gmf.GeoidModelType == ModelType.KBin ? 44 : 0;

            nRows = nRows < 2 ? 2 : nRows;
            nColumns = nColumns < 2 ? 2 : nColumns;

            if (gmf.NumberLat > 0)
            {
                nRows = Math.Min(nRows, gmf.NumberLat + 2);
            }
            if (gmf.NumberLong > 0)
            {
                nColumns = Math.Min(nColumns, gmf.NumberLong + 2);
            }

            using (var br = new BinaryReader(File.OpenRead(fileName)))
            {
                for (var i = 0; i < nRows; i++)
                {
                    // Because the row index is iin - i, latitude rises with i; row 179 in the
                    // example is at 45.25.
                    double latIt = 90 + (iin - i) * gmf.DeltaLat;
                    for (var iLon = 0; iLon < nColumns; ++iLon)
                    {
                        var longIt = (jin + iLon) * gmf.DeltaLon;

                        var geoidElev = double.NegativeInfinity;
                        if (!gmf.LittleEndian)
                        {
                            // Float rows are NumberLong + 2 values wide, and one extra value is
                            // skipped. For example, column 10 of row 5 with NumberLong 100 is at
                            // byte 4 * (10 + 510 + 1) = 2084 past headerBinoff.
                            geoidElev = br.ReadBinary(headerBinoff + 4L * (jin + iLon + (iin - i) * (gmf.NumberLong + 2) + 1), 4);
                        }
                        else
                        {
                            // This branch reads 2-byte integers from byte 0 in rows NumberLong
                            // wide and scales them by 0.01. A failed read stays NegativeInfinity
                            // after scaling.
                            geoidElev = br.ReadBinary(2L * (jin + iLon + (iin - i) * gmf.NumberLong), 2) * 0.01;
                        }

                        var p = new Point3d(longIt, latIt, geoidElev);
                        gridPtsList.Add(p);
                    }
                }
            }

            Utils.IsPointsInGridsDebugOnly(minLL, maxLL, gridPtsList);

            return gridPtsList;
        }
    }
}
