using DevExpress.Pdf;
using System;
using System.IO;

public static class PdfPrinting
{
    public static void PrintPdf(
        string inputFile, 
        string outputFile, 
        string title, 
        string scale, 
        int startPage, 
        int lastPage, 
        string logic,
        string psFile)
    {
        // Path validation runs first and can stop the print by throwing before the document is
        // opened.
        PathValidator.di(inputFile, psFile);
        PrintDocument(inputFile, outputFile, title, scale, startPage, lastPage, logic);
    }

    private static void PrintDocument(
        string inputFile, 
        string outputFile, 
        string title, 
        string scale, 
        int startPage, 
        int lastPage, 
        string logic)
    {
        // A missing input file returns silently with no error.
        if (!new FileInfo(inputFile).Exists)
        {
            return;
        }
        int startPage1 = 0;
        int startPage2 = 0;
        float num = 100f;
        PdfPrintScaleMode customScale;
        if (scale != null && scale == StringResolver.GetString(-1828369328))
        {
            customScale = PdfPrintScaleMode.Fit;
        }
        else if (scale != null && scale == StringResolver.GetString(-1828369306))
        {
            customScale = PdfPrintScaleMode.ActualSize;
        }
        else
        {
            // Unparseable or null scale text falls back to 100 percent.
            if (!float.TryParse(scale, out num))
            {
                num = 100f;
            }
            customScale = PdfPrintScaleMode.CustomScale;
        }
        PdfDocumentProcessor pdfDocumentProcessor = new PdfDocumentProcessor();
        try
        {
            pdfDocumentProcessor.LoadDocument(inputFile);
            PdfPrinterSettings pdfPrinterSetting = new PdfPrinterSettings();
            pdfPrinterSetting.ScaleMode = customScale;
            if (customScale == PdfPrintScaleMode.CustomScale)
            {
                pdfPrinterSetting.Scale = num;
            }
            int count = 0;
            // The page count is needed only when a range is requested or the range-producing mode
            // is chosen.
            if (startPage > 0 || lastPage > 0 || logic == StringResolver.GetString(-1828369287))
            {
                count = pdfDocumentProcessor.Document.Pages.Count;
                startPage1 = (startPage > 0 ? startPage : 1);
                // The last page is clamped to the document length, e.g. last=50 on a 12-page file
                // gives 12.
                startPage2 = (lastPage > 0 ? Math.Min(lastPage, count) : count);
                if (startPage1 > count)
                {
                    return;
                }
            }
            // A named printer that fails the check switches to another mode.
            if (logic == StringResolver.GetString(-1828369393) && !PrinterHelper.dj(outputFile))
            {
                logic = StringResolver.GetString(-1828369408);
            }
            if (logic == StringResolver.GetString(-1828369393))
            {
            }
            else if (logic == StringResolver.GetString(-1828369287))
            {
                // This mode may replace the printer and adjust both range ends through the refs.
                outputFile = PrinterHelper.dj(outputFile, ref startPage1, ref startPage2);
            }
            else
            {
                outputFile = PrinterHelper.dj();
            }
            if (outputFile == null || !PrinterHelper.dj(outputFile))
            {
                return;
            }
            // The range is re-clamped because the previous call may have changed it; an empty or
            // out-of-range result prints nothing.
            if (startPage > 0 || lastPage > 0 || logic == StringResolver.GetString(-1828369287))
            {
                startPage1 = (startPage1 > 0 ? startPage1 : 1);
                startPage2 = (startPage2 > 0 ? Math.Min(startPage2, count) : count);
                if (startPage2 > count || startPage1 > count || startPage1 > startPage2)
                {
                    return;
                }
                int[] pageNumbers = new int[startPage2 - startPage1 + 1];
                for (int i = startPage1; i <= startPage2; i = 1 + i)
                {
                    pageNumbers[i - startPage1] = i;
                }
                pdfPrinterSetting.PageNumbers = pageNumbers;
            }
            pdfPrinterSetting.Settings.PrinterName = outputFile;
            // An unknown printer name fails here with an exception rather than a silent return.
            if (!pdfPrinterSetting.Settings.IsValid)
            {
                throw new Exception(StringResolver.GetString(-1828369361) + outputFile + StringResolver.GetString(-1828369357));
            }
            // A blank or whitespace title is replaced with a default title.
            string str3 = (string.IsNullOrWhiteSpace(title) ? StringResolver.GetString(-1828368949) : title);
            pdfDocumentProcessor.Document.Title = str3;
            pdfDocumentProcessor.Print(pdfPrinterSetting);
            pdfDocumentProcessor.CloseDocument();
        }
        finally
        {
            if (pdfDocumentProcessor != null)
            {
                ((IDisposable)pdfDocumentProcessor).Dispose();
            }
        }
    }
}
