/*
 * Marks the assembly with the tool versions used to process it.
 */
#pragma warning disable 1591

using System;

[AttributeUsage (AttributeTargets.Assembly)]
internal class ProcessedByFody : Attribute
{
	internal const string FodyVersion = "6.0.0.0";
	internal const string Costura = "4.1.0.0";
}
