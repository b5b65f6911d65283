// Stand-in for the CAD host's API (Autodesk.AutoCAD.EditorInput): the command line is standard input and
// output, one answer a line.
using Autodesk.AutoCAD.Geometry;
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        None,
        OK,
        Cancel
    }

    public class PromptResult
    {
        public PromptStatus Status { get; init; }
        public string StringResult { get; init; }
    }

    public class PromptPointResult : PromptResult
    {
        public Point3d Value { get; init; }
    }

    public class Editor
    {
        public void WriteMessage(string message) => Console.Write(message);

        /// <summary>
        /// An empty line is an empty answer; the end of input cancels.
        /// </summary>
        public PromptResult GetString(string message)
        {
            WriteMessage(message);
            var line = Console.ReadLine();
            return new PromptResult { Status = line == null ? PromptStatus.Cancel : PromptStatus.OK, StringResult = line };
        }

        /// <summary>
        /// Reads a point as x,y,z. An empty line, the end of input or anything else is not OK.
        /// </summary>
        public PromptPointResult GetPoint(string message)
        {
            WriteMessage(message);
            var parts = (Console.ReadLine() ?? "").Split(',');
            var xyz = new double[3];
            var ok = parts.Length == 3;
            for (var i = 0; ok && i < 3; i++)
                ok = double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out xyz[i]);

            return ok ? new PromptPointResult { Status = PromptStatus.OK, Value = new Point3d(xyz[0], xyz[1], xyz[2]) }
                      : new PromptPointResult { Status = PromptStatus.None };
        }
    }
}
