/*
 * Turns command-line arguments into a StringMap by splitting each argument into a key and a value
 * at the first occurrence of a separator string.
 */
using System;
using System.Globalization;

public static class QueryStringParser
{
    public static StringMap ParseQuery(string[] args, bool caseSensitive)
    {
        StringMap map = new StringMap();
        int index = 0;
        while (index < args.Length)
        {
            string argument = args[index];
            string key;
            string value = string.Empty;
            // Only the first separator splits, so any later separators stay in the value; an
            // argument with no separator, or one that ends right after it, gets an empty value.
            int separatorIndex = argument.IndexOf(StringResolver.GetString(-1828369252), StringComparison.Ordinal);
            if (separatorIndex == -1)
            {
                key = argument;
            }
            else
            {
                key = argument.Substring(0, separatorIndex);
                if (argument.Length > separatorIndex + 1)
                {
                    value = argument.Substring(separatorIndex + 1, argument.Length - separatorIndex - 1);
                }
            }
            if (!caseSensitive)
            {
                // Keys are lowercased with the current culture; values keep their original case.
                key = key.ToLower(CultureInfo.CurrentCulture);
            }
            // A repeated key keeps the last value given.
            map[key] = value;
            index++;
        }
        return map;
    }
}
