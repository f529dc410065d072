// Stand-in for Syncfusion's DocIO, chart-to-image and DocToPDF converters: a Word document is read as paragraphs
// of text through OpenXml and written to PDF as lines of text through PDFsharp. Charts are not drawn.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Syncfusion.OfficeChart;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SharpPdf = PdfSharp.Pdf;

namespace Syncfusion.OfficeChart
{
    public interface IOfficeChartToImageConverter
    {
    }
}

namespace Syncfusion.OfficeChartToImageConverter
{
    public class ChartToImageConverter : IOfficeChartToImageConverter
    {
    }
}

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument
    {
        public WordDocument(string path)
        {
            Paragraphs = Docx.ReadParagraphs(path);
        }

        internal List<string> Paragraphs { get; }

        public IOfficeChartToImageConverter ChartToImageConverter { get; set; }

        /// <summary>Replaces each occurrence of the given text in the paragraphs and returns their count.</summary>
        public int Replace(string given, string replacement, bool matchCase, bool wholeWord)
        {
            string pattern = Regex.Escape(given);
            if (wholeWord)
                pattern = "(?<!\\w)" + pattern + "(?!\\w)";
            Regex regex = new Regex(pattern, matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            int count = 0;
            for (int i = 0; i < Paragraphs.Count; i++)
                Paragraphs[i] = regex.Replace(Paragraphs[i], match =>
                {
                    count++;
                    return replacement;
                });
            return count;
        }

        public void Close()
        {
        }
    }
}

namespace Syncfusion.DocToPDFConverter
{
    public class DocToPDFConverter
    {
        public Pdf.PdfDocument ConvertToPDF(DocIO.DLS.WordDocument document)
        {
            return new Pdf.PdfDocument(document.Paragraphs);
        }
    }
}

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        private const double Margin = 50;
        private readonly SharpPdf.PdfDocument document = new SharpPdf.PdfDocument();
        private readonly XFont font = new XFont("Arial", 11);
        private XGraphics page;
        private double y = Margin;

        static PdfDocument()
        {
            // PDFsharp's netstandard build finds no fonts by itself; under Windows it may use the installed ones.
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        }

        /// <summary>Lays out the paragraphs as lines of text, wrapped at the margins, on as many pages as they need.</summary>
        internal PdfDocument(IEnumerable<string> paragraphs)
        {
            page = XGraphics.FromPdfPage(document.AddPage());
            foreach (string paragraph in paragraphs)
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line == "" ? word : line + " " + word;
                    if (line != "" && page.MeasureString(longer, font).Width > page.PageSize.Width - 2 * Margin)
                    {
                        DrawLine(line);
                        longer = word;
                    }
                    line = longer;
                }
                DrawLine(line);
            }
            page.Dispose();
        }

        private void DrawLine(string text)
        {
            if (y + font.GetHeight() > page.PageSize.Height - Margin)
            {
                page.Dispose();
                page = XGraphics.FromPdfPage(document.AddPage());
                y = Margin;
            }
            page.DrawString(text, font, XBrushes.Black, Margin, y, XStringFormats.TopLeft);
            y += font.GetHeight() * 1.2;
        }

        public void Save(string path)
        {
            document.Save(path);
        }

        public void Close(bool completely)
        {
            document.Close();
        }
    }
}
