namespace GarveVia.Layout
{
    /// <summary>
    /// Indexes into AppHelper.ContextMenuViews.
    /// </summary>
    public static class ViewController
    {
        public const int Homepage = 0;
    }
}
