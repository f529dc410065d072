// Part of the Syncfusion stand-in: reads and writes a .docx as paragraphs of plain text through OpenXml.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Syncfusion
{
    internal static class Docx
    {
        internal static bool IsDocx(string path)
        {
            return string.Equals(Path.GetExtension(path), ".docx", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keeps only each paragraph's plain text, with table cells read as separate paragraphs, so
        /// formatting and pictures are lost. Syncfusion's WordDocument keeps them.
        /// </summary>
        internal static List<string> ReadParagraphs(string path)
        {
            using (WordprocessingDocument document = WordprocessingDocument.Open(path, false))
                return document.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(paragraph => paragraph.InnerText).ToList();
        }

        internal static void Write(string path, IEnumerable<string> paragraphs)
        {
            using (WordprocessingDocument document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
                document.AddMainDocumentPart().Document = new Document(new Body(
                    paragraphs.Select(text => new Paragraph(new Run(new Text(text) { Space = SpaceProcessingModeValues.Preserve })))));
        }
    }
}
