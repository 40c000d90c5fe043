using System;

/// <summary>
/// Prints a PDF file: PrintPdf.exe input=FILE printer=NAME title=TEXT scale=SCALE first=N last=N
/// logic=MODE ps=FILE, each argument optional.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        AssemblyResolver.RegisterResolver();
        StringMap query = QueryStringParser.ParseQuery(args, false);
        PdfPrinting.PrintPdf(Value(query, "input"), Value(query, "printer"), Value(query, "title"), Value(query, "scale"),
            Number(query, "first"), Number(query, "last"), Value(query, "logic"), Value(query, "ps"));
    }

    private static string Value(StringMap query, string name)
    {
        string value;
        return query.TryGetValue(name, out value) ? value : null;
    }

    private static int Number(StringMap query, string name)
    {
        int number;
        return int.TryParse(Value(query, name), out number) ? number : 0;
    }
}
