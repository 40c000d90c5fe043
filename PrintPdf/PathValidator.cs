using System.IO;

/// <summary>
/// Checks the paths of a print job before the document is opened.
/// </summary>
public static class PathValidator
{
    /// <summary>
    /// Throws when the input file, or a PostScript file that is given, is not a valid path. An
    /// empty or null PostScript file is allowed.
    /// </summary>
    public static void Validate(string inputFile, string psFile)
    {
        Path.GetFullPath(inputFile);
        if (!string.IsNullOrEmpty(psFile))
        {
            Path.GetFullPath(psFile);
        }
    }
}
