/*
 * Holds one shared static map from name strings to integer indices.
 */
using System.Collections.Generic;

internal class GeneratedAttributes
{
    internal static Dictionary<string, int> AttributeIndices;
}
