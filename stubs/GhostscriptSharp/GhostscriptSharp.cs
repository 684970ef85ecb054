// Reemplazo de la biblioteca GhostscriptSharp, que el registro de paquetes no sirve.
// Solo los miembros que usa FormMain.GenerarVistaPrevia; la conversión la hace el programa `gs`
// (paquete ghostscript de Debian).
using System;
using System.Diagnostics;
using System.Drawing;
using GhostscriptSharp.Settings;

namespace GhostscriptSharp.Settings
{
    public enum GhostscriptDevices
    {
        jpeg
    }

    public enum GhostscriptPageSizes
    {
        a2
    }

    public class GhostscriptPageSize
    {
        public GhostscriptPageSizes Native { get; set; }
    }

    public class GhostscriptPages
    {
        public bool AllPages { get; set; } = true;
        public int Start { get; set; }
        public int End { get; set; }
    }
}

namespace GhostscriptSharp
{
    public class GhostscriptSettings
    {
        public GhostscriptDevices Device { get; set; }
        public GhostscriptPageSize Size { get; set; } = new GhostscriptPageSize();
        public GhostscriptPages Page { get; set; } = new GhostscriptPages();
        public Size Resolution { get; set; } = new Size(72, 72);
    }

    public static class GhostscriptWrapper
    {
        /// <summary>
        /// Convierte inputPath con gs según settings; outputPath admite el patrón %d de página.
        /// </summary>
        public static void GenerateOutput(string inputPath, string outputPath, GhostscriptSettings settings)
        {
            string argumentos = "-dSAFER -dBATCH -dNOPAUSE -q -sDEVICE=" + settings.Device
                + " -sPAPERSIZE=" + settings.Size.Native
                + " -r" + settings.Resolution.Width + "x" + settings.Resolution.Height;
            if (!settings.Page.AllPages)
                argumentos += " -dFirstPage=" + settings.Page.Start + " -dLastPage=" + settings.Page.End;
            argumentos += " -sOutputFile=\"" + outputPath + "\" \"" + inputPath + "\"";

            var inicio = new ProcessStartInfo("gs", argumentos) { UseShellExecute = false, RedirectStandardError = true };
            using (Process gs = Process.Start(inicio))
            {
                string error = gs.StandardError.ReadToEnd();
                gs.WaitForExit();
                if (gs.ExitCode != 0)
                    throw new InvalidOperationException("Ghostscript: " + error);
            }
        }
    }
}
