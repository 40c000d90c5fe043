// Stand-in for the PDF printing library that PrintPdf.exe uses, with only the members that
// PdfPrinting calls. The page count is read from the real file with PDFsharp. Print sends the selected
// pages to the printer as blank pages through System.Drawing.Printing, since no renderer is rebuilt here.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using PdfSharp.Pdf.IO;

namespace DevExpress.Pdf
{
    public enum PdfPrintScaleMode { Fit, ActualSize, CustomScale }

    public class PdfPage { }

    public class PdfDocument
    {
        public IList<PdfPage> Pages { get; } = new List<PdfPage>();
        public string Title { get; set; }
    }

    public class PdfPrinterSettings
    {
        public PdfPrintScaleMode ScaleMode { get; set; }
        public float Scale { get; set; } = 100f;
        /// <summary>The pages to print, numbered from 1; null prints every page.</summary>
        public int[] PageNumbers { get; set; }
        public PrinterSettings Settings { get; } = new PrinterSettings();
    }

    public class PdfDocumentProcessor : IDisposable
    {
        public PdfDocument Document { get; private set; }

        public void LoadDocument(string path)
        {
            Document = new PdfDocument();
            using (var document = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                for (int i = 0; i < document.PageCount; i++)
                    Document.Pages.Add(new PdfPage());
            }
        }

        public void Print(PdfPrinterSettings settings)
        {
            int pages = settings.PageNumbers != null ? settings.PageNumbers.Length : Document.Pages.Count, printed = 0;
            using (var print = new PrintDocument { PrinterSettings = settings.Settings, DocumentName = Document.Title, PrintController = new StandardPrintController() })
            {
                print.PrintPage += (sender, e) => e.HasMorePages = ++printed < pages;
                print.Print();
            }
        }

        public void CloseDocument()
        {
            Document = null;
        }

        public void Dispose()
        {
        }
    }
}
