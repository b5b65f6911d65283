using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using static IxteNor.GeoidElevationTool.VerticalDatumInterpolation;

namespace IxteNor.Tests
{
    public class GridCellTests
    {
        /// <summary>
        /// The grid as the tool builds it from a reader's points.
        /// </summary>
        static GeoidModelGridInfo MakeGrid(List<Point3d> points)
        {
            var helper = typeof(GeoidElevationTool).GetMethod("MakeGeoidGridHelper", BindingFlags.NonPublic | BindingFlags.Static);
            return (GeoidModelGridInfo)helper.Invoke(null, new object[] { points });
        }

        [Fact]
        public void HeightsAreInterpolatedInTheCellThatHoldsThePoint()
        {
            // Nodes at longitudes 0..3 and latitudes 50, 50.5, 51; the cell from (0, 50) to (1, 50.5)
            // has the heights 0, 2 (east), 3 (north) and 6 (north-east).
            var file = ReaderTests.WriteGri();
            var gmf = new GeoidModelFile();
            GriReader.ReadHeader(file, ref gmf);
            var grid = MakeGrid(GriReader.CreateGrid(file, new Point2d(0.2, 50.1), new Point2d(1.8, 50.4), gmf));
            Assert.Equal((3, 4), (grid.GridPtsSortedWidthX, grid.GridPtsSortedHeightY));

            var inCell = new Point2d(0.5, 50.125);
            Assert.Equal(1.875, grid.CalculateElevationInGridCell(inCell, Bilinear), 9);
            Assert.Equal(2.4166666666666665, grid.CalculateElevationInGridCell(inCell, InverseDistanceWeighted), 9);

            // The north-east node lies on the grid's last lines and belongs to the last cell.
            var node = new Point2d(3, 51);
            Assert.Equal(5, grid.CalculateElevationInGridCell(node, Bilinear), 9);
            Assert.Equal(5, grid.CalculateElevationInGridCell(node, InverseDistanceWeighted), 9);

            Assert.Equal(double.NegativeInfinity, grid.CalculateElevationInGridCell(new Point2d(3.5, 50.2), InverseDistanceWeighted));
            Assert.Equal(double.NegativeInfinity, grid.CalculateElevationInGridCell(new Point2d(1, 49.9), Bilinear));
        }

        [Fact]
        public void ACellWithANodeWithoutHeightGivesNoHeight()
        {
            var file = ReaderTests.WriteText(".isg", ReaderTests.Isg1);
            var gmf = new GeoidModelFile();
            IsgReader.ReadHeader(file, ref gmf);
            var grid = MakeGrid(IsgReader.CreateGrid(file, new Point2d(10.2, 45.2), new Point2d(10.8, 45.8), gmf));

            // The node at (10.5, 45.5) has no height; even where its weight is 0 there is no height.
            Assert.Equal(double.NegativeInfinity, grid.CalculateElevationInGridCell(new Point2d(10.25, 45), Bilinear));
            Assert.Equal(double.NegativeInfinity, grid.CalculateElevationInGridCell(new Point2d(10, 45), InverseDistanceWeighted));
        }
    }
}
