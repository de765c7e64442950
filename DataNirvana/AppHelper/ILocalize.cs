using System.Globalization;

namespace DataNirvana.AppHelper
{
    /// <summary>
    /// Each platform registers one with the DependencyService: it reports the device's culture
    /// and applies a culture to the running thread.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
