// Stand-in for the CAD host's API (Autodesk.Infrastructure.SpatialReferenceMgd): a small catalogue of
// geographic (latitude/longitude) definitions. It shifts no datum: between two of them a transformation
// gives the coordinates as they are.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Infrastructure.SpatialReferenceMgd
{
    public enum UnitCode
    {
        Meter = 1,
        Foot = 2
    }

    public enum CoordinateReferenceSystemDefinitionType
    {
        Geographic = 2
    }

    public class CoordinateReferenceSystemDefinition
    {
        static readonly CoordinateReferenceSystemDefinition[] Catalogue =
        {
            new("LL84", "WGS84"),
            new("LL83", "NAD83"),
            new("NAD27", "NAD27")
        };

        CoordinateReferenceSystemDefinition(string id, string datumId)
        {
            Id = id;
            DatumId = datumId;
        }

        public string Id { get; }
        public string DatumId { get; }
        public CoordinateReferenceSystemDefinitionType Type => CoordinateReferenceSystemDefinitionType.Geographic;

        public static CoordinateReferenceSystemDefinition Load(string code) =>
            Catalogue.FirstOrDefault(definition => definition.Id == code) ?? throw new ArgumentException($"Unknown coordinate system code: {code}");

        public static List<CoordinateReferenceSystemDefinition> LoadAll() => Catalogue.ToList();
    }

    public class CoordinateReferenceSystemTransformation
    {
        public static CoordinateReferenceSystemTransformation Load(CoordinateReferenceSystemDefinition source, CoordinateReferenceSystemDefinition target) => new();

        /// <summary>
        /// x is longitude and y latitude; a latitude beyond the poles can't be transformed.
        /// </summary>
        public void Transform(ref double x, ref double y)
        {
            if (Math.Abs(y) > 90)
                throw new ArgumentOutOfRangeException(nameof(y), $"Latitude {y} is beyond the poles");
        }
    }
}
