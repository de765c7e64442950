using System;
using System.Collections.Generic;

namespace DataNirvana.AppHelper
{
    /// <summary>
    /// Looks up Lang's strings by key in the current Lang.Culture, and lists the languages the
    /// app offers. The order of Languages is the order of the language setting's index.
    /// </summary>
    public static class LangHelper
    {
        public static Dictionary<string, string> Languages = new Dictionary<string, string>
        {
            { "en", "English" },
            { "fr", "Français" },
            { "es", "Español" },
            { "ar", "العربية" },
            { "de", "Deutsch" },
            { "ja", "日本語" }
        };

        public static string GetString(string key)
        {
            return Lang.ResourceManager.GetString(key, Lang.Culture);
        }

        public static bool LanguageIsRightToLeft(string languageCode)
        {
            return !String.IsNullOrEmpty(languageCode) && languageCode.StartsWith("ar", StringComparison.OrdinalIgnoreCase);
        }
    }
}
