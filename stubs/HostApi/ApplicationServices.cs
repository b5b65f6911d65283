// Stand-in for the CAD host's API (Autodesk.AutoCAD.ApplicationServices): one drawing, whose system
// variables are kept in memory and whose command line is standard input and output.
using Autodesk.AutoCAD.EditorInput;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        public Editor Editor { get; } = new();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; } = new();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        static readonly Dictionary<string, object> SystemVariables = new();

        public static DocumentCollection DocumentManager { get; } = new();

        public static object GetSystemVariable(string name) => SystemVariables.GetValueOrDefault(name);

        public static void SetSystemVariable(string name, object value) => SystemVariables[name] = value;
    }
}
