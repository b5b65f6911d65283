/*
 * Each test writes a small synthetic geoid model file to the temp folder. ReadHeader then fills a
 * GeoidModelFile by ref, and CreateGrid receives two corner points and returns Point3d nodes.
 * AssertNodes checks those nodes against the expected axes. Each height is a formula of row and
 * column, so a row read from the wrong end or a shifted column shows up as a wrong height. The Dat
 * grid test sets its GeoidModelFile by hand, and the OSGM CreateGrid takes none.
 */
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace IxteNor.Tests
{
    public class ReaderTests
    {
        internal static string WriteFile(string name, Action<BinaryWriter> write)
        {
            // A new Guid in front of the extension gives each call a fresh file name, and the
            // using block closes the file before its path is returned.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
            using (var bw = new BinaryWriter(File.Create(path)))
                write(bw);
            return path;
        }

        /// <summary>
        /// Write(byte[]) emits the raw bytes with no length prefix, unlike Write(string), and
        /// GetBytes adds no byte-order mark, so the file holds exactly the text.
        /// </summary>
        internal static string WriteText(string name, string text) => WriteFile(name, bw => bw.Write(System.Text.Encoding.UTF8.GetBytes(text)));

        /// <summary>
        /// Writes a 44-byte little-endian header: four doubles (south, west, then the same step for
        /// latitude and longitude) and three ints (rows, columns, and a flag that the Dat header
        /// test reads as big-endian when 0).
        /// </summary>
        static void WriteBinHeader(BinaryWriter bw, double south, double west, double step, int rows, int columns, int endianFlag)
        {
            foreach (var d in new[] { south, west, step, step })
                bw.Write(d);
            foreach (var i in new[] { rows, columns, endianFlag })
                bw.Write(i);
        }

        /// <summary>
        /// The points are the nodes at xs by ys, each once, with height(x index, y index).
        /// </summary>
        internal static void AssertNodes(List<Point3d> points, double[] xs, double[] ys, Func<int, int, double> height)
        {
            // Both the distinct positions and the total count must equal the grid size, so a node
            // returned twice fails even if every other node is present.
            Assert.Equal(xs.Length * ys.Length, points.Select(p => (p.X, p.Y)).Distinct().Count());
            Assert.Equal(xs.Length * ys.Length, points.Count);
            foreach (var p in points)
            {
                // Matching within 1e-9 yields the indexes passed to height, so c counts along xs
                // and r along ys in the order given, not in file order.
                int c = Array.FindIndex(xs, x => Math.Abs(x - p.X) < 1e-9);
                int r = Array.FindIndex(ys, y => Math.Abs(y - p.Y) < 1e-9);
                Assert.True(c >= 0 && r >= 0, $"unexpected node {p.X}, {p.Y}");
                Assert.Equal(height(c, r), p.Z, 6);
            }
        }

        [Fact]
        public void BinReader_ReadsHeaderAndTheNodesAroundAnArea()
        {
            // 6 rows from 40 north and 6 columns from 269 (-91) east, a node every 0.5 degrees; the
            // height of row r, column c is r * 10 + c.
            var file = WriteFile(".bin", bw =>
            {
                WriteBinHeader(bw, 40, 269, 0.5, 6, 6, 1);
                for (var r = 0; r < 6; r++)
                    for (var c = 0; c < 6; c++)
                        bw.Write((float)(r * 10 + c));
            });

            var gmf = new GeoidModelFile();
            // ReadHeader fills gmf by ref and reports success; CreateGrid then reads with those
            // fields.
            Assert.True(BinReader.ReadHeader(file, ref gmf));
            Assert.Equal(ModelType.KBin, gmf.GeoidModelType);
            // West 269 comes back as -91, and the maxima add count × step: 40 + 6 × 0.5 = 43, -91
            // + 3 = -88.
            Assert.Equal(new[] { 40.0, -91.0 }, gmf.MinPoint);
            Assert.Equal(new[] { 43.0, -88.0 }, gmf.MaxPoint);
            Assert.Equal((6, 6, 0.5, 0.5), (gmf.NumberLat, gmf.NumberLong, gmf.DeltaLat, gmf.DeltaLon));
            Assert.Equal((1800, 1800, 144000, 154800, -327600, -316800), (gmf.DeltaLatI, gmf.DeltaLonI, gmf.South, gmf.North, gmf.West, gmf.East));

            // The area lies in the cell -89.5..-89 by 41.5..42, and the nodes reach one step
            // beyond it on every side. Rows count from the south: latitude 41 is row (41 - 40) /
            // 0.5 = 2 and longitude -90 is column 2, hence (r + 2) × 10 + c + 2.
            var points = BinReader.CreateGrid(file, new Point2d(-89.4, 41.6), new Point2d(-89.1, 41.9), gmf);
            AssertNodes(points, new[] { -90, -89.5, -89, -88.5 }, new[] { 41, 41.5, 42, 42.5 }, (c, r) => (r + 2) * 10 + c + 2);
        }

        [Fact]
        public void BynReader_ReadsHeaderAndTheNodesAroundAnArea()
        {
            // 10..11 north, 20..21 east, a node every 900 arc-seconds; rows from the north, the height
            // of row r, column c is r * 10 + c + 0.125 m.
            var file = WriteFile(".byn", bw =>
            {
                // South, north, west and east in arc-seconds: 36000 / 3600 = 10, 39600 = 11, 72000
                // = 20, 75600 = 21 degrees.
                foreach (var i in new[] { 36000, 39600, 72000, 75600 })
                    bw.Write(i);
                // Spacing of 900 arc-seconds is 0.25 degrees, giving (11 - 10) / 0.25 + 1 = 5 rows
                // and columns.
                bw.Write((short)900);
                bw.Write((short)900);
                // Padding and the shorts below bring the header to 80 bytes before the heights;
                // the asserts tie the 4 to ByteCount.
                bw.Write(new byte[12]);
                bw.Write((short)4);
                bw.Write(new byte[10]);
                bw.Write((short)1);
                bw.Write((short)0);
                bw.Write((short)1);
                bw.Write(new byte[30]);
                // Four-byte ints in thousandths of a metre: row 0, column 1 is 1125, read as
                // 1.125.
                for (var r = 0; r < 5; r++)
                    for (var c = 0; c < 5; c++)
                        bw.Write((r * 10 + c) * 1000 + 125);
            });

            var gmf = new GeoidModelFile();
            Assert.True(BynReader.ReadHeader(file, ref gmf));
            Assert.Equal(ModelType.KByn, gmf.GeoidModelType);
            Assert.Equal(new[] { 10.0, 20.0 }, gmf.MinPoint);
            Assert.Equal(new[] { 11.0, 21.0 }, gmf.MaxPoint);
            Assert.Equal((5, 5, 0.25, 0.25, 900, 900), (gmf.NumberLat, gmf.NumberLong, gmf.DeltaLat, gmf.DeltaLon, gmf.DeltaLatI, gmf.DeltaLonI));
            Assert.Equal(("NAD83", 4, true), (gmf.Datum, gmf.ByteCount, gmf.LittleEndian));

            // The area sits in the cell 20.5..20.75 by 10.5..10.75, and one node beyond it comes
            // back on each side. Latitude 11 is row 0 and longitude 20.25 is column 1, which is
            // why the expected height adds 1.125.
            var points = BynReader.CreateGrid(file, new Point2d(20.6, 10.6), new Point2d(20.7, 10.7), gmf);
            AssertNodes(points, new[] { 20.25, 20.5, 20.75, 21 }, new[] { 11, 10.75, 10.5, 10.25 }, (c, r) => r * 10 + c + 1.125);
        }

        [Fact]
        public void DatReader_ReadsTheHeaderOfABinFile()
        {
            var file = WriteFile(".bin", bw => WriteBinHeader(bw, -90, 0, 45, 5, 8, 0));

            var gmf = new GeoidModelFile();
            // The fields are filled even though the call returns false for this file.
            Assert.False(DatReader.ReadHeader(file, ref gmf));
            // Here MinPoint holds west then south; the maxima are 0 + 8 × 45 = 360 and -90 + 5 ×
            // 45 = 135.
            Assert.Equal(new[] { 0.0, -90.0 }, gmf.MinPoint);
            Assert.Equal(new[] { 360.0, 135.0 }, gmf.MaxPoint);
            Assert.Equal((5, 8, 45.0, 45.0, false), (gmf.NumberLat, gmf.NumberLong, gmf.DeltaLat, gmf.DeltaLon, gmf.LittleEndian));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DatReader_ReadsTheNodesAroundAnAreaInEitherLayout(bool shortLayout)
        {
            // A global grid, rows from 90 southwards every 45 degrees, columns from 0 eastwards every
            // 90; the height of row r (from the north), column c is r + c / 10.
            var file = WriteFile(".dat", bw =>
            {
                for (var r = 0; r < 5; r++)
                {
                    // In the float layout each row is wrapped in a pair of ints giving its length,
                    // 4 floats × 4 bytes = 16.
                    if (!shortLayout)
                        bw.Write(16);
                    for (var c = 0; c < 4; c++)
                    {
                        if (shortLayout)
                            bw.Write(BitConverter.GetBytes((short)((r + c / 10.0) * 100)).Reverse().ToArray());
                        else
                            bw.Write((float)(r + c / 10.0));
                    }
                    if (!shortLayout)
                        bw.Write(16);
                }
            });
            // The layout comes from these fields alone, and LittleEndian is true only for the
            // short layout.
            var gmf = new GeoidModelFile { GeoidModelType = ModelType.KDat, DeltaLat = 45, DeltaLon = 90, NumberLat = 5, NumberLong = 4, LittleEndian = shortLayout };

            // Longitude 10..80 lies in the first column cell and latitude -30..30 spans two cells;
            // the nodes run one step further east and north only, to 180 and 90. Latitude -45 is
            // row (90 + 45) / 45 = 3 from the north, hence 3 - r.
            var points = DatReader.CreateGrid(file, new Point2d(10, -30), new Point2d(80, 30), gmf);
            AssertNodes(points, new[] { 0.0, 90, 180 }, new[] { -45.0, 0, 45, 90 }, (c, r) => 3 - r + c / 10.0);

            // At the south pole past the last column the read runs off the end of the file: no height.
            var edge = DatReader.CreateGrid(file, new Point2d(300, -80), new Point2d(350, -70), gmf);
            // Longitude 450 is column 450 / 90 = 5, past the columns 0 to 3 written per row, in
            // the last row.
            Assert.True(double.IsNegativeInfinity(edge.Single(p => p.X == 450 && p.Y == -90).Z));
        }

        /// <summary>
        /// A 3 by 3 grid in format 1.0 with rows from the north; its centre value equals nodata.
        /// </summary>
        internal const string Isg1 = @"begin_of_head ================================================
model name     : test
lat min        =   45.000000
lat max        =   46.000000
lon min        =   10.000000
lon max        =   11.000000
delta lat      =    0.500000
delta lon      =    0.500000
nrows          =          3
ncols          =          3
nodata         = -9999.0000
ISG format     =        1.0
end_of_head ==================================================
   1.0000   2.0000   3.0000
   4.0000 -9999.0000   6.0000
   7.0000   8.0000   9.0000
";

        [Fact]
        public void IsgReader_ReadsFormat1WithANodataNode()
        {
            var file = WriteText(".isg", Isg1);

            var gmf = new GeoidModelFile();
            Assert.True(IsgReader.ReadHeader(file, ref gmf));
            Assert.Equal(ModelType.KIsg, gmf.GeoidModelType);
            Assert.Equal(new[] { 45.0, 10.0 }, gmf.MinPoint);
            Assert.Equal(new[] { 46.0, 11.0 }, gmf.MaxPoint);
            Assert.Equal((3, 3, 0.5, 0.5), (gmf.NumberLat, gmf.NumberLong, gmf.DeltaLat, gmf.DeltaLon));

            var points = IsgReader.CreateGrid(file, new Point2d(10.2, 45.2), new Point2d(10.8, 45.8), gmf);
            // The area covers the whole grid, so all nine nodes return; row 0 is latitude 46, and
            // the nodata node reads as negative infinity.
            AssertNodes(points, new[] { 10, 10.5, 11 }, new[] { 46, 45.5, 45.0 }, (c, r) => c == 1 && r == 1 ? double.NegativeInfinity : r * 3 + c + 1);
        }

        [Fact]
        public void IsgReader_ReadsFormat2InDegreesMinutesSeconds()
        {
            var file = WriteText(".isg", @"begin_of_head ================================================
ISG format     : 2.0
coord units    : dms
lat min        : 45°00'00""
lat max        : 45°45'00""
lon min        : -10°30'00""
lon max        : -9°45'00""
delta lat      : 0°15'00""
delta lon      : 0°15'00""
nrows          : 4
ncols          : 4
nodata         : -9999.0000
end_of_head ==================================================
 1 2 3 4
 5 6 7 8
 9 10 11 12
 13 14 15 16
");

            var gmf = new GeoidModelFile();
            Assert.True(IsgReader.ReadHeader(file, ref gmf));
            Assert.Equal(ModelType.KIsg2, gmf.GeoidModelType);
            // The sign applies to the whole angle: -10°30' is -10.5, not -10 + 0.5, and 0°15'
            // gives the 0.25 spacing.
            Assert.Equal(new[] { 45.0, -10.5 }, gmf.MinPoint);
            Assert.Equal(new[] { 45.75, -9.75 }, gmf.MaxPoint);
            Assert.Equal((4, 4, 0.25, 0.25), (gmf.NumberLat, gmf.NumberLong, gmf.DeltaLat, gmf.DeltaLon));

            // The area is in the south-west cell: the nodes one further north and east come too.
            var points = IsgReader.CreateGrid(file, new Point2d(-10.45, 45.05), new Point2d(-10.3, 45.2), gmf);
            // Latitude 45.5 is row (45.75 - 45.5) / 0.25 = 1 from the north, so the first expected
            // height is the 5 on the second data line.
            AssertNodes(points, new[] { -10.5, -10.25, -10 }, new[] { 45.5, 45.25, 45 }, (c, r) => (r + 1) * 4 + c + 1);
        }

        /// <summary>
        /// South 50, north 51.5, west 0, east 4, then spacings 0.5 and 1; the 20 values form 4 rows
        /// of 5 that run across line breaks.
        /// </summary>
        internal static string WriteGri() => WriteText(".gri", @"50 51.5 0 4 0.5 1
9 9 9 9 9 4
8 6 5 9
3 6 4 7 9 0 2
1 8 9
");

        [Fact]
        public void GriReader_ReadsRowsThatWrapOverLines()
        {
            var file = WriteGri();

            var gmf = new GeoidModelFile();
            Assert.True(GriReader.ReadHeader(file, ref gmf));
            Assert.Equal(ModelType.KGri, gmf.GeoidModelType);
            Assert.Equal(new[] { 50.0, 0.0 }, gmf.MinPoint);
            Assert.Equal(new[] { 51.5, 4.0 }, gmf.MaxPoint);
            Assert.Equal((4, 5, 0.5, 1.0), (gmf.NumberLat, gmf.NumberLong, gmf.DeltaLat, gmf.DeltaLon));

            // Read across the breaks, the rows are 9 9 9 9 9, 4 8 6 5 9, 3 6 4 7 9 and 0 2 1 8 9,
            // northern first; these are the first four columns of the last three.
            var heights = new double[,] { { 4, 8, 6, 5 }, { 3, 6, 4, 7 }, { 0, 2, 1, 8 } };
            // The area spans cells 0..2 east and 50..50.5 north, and the nodes go one step further
            // east and north, to 3 and 51.
            var points = GriReader.CreateGrid(file, new Point2d(0.2, 50.1), new Point2d(1.8, 50.4), gmf);
            AssertNodes(points, new[] { 0.0, 1, 2, 3 }, new[] { 51, 50.5, 50.0 }, (c, r) => heights[r, c]);
        }

        [Fact]
        public void OsgmReader_ReadsNodesAsNorthingEasting()
        {
            // Eastings 0..5000 fastest, northings 0..2000; the height is E / 1000 + N / 100.
            var lines = new List<string> { "Point_ID,ETRS89_Easting,ETRS89_Northing,ETRS89_OSGB36_EShift,ETRS89_OSGB36_NShift,ETRS89_ODN_HeightShift,Height_Datum_Flag" };
            for (var n = 0; n <= 2; n++)
                for (var e = 0; e <= 5; e++)
                    lines.Add($"{lines.Count},{e * 1000},{n * 1000},96.1,-71.2,{e + n * 10}.5,1");
            var file = WriteText(".csv", string.Join("\n", lines));

            var gmf = new GeoidModelFile();
            Assert.True(OsgmReader.ReadHeader(file, ref gmf));
            Assert.Equal(ModelType.KOsgm, gmf.GeoidModelType);
            Assert.Equal(new[] { 0.0, 0.0 }, gmf.MinPoint);
            // The extents are easting then northing in metres.
            Assert.Equal(new[] { 5000.0, 2000.0 }, gmf.MaxPoint);

            // Points come back with X as northing and Y as easting, so this area spans northings
            // 500..900 and eastings 1200..1800.
            var points = OsgmReader.CreateGrid(file, new Point2d(500, 1200), new Point2d(900, 1800));
            // The first lambda argument indexes xs, the northings: northing 1000, easting 2000
            // gives 2 + 10 + 0.5.
            AssertNodes(points, new[] { 0.0, 1000, 2000 }, new[] { 0.0, 1000, 2000, 3000 }, (n, e) => e + n * 10 + 0.5);
        }
    }
}
