/*
 * A serializable dictionary from string keys to string values; the protected constructor lets
 * serialization rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public sealed class StringMap : Dictionary<string, string>
{
    protected StringMap(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public StringMap() : base()
    {
    }
}
