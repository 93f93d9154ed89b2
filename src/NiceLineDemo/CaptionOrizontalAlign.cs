namespace NiceLineDemo
{
    /// <summary>
    /// Members take 0, 1 and 2 in order, so reordering them changes any stored numeric value.
    /// </summary>
    public enum CaptionOrizontalAlign
    {
        Left,
        Center,
        Right
    }
}
