using System;

namespace IxteNor
{
    public enum ModelType
    {
        KNone,
        KDat,
        KBin,
        KIsg,
        KIsg2,
        KOsgm,
        KGri,
        KByn
    }

    /// <summary>
    /// A geoid model file and what its reader's ReadHeader found in it. The layout of MinPoint and
    /// MaxPoint depends on the reader.
    /// </summary>
    public class GeoidModelFile
    {
        public string FileName { get; set; }
        public string DisplayName { get; set; }
        public string Datum { get; set; }
        public ModelType GeoidModelType { get; set; }
        public double[] MinPoint { get; set; }
        public double[] MaxPoint { get; set; }
        public double DeltaLat { get; set; }
        public double DeltaLon { get; set; }
        public int NumberLat { get; set; }
        public int NumberLong { get; set; }
        public int DeltaLatI { get; set; }
        public int DeltaLonI { get; set; }
        public int North { get; set; }
        public int South { get; set; }
        public int East { get; set; }
        public int West { get; set; }
        public int ByteCount { get; set; }
        public bool LittleEndian { get; set; }
    }

    public static class GeoidModelLibrary
    {
        /// <summary>
        /// Whole arc-seconds, rounded to the nearest, so that 1/60 degree gives 60 and not 59.
        /// </summary>
        public static int DecimalToArcSecond(double degrees)
        {
            return (int)Math.Round(degrees * 3600.0);
        }
    }
}
