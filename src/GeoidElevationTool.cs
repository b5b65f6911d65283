/*
 * Computes the vertical difference between two geoid models at a drawing point, scaled to drawing
 * units. SetupTransformation must run first, since every piece of state is static and shared by
 * all instances. It builds a transformation from the drawing's coordinate system, named by CGEOCS,
 * to a geographic system. It then sets the latitude/longitude box, stores both models and their
 * interpolation modes, and reads each model's grid through the reader chosen by its type.
 * GetElevationDelta later maps a point into that box and interpolates a height in each grid.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using UnitCode = Autodesk.Infrastructure.SpatialReferenceMgd.UnitCode;

namespace IxteNor
{
    public class GeoidElevationTool
    {
        private const UnitCode MeterUnitCode = (UnitCode)1;
        private const UnitCode FootUnitCode = (UnitCode)2;
        private const CoordinateReferenceSystemDefinitionType DatumLookupDefinitionType = (CoordinateReferenceSystemDefinitionType)2;

        /// <summary>
        /// These fields are static, so a call to SetupTransformation through any instance replaces
        /// the models, grids and box for all of them.
        /// </summary>
        private static CoordinateReferenceSystemTransformation TransformLatLong;
        private static VerticalDatumInterpolation verticalDatumInterpolationSource;
        private static VerticalDatumInterpolation verticalDatumInterpolationTarget;

        private static GeoidModelFile Source = null;
        private static GeoidModelFile Target = null;

        private static GeoidModelGridInfo SourceGridInfo = null;
        private static GeoidModelGridInfo TargetGridInfo = null;

        private static Point2d MinLL;
        private static Point2d MaxLL;
        private static double ScaleFromMeterToDrawingUnit = 1.0;

        public enum VerticalDatumInterpolation
        {
            Init = -1,
            Bilinear = 0,
            InverseDistanceWeighted = 1
        }

        public GeoidElevationTool()
        {

        }

        public GeoidElevationTool(GeoidModelFile gmSource, GeoidModelFile gmTarget)
        {
            // Passing empty extents makes the box come from the models' own bounds; this
            // constructor also fixes meters and inverse-distance weighting for both models.
            SetupTransformation(gmSource, gmTarget, new Extents3d(), MeterUnitCode, (int)VerticalDatumInterpolation.InverseDistanceWeighted, (int)VerticalDatumInterpolation.InverseDistanceWeighted);
        }

        public Point2d ToLLPoint2d(Point3d pt)
        {
            Point2d llPoint;

            // KOsgm points are not transformed; their Y becomes X and their X becomes Y. Every
            // other type goes through TransformLatLong.
            if (Source.GeoidModelType == ModelType.KOsgm)
            {
                llPoint = new(pt.Y, pt.X);
            }
            else
            {
                double pX = pt.X, pY = pt.Y;
                Utils.TransformNoException(TransformLatLong, ref pX, ref pY);
                llPoint = new(pX, pY);
            }
            return llPoint;
        }

        /// <summary>
        /// Calculates how much to adjust the elevation point
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public Vector3d GetElevationDelta(Point3d pt)
        {
            // Source and Target are null until SetupTransformation has run, so the property reads
            // below need that call first.
            Point2d testPointLL = ToLLPoint2d(pt);

            double heightAtP1 = 0;
            // A model of type KNone adds a height of 0, so only the other model's height counts.
            if (Source.GeoidModelType != ModelType.KNone)
            {
                heightAtP1 = SourceGridInfo.CalculateElevationInGridCell(testPointLL, verticalDatumInterpolationSource);
            }

            double heightAtP2 = 0;
            if (Target.GeoidModelType != ModelType.KNone)
            {
                heightAtP2 = TargetGridInfo.CalculateElevationInGridCell(testPointLL, verticalDatumInterpolationTarget);
            }

            // A NegativeInfinity from either grid means there is no height there, and the result
            // is a zero vector rather than an infinite shift.
            if (double.IsNegativeInfinity(heightAtP1) || double.IsNegativeInfinity(heightAtP2))
            {
                return Vector3d.ZAxis * 0;
            }

            // For example, a source height of 30.0 and a target height of 28.5 in feet give 1.5 *
            // 3.28084 = 4.92126 along Z.
            return Vector3d.ZAxis * (heightAtP1 - heightAtP2) * ScaleFromMeterToDrawingUnit;
        }

        /// <summary>
        /// This is a quadratic through samples at x = 0, 1 and 2, built from the first and second
        /// forward differences. For example, f = 1, 2, 4 at x = 0.5 gives 1 + 0.5 - 0.125 = 1.375.
        /// </summary>
        private double BiQuad(double x, double f0, double f1, double f2)
        {
            var firstTerm = f1 - f0;
            var secondTerm = f2 - f1 - firstTerm;

            return f0 + x * firstTerm + 0.5 * x * (x - 1) * secondTerm;
        }

        /// <summary>
        /// This is the Lagrange quadratic through pts[0..2], evaluated at pts[3].X. All four X
        /// values must differ, or the method returns -999; the array needs at least four points.
        /// </summary>
        private double BiQuad(Point2d[] pts)
        {
            var f_x_of_y = -999.0;

            if (pts[0].X != pts[1].X && pts[0].X != pts[2].X && pts[1].X != pts[2].X && pts[0].X != pts[3].X && pts[1].X != pts[3].X && pts[2].X != pts[3].X)
            {
                f_x_of_y = (pts[0].Y * (pts[3].X - pts[1].X) * (pts[3].X - pts[2].X)) / ((pts[0].X - pts[1].X) * (pts[0].X - pts[2].X));
                f_x_of_y += (pts[1].Y * (pts[3].X - pts[0].X) * (pts[3].X - pts[2].X)) / ((pts[1].X - pts[0].X) * (pts[1].X - pts[2].X));
                f_x_of_y += (pts[2].Y * (pts[3].X - pts[0].X) * (pts[3].X - pts[1].X)) / ((pts[2].X - pts[0].X) * (pts[2].X - pts[1].X));
            }
            return f_x_of_y;
        }

        public void SetupTransformation(GeoidModelFile sourceEm, GeoidModelFile targetEm, Extents3d exts, UnitCode sourceCSUnitCode, int verticalInterpolationSource, int verticalInterpolationTarget)
        {
            // conversion will always use the single trans matrix
            CoordinateReferenceSystemDefinition csSource = CoordinateReferenceSystemDefinition.Load(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CGEOCS").ToString());
            string sRefDatum = GetDatumCS(csSource);
            CoordinateReferenceSystemDefinition csLL84 = CoordinateReferenceSystemDefinition.Load(sRefDatum);
            TransformLatLong = CoordinateReferenceSystemTransformation.Load(csSource, csLL84);

            // All four corners are transformed, because a projected rectangle need not map onto an
            // axis-aligned latitude/longitude box. The box takes the min and max over all four.
            if (IsValidExtents(exts))
            {
                double maxX = exts.MaxPoint.X, maxY = exts.MaxPoint.Y;
                Utils.TransformNoException(TransformLatLong, ref maxX, ref maxY);

                double minX = exts.MinPoint.X, minY = exts.MinPoint.Y;
                Utils.TransformNoException(TransformLatLong, ref minX, ref minY);

                double TLx = exts.MinPoint.X, TLy = exts.MaxPoint.Y;
                Utils.TransformNoException(TransformLatLong, ref TLx, ref TLy);

                double BRx = exts.MaxPoint.X, BRy = exts.MinPoint.Y;
                Utils.TransformNoException(TransformLatLong, ref BRx, ref BRy);

                MinLL = new Point2d(Math.Min(Math.Min(minX, maxX), Math.Min(BRx, TLx)), Math.Min(Math.Min(minY, maxY), Math.Min(BRy, TLy)));
                MaxLL = new Point2d(Math.Max(Math.Max(minX, maxX), Math.Max(BRx, TLx)), Math.Max(Math.Max(minY, maxY), Math.Max(BRy, TLy)));
            }
            else
            {
                // Without extents, the box is the union of both models' bounds, or (0,0)-(0,0)
                // when neither model has usable bounds.
                GetModelLatLongBounds(sourceEm, targetEm, out var minLL, out var maxLL);
                MinLL = minLL;
                MaxLL = maxLL;
            }

            Source = sourceEm;
            Target = targetEm;
            verticalDatumInterpolationSource = (VerticalDatumInterpolation)verticalInterpolationSource;
            verticalDatumInterpolationTarget = (VerticalDatumInterpolation)verticalInterpolationTarget;

            ScaleFromMeterToDrawingUnit = 1.0;
            // Unit codes other than meter and foot leave the scale at 1.0.
            switch (sourceCSUnitCode)
            {
                case MeterUnitCode:
                    {
                        ScaleFromMeterToDrawingUnit = 1.0;
                        break;
                    }
                case FootUnitCode:
                    {
                        ScaleFromMeterToDrawingUnit = 3.28084;
                        break;
                    }
            }

            // The grids are built last because MakeGeoidGrid reads MinLL and MaxLL, which are set
            // above. A model of type KNone leaves its grid null.
            SourceGridInfo = null;
            if (Source.GeoidModelType != ModelType.KNone)
            {
                SourceGridInfo = MakeGeoidGrid(Source);
            }

            TargetGridInfo = null;
            if (Target.GeoidModelType != ModelType.KNone)
            {
                TargetGridInfo = MakeGeoidGrid(Target);
            }
        }

        public string GetDatumCS(CoordinateReferenceSystemDefinition csSource)
        {
            // NAD27 is returned as-is, before any system definitions are loaded.
            if (csSource.Id == "NAD27") return "NAD27";

            var listAllCS = CoordinateReferenceSystemDefinition.LoadAll();
            if (listAllCS == null || listAllCS.Count == 0)
            {
                MessageBox.Show("Coordinate Reference System definitions could not be loaded. " +
                    "Please verify your installation.", "Coordinate Reference System Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return "LL84";
            }
            else
            {
                // The first definition of the lookup type that shares the source's DatumId wins;
                // if none matches, the method falls back to LL84.
                foreach (var geographicCS in listAllCS.Where(def => (def.Type == DatumLookupDefinitionType)))
                {
                    if (geographicCS.DatumId == csSource.DatumId)
                    {
                        return geographicCS.Id;
                    }
                }

                return "LL84";
            }
        }

        static bool IsValidExtents(Extents3d exts)
        {
            // Any extents other than the default-constructed value count as given.
            return (exts != new Extents3d());
        }

        static void GetModelLatLongBounds(GeoidModelFile source, GeoidModelFile target, out Point2d minLL, out Point2d maxLL)
        {
            double minLat = double.MaxValue;
            double minLong = double.MaxValue;
            double maxLat = double.MinValue;
            double maxLong = double.MinValue;

            GeoidModelFile[] models = new GeoidModelFile[] { source, target };
            foreach (GeoidModelFile gm in models)
            {
                // Null models, models of type KNone and models whose point arrays have fewer than
                // two entries are skipped.
                if (gm == null || gm.GeoidModelType == ModelType.KNone || gm.MinPoint == null || gm.MinPoint.Length < 2 || gm.MaxPoint == null || gm.MaxPoint.Length < 2)
                    continue;

                // Index 0 is taken as latitude and index 1 as longitude. Taking the min and max of
                // both points means reversed corners still give a correct box.
                minLat = Math.Min(minLat, Math.Min(gm.MinPoint[0], gm.MaxPoint[0]));
                minLong = Math.Min(minLong, Math.Min(gm.MinPoint[1], gm.MaxPoint[1]));
                maxLat = Math.Max(maxLat, Math.Max(gm.MinPoint[0], gm.MaxPoint[0]));
                maxLong = Math.Max(maxLong, Math.Max(gm.MinPoint[1], gm.MaxPoint[1]));
            }

            if (minLat > maxLat || minLong > maxLong)
            {
                minLL = new Point2d();
                maxLL = new Point2d();
                return;
            }

            // The output Point2d puts longitude in X and latitude in Y, which is the order the
            // readers expect for minLL and maxLL.
            minLL = new Point2d(minLong, minLat);
            maxLL = new Point2d(maxLong, maxLat);
        }

        private GeoidModelGridInfo MakeGeoidGrid(GeoidModelFile gmf)
        {
            var gridPtsList = new List<Point3d>();
            var dataFile = gmf.FileName;

            //Read file, get grid points
            switch (gmf.GeoidModelType)
            {
                case ModelType.KDat:
                    {
                        gridPtsList = DatReader.CreateGrid(dataFile, MinLL, MaxLL, gmf);
                        break;
                    }
                case ModelType.KBin:
                    {
                        gridPtsList = BinReader.CreateGrid(dataFile, MinLL, MaxLL, gmf);
                        break;
                    }
                case ModelType.KIsg:
                    {
                        gridPtsList = IsgReader.CreateGrid(dataFile, MinLL, MaxLL, gmf);
                        break;
                    }
                case ModelType.KIsg2:
                    {
                        gridPtsList = IsgReader.CreateGrid(dataFile, MinLL, MaxLL, gmf);
                        break;
                    }
                case ModelType.KOsgm:
                    {
                        gridPtsList = OsgmReader.CreateGrid(dataFile, MinLL, MaxLL);
                        break;
                    }
                case ModelType.KGri:
                    {
                        gridPtsList = GriReader.CreateGrid(dataFile, MinLL, MaxLL, gmf);
                        break;
                    }
                case ModelType.KByn:
                    {
                        gridPtsList = BynReader.CreateGrid(dataFile, MinLL, MaxLL, gmf);
                        break;
                    }
            }

            return MakeGeoidGridHelper(gridPtsList);
        }

        static GeoidModelGridInfo MakeGeoidGridHelper(List<Point3d> gridPtsInput)
        {
            var gridInfo = new GeoidModelGridInfo();
            // Points are sorted by longitude and then by latitude, so each run of equal X is one
            // column going north.
            var sortedGridPts = gridPtsInput.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            gridInfo.GridPtsSorted = sortedGridPts;

            //grid Width
            int gridWidth = 0, gridHeight = 0;
            foreach (var p in sortedGridPts)
            {
                // Width counts the points that share the first X, which is the number of points in
                // one column. Height counts the points that share the first Y, which is the number
                // of columns. For example, 3 longitudes times 4 latitudes gives a width of 4 and a
                // height of 3.
                if (p.X.EqualsEx(sortedGridPts[0].X)) gridWidth++;
                if (p.Y.EqualsEx(sortedGridPts[0].Y)) gridHeight++;
            }

            gridInfo.GridPtsSortedWidthX = gridWidth;
            gridInfo.GridPtsSortedHeightY = gridHeight;

            // The log shows cell counts, which are one less than point counts.
            Utils.WriteLine($"grid size : {gridWidth - 1} x {gridHeight - 1}");

            return gridInfo;
        }
    }

}
