namespace DataNirvana.AppHelper
{
    /// <summary>
    /// Named by the pages' CM alias; the culture itself is kept in Lang.Culture.
    /// </summary>
    public static class CultureManager
    {
    }
}
