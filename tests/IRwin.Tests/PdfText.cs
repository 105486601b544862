using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace IRwin.Tests
{
    /// <summary>
    /// Reads back the texts of a one-page PDF written by the reports.
    /// </summary>
    internal static class PdfText
    {
        /// <summary>
        /// The texts of the report's one page in drawing order. PdfSharpCore writes each string as
        /// the glyph ids of its font; the font's ToUnicode map turns them back into characters.
        /// </summary>
        internal static List<string> Read(string path)
        {
            var texts = new List<string>();
            using (PdfDocument document = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, document.PageCount);
                PdfPage page = document.Pages[0];
                PdfDictionary fonts = page.Resources.Elements.GetDictionary("/Font");
                Dictionary<int, char> glyphs = null;
                // The font belongs to the graphics state, which q saves and Q restores.
                var saved = new Stack<Dictionary<int, char>>();
                foreach (COperator op in ContentReader.ReadContent(page).OfType<COperator>())
                {
                    if (op.OpCode.OpCodeName == OpCodeName.q)
                    {
                        saved.Push(glyphs);
                    }
                    else if (op.OpCode.OpCodeName == OpCodeName.Q)
                    {
                        glyphs = saved.Pop();
                    }
                    else if (op.OpCode.OpCodeName == OpCodeName.Tf)
                    {
                        glyphs = ToUnicode(fonts.Elements.GetDictionary(((CName) op.Operands[0]).Name));
                    }
                    else if (op.OpCode.OpCodeName == OpCodeName.Tj)
                    {
                        string ids = ((CString) op.Operands[0]).Value;
                        texts.Add(new string(Enumerable.Range(0, ids.Length / 2)
                            .Select(i => glyphs[ids[2 * i] << 8 | ids[2 * i + 1]]).ToArray()));
                    }
                }
            }

            return texts;
        }

        private static Dictionary<int, char> ToUnicode(PdfDictionary font)
        {
            string cmap = Encoding.ASCII.GetString(font.Elements.GetDictionary("/ToUnicode").Stream.UnfilteredValue);
            var glyphs = new Dictionary<int, char>();
            foreach (Match range in Regex.Matches(cmap, "<([0-9A-F]{4})><([0-9A-F]{4})><([0-9A-F]{4})>"))
            {
                int[] hex = Enumerable.Range(1, 3).Select(g => Convert.ToInt32(range.Groups[g].Value, 16)).ToArray();
                for (int id = hex[0]; id <= hex[1]; id++)
                {
                    glyphs[id] = (char) (hex[2] + id - hex[0]);
                }
            }

            return glyphs;
        }
    }
}
