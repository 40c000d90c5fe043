using System;
using System.Globalization;

/// <summary>
/// Builds a map from arguments shaped like key=value.
/// </summary>
public static class QueryStringParser
{
    public static StringMap ParseQuery(string[] args, bool caseSensitive)
    {
        string str;
        StringMap param = new StringMap();
        string[] strArrays = args;
        int num = 0;
        while (num < (int)strArrays.Length)
        {
            string str2 = strArrays[num];
            str = string.Empty;
            string str3 = string.Empty;
            // Splits on the first separator only, so the value may itself contain the separator;
            // an argument without one becomes a key with an empty value.
            int num1 = str2.IndexOf(StringResolver.GetString(-1828369252), StringComparison.Ordinal);
            if (num1 == -1)
            {
                str = str2;
            }
            else
            {
                str = str2.Substring(0, num1);
                if (str2.Length > num1 + 1)
                {
                    str3 = str2.Substring(num1 + 1, str2.Length - num1 - 1);
                }
            }
            if (!caseSensitive)
            {
                // Lowercasing uses the current culture, so keys may compare differently under some
                // cultures.
                str = str.ToLower(CultureInfo.CurrentCulture);
            }
            // A repeated key keeps the last value given.
            param[str] = str3;
            num++;
        }
        return param;
    }
}
