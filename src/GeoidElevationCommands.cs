/*
 * Prompts for a source and a target geoid model file, then reports, for each point the user picks,
 * how much its elevation changes between the two models and what the new elevation is. OpenModel
 * turns each answer into a GeoidModelFile and chooses a header reader by the file's extension; the
 * reader fills that same object through a ref argument. Cancelling either file prompt, or naming a
 * missing or unknown file, ends the command before any point is asked for.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System;
using System.IO;

namespace IxteNor
{
    public class GeoidElevationCommands
    {
        /// <summary>
        /// Asks for the source and the target geoid model files (an empty answer is no model), then
        /// writes the elevation change at each point picked.
        /// </summary>
        [CommandMethod("GEOIDELEVATION")]
        public void GeoidElevation()
        {
            var editor = Application.DocumentManager.MdiActiveDocument.Editor;
            var source = OpenModel(editor, "\nSource geoid model file <none>: ");
            // Both models must open before the tool is built, so a null from either one stops the
            // command.
            if (source == null)
                return;
            var target = OpenModel(editor, "\nTarget geoid model file <none>: ");
            if (target == null)
                return;

            var tool = new GeoidElevationTool(source, target);
            // Asks again after each point, and the first answer whose status is not OK ends the
            // loop.
            for (var picked = editor.GetPoint("\nPick a point: "); picked.Status == PromptStatus.OK; picked = editor.GetPoint("\nPick a point: "))
            {
                double delta = tool.GetElevationDelta(picked.Value).Z;
                // Invariant formatting writes a period as the decimal separator, whatever the
                // culture.
                Utils.WriteLine(FormattableString.Invariant($"Elevation change: {delta}, new elevation: {picked.Value.Z + delta}"));
            }
        }

        /// <summary>
        /// The model in the file that the user names, a KNone model for an empty answer, or null when
        /// the command ends.
        /// </summary>
        static GeoidModelFile OpenModel(Editor editor, string prompt)
        {
            var answer = editor.GetString(prompt);
            if (answer.Status != PromptStatus.OK)
                return null;

            var gmf = new GeoidModelFile { FileName = answer.StringResult };
            // An empty answer skips the file checks, and the object keeps the default type, KNone.
            if (gmf.FileName == "")
                return gmf;
            if (!File.Exists(gmf.FileName))
            {
                Utils.WriteErrorLine($"File not found: {gmf.FileName}");
                return null;
            }

            // The extension is lower-cased, so .BIN and .bin pick the same reader.
            switch (Path.GetExtension(gmf.FileName).ToLowerInvariant())
            {
                case ".bin":
                    BinReader.ReadHeader(gmf.FileName, ref gmf);
                    break;
                case ".byn":
                    BynReader.ReadHeader(gmf.FileName, ref gmf);
                    break;
                case ".dat":
                    DatReader.ReadHeader(gmf.FileName, ref gmf);
                    // This is set after ReadHeader, so the type is KDat whatever DatReader leaves
                    // in it.
                    gmf.GeoidModelType = ModelType.KDat;
                    break;
                case ".isg":
                    IsgReader.ReadHeader(gmf.FileName, ref gmf);
                    break;
                case ".gri":
                    GriReader.ReadHeader(gmf.FileName, ref gmf);
                    break;
                case ".txt":
                case ".csv":
                    OsgmReader.ReadHeader(gmf.FileName, ref gmf);
                    break;
                default:
                    Utils.WriteErrorLine($"Not a geoid model file: {gmf.FileName}");
                    return null;
            }
            return gmf;
        }
    }
}
