using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

using DataNirvana.DomainModel;
using GarveVia.Layout;

namespace GarveVia.Code
{
    public static class ManageStartup
    {
        ///<summary>
        /// These are special debugging and development setting - keep them set to false 
        /// for dev/production deployments.
        ///</summary>
        static bool DebugUseDebugDirectory = false;
        /// <summary>
        /// When true, stylesheets are copied on every start instead of only after a version change.
        /// </summary>
        static bool DebugCopyStyleSheets = false;
        static bool DebugCopyResourceFiles = false;

        ///<summary>
        /// The following method has hard-coded default field settings for reporting settings, 
        /// life-cycle issues and display preferences - this is hardcoded for now in the interests of project life.
        ///</summary>
        public static async Task<bool> DoSetupPartI()
        {
            bool success = false;
            try
            {
                //Create the necessary file and directory structure for the PDF cache.  This method is nicer.
                if(DebugUseDebugDirectory)
                {
                    PublishedFiles.DirectoryWebFileName = PublishedFiles.DirectoryWebFileNameDEBUG;
                }

                // Everything else in setup writes under the app root folder, so nothing runs if it
                // cannot be created.
                success = await ManageContent.CreateAppRootFolder();

                if (success)
                {
                    //Try and create or load the App GUID
                    AppHelper.DeviceGuid = await ManageContent.CreateOrLoadGuid();

                    //Check if app version has changed
                    bool isNewVersion = await AppHelper.CheckIfAppVersionHasChanged();

                    //First, read the default app settings to know what language to load with
                    ManageSettings.SetDefaultLanguage();

                    AppHelper.SetButtonWidth();

                    //Added in 2018 to minimise problems with content that was being downloaded when the app closed
                    await ManageContent.TrimPartiallyDownloadedDocuments();

                    //Read the list of previously downloaded items from disk
                    AppHelper.DownloadItems = await ManageContent.ReadDownloadListing();

					//Set if the app has just been installed
                    bool isFirstLoad = !await AppIO.FileExists(null, ManageSettings.SettingsFileName);

                    // The settings file is checked before loading, because loading may create it
                    // and first-install detection would then fail.
                    success = await ManageSettings.LoadSettings();

                    if(success)
                    {
                        ManageSettings.ApplySettings(isFirstLoad);
                        
                        //Added in 2018 to refactor the style code
                        GlobalAppStyles.AllStyles = GlobalAppStyles.AddStyles();

                        // On a first install the default page is not refreshed; only existing
                        // installs refresh it with the loaded settings.
                        if(!isFirstLoad)
                        {
                            //If not a new install, refresh the default page
                            (Application.Current.MainPage as Default).RefreshDefaultPage();
                        }
                    }

                    // The non-short-circuiting & makes each copy run even after an earlier
                    // failure, while any failure still makes the result false.
                    success = success & await ManageContent.CopyStylesheets(isNewVersion || DebugCopyStyleSheets);
                    success = success & await ManageContent.CopyResourceFiles(isNewVersion || DebugCopyResourceFiles);
                    success = success & await ManageContent.CopyInteractiveSVGJavascript(isNewVersion);

                    await ManageBookmarks.CreateAndLoadBookmarksFile();

                    // Device details go in as a level 1 entry so they appear in the error log.
                    AppError devInfo = ManageErrors.GetError(1, AppHelper.DevInfoPlatform + ":" + AppHelper.DevInfoVersion + ":" + AppHelper.DevInfoVersionNumber + ":" + AppHelper.ScreenWidth.ToString() + "," + AppHelper.ScreenHeight.ToString() + ":" + AppHelper.DevInfoIdiom + ":" + AppHelper.DevInfoModel, null, "DeviceInfo", "DeviceInfo");
                    ManageErrors.TempErrors.Add(devInfo);

                    // The log is written only when no error file exists yet, so an existing file
                    // is not overwritten with the buffered entries.
                    if (!await AppIO.FileExists(null, PublishedFiles.ErrorFileName))
                    {
                        await AppIO.WriteFile(PublishedFiles.ErrorFileName, ManageErrors.TempErrors);
                    }

                    //Load the search settings independently from the main settings
                    success = success & ManageSettings.LoadSearchSettings();
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(10, "Problem setting up the app - this is CRITICAL!", ex, typeof(ManageStartup).Name, "DoSetupPartI");
            }

            return success;
        }

        ///<summary>
        /// This method finishes some setup items and then returns one of three values depending on which
        /// screen the app should display - the default page, the search screen or the welcome view.
        ///</summary>
        public static async Task<StartupViewType> DoStartupPartII()
        {
            StartupViewType svt = StartupViewType.DefaultPage;
            try
            {
                bool success = await ReadDirectoryListing();
                // The saved organisation filters apply only once the listing is read.
                ManageSettings.LoadSearchSettings();

                // The view is reset to 0 before the first screen is chosen, whatever the listing
                // result.
                Default.CurrentView = ViewController.Homepage;

                if (success)
                {
                    // A value of 0 for setting 2 sends the user to the welcome view, and in that
                    // case background downloads are not started here.
                    if (ManageSettings.GetSettingValue(2).SettingValue == 0)
                    {
                        //Welcome
                        svt = StartupViewType.Welcome;
                    }
                    else
                    {
                        //Default Page
                        svt = StartupViewType.DefaultPage;

                        ManageContent.ManageBackgroundDownloads(true, true, true);
                    }
                }
                else
                {
                    // When the listing can't be read or converted, the search screen opens and the
                    // web fetch is skipped.
                    svt = StartupViewType.Search;

                    ManageContent.ManageBackgroundDownloads(true, false, true);
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(10, "Problem setting up the app - this is CRITICAL!", ex, typeof(ManageStartup).Name, "DoStartupPartII");
            }

            return svt;
        }


        public static async Task<bool> ReadDirectoryListing()
        {
            bool success = false;
            try
            {
                AppHelper.AllWebDocuments = await ManageContent.ReadDirectoryListing();
                success = ManageContent.ConvertWebDocsToRENRELIAMenuView(AppHelper.AllWebDocuments);

            }
            catch (Exception ex)
            {
                ManageErrors.LogError(10, "Fatal problem reading the directory listing.", ex, typeof(ManageStartup).Name, "ReadDirectoryListing");
            }

            return success;
        }
    }
}
