// Stand-in for the Pidify PDF layout library, written for this project; it draws through PdfSharpCore.
// Namespace Pidify.Canvases: the A4 document that areas draw on, and the font resolver it needs.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;

namespace Pidify.Canvases
{
    /// <summary>
    /// A PDF document of A4 portrait pages; areas draw on it and End saves it.
    /// </summary>
    public sealed class PdfSharpCanvas
    {
        private readonly PdfDocument document = new PdfDocument();
        private readonly List<XGraphics> graphics = new List<XGraphics>();

        static PdfSharpCanvas()
        {
            PidifyFontResolver.Install();
        }

        /// <summary>
        /// Graphics of the 1-based page, adding blank pages up to it.
        /// </summary>
        internal XGraphics GetGraphics(int page, out PdfPage pdfPage)
        {
            page = Math.Max(1, page);
            while (graphics.Count < page)
            {
                PdfPage added = document.AddPage();
                added.Size = PageSize.A4;
                added.Orientation = PageOrientation.Portrait;
                graphics.Add(XGraphics.FromPdfPage(added));
            }

            pdfPage = document.Pages[page - 1];
            return graphics[page - 1];
        }

        /// <summary>
        /// Saves the document to path; returns false, instead of throwing, when that fails.
        /// </summary>
        public bool End(string path)
        {
            try
            {
                PdfPage unused;
                GetGraphics(1, out unused);
                foreach (XGraphics gfx in graphics)
                {
                    gfx.Dispose();
                }

                document.Save(path);
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceError("Pidify: could not write " + path + ": " + e.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// Serves every family as DejaVu Sans (Linux) or Segoe UI / Arial (Windows), which have the
    /// subscript digits of gas names; italics are simulated.
    /// </summary>
    internal sealed class PidifyFontResolver : IFontResolver
    {
        internal const string Family = "Pidify Sans";
        private const string Regular = "Pidify-Regular";
        private const string Bold = "Pidify-Bold";

        // Absolute paths are tried as they are, bare names in the Windows fonts folder.
        private static readonly string[] RegularFiles =
            { "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", "segoeui.ttf", "arial.ttf" };
        private static readonly string[] BoldFiles =
            { "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf", "segoeuib.ttf", "arialbd.ttf" };

        public string DefaultFontName
        {
            get { return Family; }
        }

        internal static void Install()
        {
            try
            {
                GlobalFontSettings.FontResolver = new PidifyFontResolver();
            }
            catch (InvalidOperationException e)
            {
                Trace.TraceWarning("Pidify: font resolver already set: " + e.Message);
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? Bold : Regular, false, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            string windowsFonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            string path = (faceName == Bold ? BoldFiles : RegularFiles)
                .Where(f => Path.IsPathRooted(f) || windowsFonts.Length > 0)
                .Select(f => Path.IsPathRooted(f) ? f : Path.Combine(windowsFonts, f))
                .FirstOrDefault(File.Exists);
            if (path == null)
            {
                throw new FileNotFoundException("Pidify: no font file for " + faceName
                    + " (install fonts-dejavu-core)");
            }

            return File.ReadAllBytes(path);
        }
    }
}
