using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using DataNirvana.DomainModel;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel.Document;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net.Http.Headers;
using System.Globalization;
using Xamarin.Forms.Internals;

namespace GarveVia.Code
{
    /// <summary>
    /// Settings are stored as one flat list of ID/value pairs. IDs 1 to 7 are app preferences, 99
    /// is the search content type, and organisation IDs of 100 and above hold per-organisation
    /// search filter states.
    /// </summary>
    public static class ManageSettings
    {
        public static string SettingsFileName = "Settings.json";
        // This a special setting used to control the type of content used in the search method
        public static int SearchContentTypeSettingID = 99;
        public static int SearchType = 0;

        /// <summary>
        /// This list holds key value pairs of Organisation Id's and
        /// Filter search state.
        /// The Organisation Id's are a mixture of news and manuals.
        /// </summary>
        public static List<KeyValuePair<int, int>> SearchOrgs = null;

        /// <summary>
        /// When no setting has the ID, a new unlisted Setting is returned, and callers treat ID 0
        /// as not found. A found setting is the list entry itself, so changing its value changes
        /// AppHelper.AppSettings; it is saved only when UpdateSettings is called.
        /// </summary>
        public static Setting GetSettingValue(int settingID)
        {
            Setting returnValue = new Setting();

            try
            {
                foreach (Setting s in AppHelper.AppSettings)
                {
                    if (settingID == s.ID)
                    {
                        returnValue = s;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError((int)ManageErrors.LogLevel.App, "Problem getting the value of the setting with ID " + settingID, ex,
                    typeof(ManageSettings).Name, "GetSettingValue");
            }

            return returnValue;
        }

        /// <summary>
        /// This method is called from App to load the settings, the settings are updated in the reading
        /// and is assigned to the static variable AppSettings.
        /// </summary>
        public static async Task<bool> LoadSettings()
        {
            bool success = false;
            try
            {
                // ReadFile is given the same file name that UpdateSettings writes.
                AppHelper.AppSettings = await Task.Run(() => AppIO.ReadFile<List<Setting>>(null, SettingsFileName));

                // No document returned so create a new make default document. See the method to see what settings are
                // included in the default setting document.
                if (AppHelper.AppSettings == null || AppHelper.AppSettings.Count == 0)
                {
                    await ManageSettings.CreateDefaultSettings();
                    // The defaults are read back from the file so that AppSettings holds exactly
                    // what was saved. If the write failed, this read is empty again and the method
                    // returns false.
                    AppHelper.AppSettings = await Task.Run(() => AppIO.ReadFile<List<Setting>>(null, SettingsFileName));
                }

                success = ((AppHelper.AppSettings != null) && (AppHelper.AppSettings.Count > 0));
            }
            catch (Exception ex)
            {
                ManageErrors.LogError((int)ManageErrors.LogLevel.App, "Problem loading the setting.", ex,
                    typeof(ManageSettings).Name, "LoadSettings");
            }
            return success;
        }

        /// <summary>
        /// Only setting 1 (language index) and setting 3 (high contrast, 1 = on) change the UI
        /// here. The other settings are read elsewhere.
        /// </summary>
        public static void ApplySettings(bool isFirstLoad)
        {
            try
            {
                bool languageExists = false;
                foreach (Setting s in AppHelper.AppSettings)
                {
                    if (s.ID == 1)
                    {
                        ChangeLanguage(isFirstLoad, s.SettingValue);
                        languageExists = true;
                    }
                    else if (s.ID == SettingType.NightMode)
                    {
						// Set default colour scheme based on high-contrast setting of true/false.
						if (s.SettingValue == 1)
                            GlobalAppStyles.SetHighContrastColourScheme();
                        else
                            GlobalAppStyles.SetDefaultColourScheme();
                    }
                }
                // If there is no language setting ensure the default language is set.
                if (isFirstLoad && !languageExists)
                {
                    // The 0 is only a fallback. With isFirstLoad true, ChangeLanguage first tries
                    // to match the device culture.
                    ChangeLanguage(isFirstLoad, 0);
				}
            }
            catch (Exception ex)
            {
                ManageErrors.LogError((int)ManageErrors.LogLevel.App, "Problem applying the setting.", ex,
                    typeof(ManageSettings).Name, "ApplySettings");
            }
        }
        
        public static async Task<bool> UpdateSettings(List<Setting> settings)
        {
            bool success = false;
            try
            {
                success = await AppIO.WriteFile(SettingsFileName, settings);
            }
            catch (Exception ex)
            {
                ManageErrors.LogError((int)ManageErrors.LogLevel.App, "Problem updating the setting.", ex,
                    typeof(ManageSettings).Name, "UpdateSettings");
            }

            return success;
        }

        public static void SetDefaultLanguage()
        {
            var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            Lang.Culture = ci; // set the RESX for resource localization
            DependencyService.Get<ILocalize>().SetLocale(ci); // set the Thread for locale-aware methods
        }

        /// <summary>
        /// This method changes the lanuage of the app, it sets the display Language to what the user has selected.
        /// </summary>
        /// <param name="isFirstLoad">This flag indicates if the setting is being set for the first time, it is normally false
        /// if it called from the settings menu. IN the first load instance if no language is found is found having been
        /// previously selected then a default is chosen based on the culture info.</param>
        /// <param name="langIndex">This is based on the index into the Display Language control in the initial settings page.</param>
        public static void ChangeLanguage(bool isFirstLoad, int langIndex)
        {
            try
            {
                string languageCode = "";
                int currentIndex = 0;

                // A search token belongs to the previous language, so results are cleared on any
                // change made after startup.
                if (!isFirstLoad)
                {
                    // Clear the search results because the search token is no longer valid
                    Layout.Search.LastSearchResults = null;
                    Layout.Search.LastSearchToken = "";
                }

                if (isFirstLoad)
                {
                    // Cycle through the Culture's to see if it matches any of the Languages the
                    // app supports, this will determine the language code.
                    string cn = Lang.Culture.Name.ToLower();
                    // foreach through Keys to get the Language Code and ensure a match.
                    foreach (string k in LangHelper.Languages.Keys)
                    {
                        // This is a prefix match on the culture name, so a regional culture
                        // matches its base language key. The first matching key in dictionary
                        // order wins.
                        if (cn.StartsWith(k, StringComparison.CurrentCultureIgnoreCase))
                        {
                            languageCode = k;

                            // Save the index when initially setting the languages.
                            GetSettingValue(1).SettingValue = currentIndex;
                            // The save is not awaited, so ChangeLanguage does not wait for the
                            // file write and any failure is only logged.
                            Task.Run(() => UpdateSettings(AppHelper.AppSettings));
                            break;
                        }
                        currentIndex += 1;
                    }
                }

                // This runs when startup found no culture match, or when the user picked a
                // language. An index past the last key leaves languageCode empty and the culture
                // unchanged.
                if (string.IsNullOrEmpty(languageCode))
                {
                    currentIndex = 0;
                    foreach (string k in LangHelper.Languages.Keys)
                    {
                        if (currentIndex++ == langIndex)
                        {
                            languageCode = k;
                            break;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(languageCode))
                {
                    // The culture is set before text alignment and menus, because the menus are
                    // rebuilt from the current language.
                    Lang.Culture = new CultureInfo(languageCode);
                }

                // Set the layout based on the languages left to right properties.
                GlobalAppStyles.SetTextAlignment(LangHelper.LanguageIsRightToLeft(languageCode));

                // ReBuild menus and context menus as they are dependant on the language
                AppHelper.BuildContextMenuViews();
                AppHelper.BuildAdditionalMenuViews();
            }
            catch (Exception ex)
            {
                ManageErrors.LogError((int)ManageErrors.LogLevel.App, "Problem occurred when changing language with the given langIndex: " + langIndex, ex,
                    typeof(ManageSettings).Name, "ChangeLanguage");
            }
        }

        public async static Task CreateDefaultSettings()
        {
            try
            {
                List<Setting> defaultSettings = new List<Setting>();
                // These are indexes and flags: 1 means on and 0 means off. Language index 0 is the
                // first key in LangHelper.Languages.
                defaultSettings.Add(new Setting(1, "Language", 0));
                defaultSettings.Add(new Setting(2, "Automatic updates - every 24 hours", 1));
                defaultSettings.Add(new Setting(3, "Use high contrast colour scheme", 0));
                defaultSettings.Add(new Setting(4, "Show Tools and case studies", 1));
                defaultSettings.Add(new Setting(5, "Show news articles", 1));
                defaultSettings.Add(new Setting(6, "Show training opportunities", 1));
                defaultSettings.Add(new Setting(7, "Usage statistics", 1));
                
                await Task.Run(() => ManageSettings.UpdateSettings(defaultSettings));
            }
            catch (Exception ex)
            {
                ManageErrors.LogError((int)ManageErrors.LogLevel.App, "Problem creating the default setting.", ex,
                    typeof(ManageSettings).Name, "CreateDefaultSettings");
            }
        }

        public static string GetLanguageCode()
        {
            string languageCode = "";
            try
            {
                int idx = ManageSettings.GetSettingValue(1).SettingValue;

                if (LangHelper.Languages.Count > 0)
                {
                    // ElementAt throws when the saved index is past the last language. The catch
                    // then returns an empty code.
                    languageCode = LangHelper.Languages.Keys.ElementAt(idx);
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError((int)ManageErrors.LogLevel.Error,
                    "Problem getting the language code from the settings.", ex,
                    typeof(ManageSettings).Name, "GetLanguageCode");
            }

            return languageCode;
        }

        /// <summary>
        /// Adds a setting for any organisation not yet stored, then writes the whole list.
        /// AppHelper.AppSettings must already be loaded.
        /// </summary>
        public static async Task<bool> PersistSearchSettings()
        {
            bool success = false;
            try
            {
                // Iterate through the list of standards these have an organisation id and
                // The state of the search organisation filter is either active or inactive
                if (AppHelper.ListStandards != null && SearchOrgs != null)
                {
                    foreach (var m in AppHelper.ListStandards)
                    {
                        var webDoc = ManageContent.GetWebDoc(m.WebDocID);
                        // Organisation IDs are used directly as setting IDs. Below 100 they could
                        // overwrite app preferences or the content type setting, so they are
                        // logged and skipped.
                        if (webDoc.OrganisationID < 100)
                        {
                            ManageErrors.LogError((int)ManageErrors.LogLevel.Error, "The given organisation ID is less than 100 and could interfere with other settings.  The value given was " + webDoc.OrganisationID + ".", null,
                                typeof(ManageSettings).Name, "PersistSearchSetting");
                        }
                        else
                        {
                            // An organisation missing from SearchOrgs is saved as 0, the same as
                            // excluded.
                            int state = 0;
                            if (CheckOrganisationSearchFilterState(webDoc.OrganisationID))
                                state = 1;

                            Setting s = ManageSettings.GetSettingValue(webDoc.OrganisationID);
                            if (s.ID == 0)
                            {
                                s.ID = webDoc.OrganisationID;
                                AppHelper.AppSettings.Add(s);
                            }
                            s.SettingValue = state;
                        }
                    }
                }
                Setting contentTypeSetting = ManageSettings.GetSettingValue(SearchContentTypeSettingID);
                if (contentTypeSetting.ID == 0)
                {
                    contentTypeSetting.ID = SearchContentTypeSettingID;
                    AppHelper.AppSettings.Add(contentTypeSetting);
                }
                contentTypeSetting.SettingValue = SearchType;

                success = await ManageSettings.UpdateSettings(AppHelper.AppSettings);
            }
            catch (Exception ex)
            {
                ManageErrors.LogError((int)ManageErrors.LogLevel.Critical, "Problem occurred when running the PersistSearchSetting.", ex,
                    typeof(ManageSettings).Name, "PersistSearchSetting");
            }
            return success;
        }

        /// <summary>
        /// This only builds the list while SearchOrgs is null or empty, so later calls keep the user's
        /// toggles. Every news organisation starts as included (1), once, as its one filter button.
        /// </summary>
        public static void SetDefaultSearchOrganisationSettings()
        {
            if (SearchOrgs == null || SearchOrgs.Count == 0)
            {
                SearchOrgs = new List<KeyValuePair<int, int>>();

                if (AppHelper.AllWebDocuments != null)
                {
                    foreach (WebDoc w in AppHelper.AllWebDocuments)
                    {
                        // Only web documents I'm interested in here are news docs.
                        if (w.DocumentType == WebDocType.News && IndexOfOrganisationSearchFilter(w.OrganisationID) < 0)
                        {
                            SearchOrgs.Add(new KeyValuePair<int, int>(w.OrganisationID, 1));
                        }
                    }
                }
            }
        }

        public static bool LoadSearchSettings()
        {
            bool success = false;
            try
            {
                // Defaults are built first so that saved states can overwrite them. A saved state
                // only applies to an organisation that already has an entry in SearchOrgs.
                SetDefaultSearchOrganisationSettings();
                if (AppHelper.ListStandards != null)
                {
                        foreach (var m in AppHelper.ListStandards)
                    { 
                        if (m != null)
                        { 
                            var webDoc = ManageContent.GetWebDoc(m.WebDocID);
                            if (webDoc.ID > 0)
                            {
                                Setting s = ManageSettings.GetSettingValue(webDoc.OrganisationID);
                                if (s.ID != 0)
                                    ManageSettings.SetOrganisationSearchFilterState(webDoc.OrganisationID, s.SettingValue);
                            }
                        }
                    }
                }

                Setting contentTypeSetting = ManageSettings.GetSettingValue(SearchContentTypeSettingID);
                if (contentTypeSetting.ID != 0)
                    ManageSettings.SearchType = contentTypeSetting.SettingValue;

                success = true;
            }
            catch (Exception ex)
            {
                ManageErrors.LogError((int)ManageErrors.LogLevel.Critical, "Problem occurred when running the LoadSearchSettings.", ex,
                    typeof(ManageSettings).Name, "LoadSearchSettings");
            }
            return success;
        }

        public static FormattedString TermsAndConditionsText()
        {
            FormattedString fs = new FormattedString();

            // "999" marks where the terms and conditions link goes. For example, "Read the 999
            // first." becomes "Read the", the turquoise link, then "first.". Split always returns
            // at least one segment, so index 0 exists.
            string[] stringSegments = Lang.TermsConditionsSentence.Split(new String[] { "999" }, StringSplitOptions.None);
            if (stringSegments[0].Trim().Length > 0)
            {
                fs.Spans.Add(new Span { Text = stringSegments[0].Trim() + " ", FontSize = 11, ForegroundColor = GlobalAppStyles.Black });
            }
            fs.Spans.Add(new Span { Text = Lang.TermsConditions, FontSize = 11, ForegroundColor = GlobalAppStyles.Turquoise });
            if (stringSegments.Length > 1 && stringSegments[1].Trim().Length > 0)
            {
                fs.Spans.Add(new Span { Text = " " + stringSegments[1].Trim(), FontSize = 11, ForegroundColor = GlobalAppStyles.Black });
            }
            return fs;
        }

        public static bool CheckOrganisationSearchFilterState(int orgID)
        {
            bool state = false;
            if (ManageSettings.SearchOrgs != null)
            {
                foreach (KeyValuePair<int, int> p in ManageSettings.SearchOrgs)
                {
                    if (p.Key == orgID)
                    {
                        state = (p.Value == 1);
                        break;
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Returns true when at least one organisation is excluded (value 0), meaning searches are
        /// filtered.
        /// </summary>
        public static bool CheckIfAnyOrganisationSearchFiltering()
        {
            bool state = false;
            if (ManageSettings.SearchOrgs != null)
            {
                foreach (KeyValuePair<int, int> p in ManageSettings.SearchOrgs)
                {
                    if (p.Value == 0)
                    {
                        state = true;
                        break;
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Returns -1 when the organisation is not listed or SearchOrgs is null.
        /// </summary>
        public static int IndexOfOrganisationSearchFilter(int orgID)
        {
            int idx = -1;
            if (ManageSettings.SearchOrgs != null)
            {
                int i = 0;
                foreach (KeyValuePair<int, int> p in ManageSettings.SearchOrgs)
                {
                    if (p.Key == orgID)
                    {
                        idx = i;
                        break;
                    }
                    i++;
                }
            }
            return idx;
        }

        /// <summary>
        /// Returns the new state, where 1 means included. It also returns 0 when the organisation
        /// is not listed, so callers cannot tell that apart from a toggle to excluded.
        /// </summary>
        public static int ToggleOrganisationSearchFilterState(int orgID)
        {
            int setting = 0;
            if (ManageSettings.SearchOrgs != null)
            {
                for (int i = 0; i < ManageSettings.SearchOrgs.Count; i++)
                {
                    if (ManageSettings.SearchOrgs[i].Key == orgID)
                    {
                        setting = (ManageSettings.SearchOrgs[i].Value == 1) ? 0 : 1;

                        // KeyValuePair is immutable, so the entry is replaced rather than edited.
                        ManageSettings.SearchOrgs[i] = new KeyValuePair<int, int>(orgID, setting);
                        break;
                    }
                }
            }
            return setting;
        }

        /// <summary>
        /// This does nothing for an organisation not already in SearchOrgs; no entry is added.
        /// </summary>
        public static void SetOrganisationSearchFilterState(int orgID, int state)
        {
            if (ManageSettings.SearchOrgs != null)
            {
                for (int i = 0; i < ManageSettings.SearchOrgs.Count; i++)
                {
                    if (ManageSettings.SearchOrgs[i].Key == orgID)
                    {
                        ManageSettings.SearchOrgs[i] = new KeyValuePair<int, int>(orgID, state);
                        break;
                    }
                }
            }
        }
    }
}
