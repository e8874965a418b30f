namespace MelsaNex.Tweaks
{
    // Where a recorded message was shown.
    internal enum HistoryKind
    {
        Chat,
        Event,
    }
}
