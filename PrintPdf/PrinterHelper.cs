using System.Drawing.Printing;
using System.Windows.Forms;

/// <summary>
/// The system's printers.
/// </summary>
public static class PrinterHelper
{
    /// <summary>
    /// Whether a printer of that name is installed.
    /// </summary>
    public static bool IsInstalled(string printerName)
    {
        foreach (string installed in PrinterSettings.InstalledPrinters)
        {
            if (installed == printerName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The system's default printer.
    /// </summary>
    public static string GetDefaultPrinter()
    {
        return new PrinterSettings().PrinterName;
    }

    /// <summary>
    /// Shows the print dialog with the printer and page range given. Returns the printer chosen,
    /// with the range as the user left it, or null when the dialog is cancelled.
    /// </summary>
    public static string ChoosePrinter(string printerName, ref int fromPage, ref int toPage)
    {
        using (PrintDialog dialog = new PrintDialog())
        {
            dialog.UseEXDialog = true;
            dialog.AllowSomePages = true;
            if (IsInstalled(printerName))
            {
                dialog.PrinterSettings.PrinterName = printerName;
            }
            dialog.PrinterSettings.MinimumPage = 1;
            dialog.PrinterSettings.MaximumPage = toPage;
            dialog.PrinterSettings.FromPage = fromPage;
            dialog.PrinterSettings.ToPage = toPage;
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            if (dialog.PrinterSettings.PrintRange == PrintRange.SomePages)
            {
                fromPage = dialog.PrinterSettings.FromPage;
                toPage = dialog.PrinterSettings.ToPage;
            }
            return dialog.PrinterSettings.PrinterName;
        }
    }
}
