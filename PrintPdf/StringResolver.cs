using System;

/// <summary>
/// The strings of this program are kept in a string table that is not part of this source. Every
/// lookup fails with an exception that says so.
/// </summary>
internal static class StringResolver
{
    public static string GetString(int id)
    {
        throw new NotSupportedException("The string table of this program is not part of this source; string " + id + " cannot be read.");
    }
}
