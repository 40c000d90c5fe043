/*
 * Prints a PDF file through the DevExpress PdfDocumentProcessor, using a scale mode, an optional
 * page range and a printer-selection mode passed as a string. PrintPdf runs PathValidator.Validate
 * on the paths and then calls PrintDocument. PrintDocument converts the scale string into printer
 * settings, fits the page range to the document's page count, picks the printer by mode, and
 * prints. Several bad inputs, such as a missing file, an uninstalled printer or an empty range,
 * end the call quietly without printing.
 */
using DevExpress.Pdf;
using System;
using System.IO;

public static class PdfPrinting
{
    public static void PrintPdf(
        string inputFile, 
        string printerName, 
        string title, 
        string scale, 
        int startPage, 
        int lastPage, 
        string logic,
        string psFile)
    {
        PathValidator.Validate(inputFile, psFile);
        PrintDocument(inputFile, printerName, title, scale, startPage, lastPage, logic);
    }

    private static void PrintDocument(
        string inputFile, 
        string printerName, 
        string title, 
        string scale, 
        int startPage, 
        int lastPage, 
        string logic)
    {
        // A missing input file returns with neither printing nor an error.
        if (!new FileInfo(inputFile).Exists)
        {
            return;
        }
        int fromPage = 0;
        int toPage = 0;
        float scalePercent = 100f;
        PdfPrintScaleMode scaleMode;
        if (scale != null && scale == StringResolver.GetString(-1828369328))
        {
            scaleMode = PdfPrintScaleMode.Fit;
        }
        else if (scale != null && scale == StringResolver.GetString(-1828369306))
        {
            scaleMode = PdfPrintScaleMode.ActualSize;
        }
        else
        {
            // When neither named mode matches, the string is parsed as a percentage using the
            // current culture; null or unparsable text gives 100, so "75" prints at 75% and "abc"
            // at 100%.
            if (!float.TryParse(scale, out scalePercent))
            {
                scalePercent = 100f;
            }
            scaleMode = PdfPrintScaleMode.CustomScale;
        }
        PdfDocumentProcessor pdfDocumentProcessor = new PdfDocumentProcessor();
        try
        {
            pdfDocumentProcessor.LoadDocument(inputFile);
            PdfPrinterSettings printerSettings = new PdfPrinterSettings();
            printerSettings.ScaleMode = scaleMode;
            if (scaleMode == PdfPrintScaleMode.CustomScale)
            {
                printerSettings.Scale = scalePercent;
            }
            int pageCount = 0;
            // For a 10-page file, start 3 and last 0 give pages 3 to 10, last 50 is clamped to 10,
            // and start 12 returns without printing. pageCount is read only here, and the second
            // range block runs under the same condition, so it always finds pageCount set.
            if (startPage > 0 || lastPage > 0 || logic == StringResolver.GetString(-1828369287))
            {
                pageCount = pdfDocumentProcessor.Document.Pages.Count;
                fromPage = (startPage > 0 ? startPage : 1);
                toPage = (lastPage > 0 ? Math.Min(lastPage, pageCount) : pageCount);
                if (fromPage > pageCount)
                {
                    return;
                }
            }
            // When the printer is not installed, this mode is swapped for the value assigned here,
            // so one of the branches below picks the printer instead of using the given name.
            if (logic == StringResolver.GetString(-1828369393) && !PrinterHelper.IsInstalled(printerName))
            {
                logic = StringResolver.GetString(-1828369408);
            }
            if (logic == StringResolver.GetString(-1828369393))
            {
            }
            else if (logic == StringResolver.GetString(-1828369287))
            {
                // ChoosePrinter can change both the printer and the range through ref, which is
                // why the range is checked again below.
                printerName = PrinterHelper.ChoosePrinter(printerName, ref fromPage, ref toPage);
            }
            else
            {
                printerName = PrinterHelper.GetDefaultPrinter();
            }
            if (printerName == null || !PrinterHelper.IsInstalled(printerName))
            {
                return;
            }
            if (startPage > 0 || lastPage > 0 || logic == StringResolver.GetString(-1828369287))
            {
                // A zero from ChoosePrinter falls back to the full range; from 3 to 5 yields the
                // 1-based page list 3, 4, 5.
                fromPage = (fromPage > 0 ? fromPage : 1);
                toPage = (toPage > 0 ? Math.Min(toPage, pageCount) : pageCount);
                if (toPage > pageCount || fromPage > pageCount || fromPage > toPage)
                {
                    return;
                }
                int[] pageNumbers = new int[toPage - fromPage + 1];
                for (int i = fromPage; i <= toPage; i++)
                {
                    pageNumbers[i - fromPage] = i;
                }
                printerSettings.PageNumbers = pageNumbers;
            }
            printerSettings.Settings.PrinterName = printerName;
            if (!printerSettings.Settings.IsValid)
            {
                throw new Exception(StringResolver.GetString(-1828369361) + printerName + StringResolver.GetString(-1828369357));
            }
            // A blank or whitespace-only title is replaced by a fixed fallback string.
            pdfDocumentProcessor.Document.Title = string.IsNullOrWhiteSpace(title) ? StringResolver.GetString(-1828368949) : title;
            pdfDocumentProcessor.Print(printerSettings);
            pdfDocumentProcessor.CloseDocument();
        }
        finally
        {
            if (pdfDocumentProcessor != null)
            {
                pdfDocumentProcessor.Dispose();
            }
        }
    }
}
