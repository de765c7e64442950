/*
 * Holds the app's shared runtime state in one static class, and builds the common page header,
 * form rows, swipe detection, connectivity checks and the loading animation that the layout pages
 * reuse. GetHeader builds a seven-icon header row and stores it in Layout.Default.Header.
 * RefreshHeaderStyles, SetHeaderIcons, ResetHeader, ResetHeaderSearch and LoadingShow then find
 * those icons by their position in that row, so the row's child order is a contract between them.
 * Static fields such as CurrentWebDocVersionID, CurrentWebDocContentID, CurrentContentStatus,
 * ScreenWidth and ButtonWidth carry state between pages. Navigation, share, bookmark and contents
 * handlers read those fields, and the sizing helpers need ScreenWidth set before they run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Plugin.Connectivity;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;
using DataNirvana.AppHelper;
using GarveVia.Code;
using GarveVia.Layout;

namespace GarveVia
{
    /// <summary>
    /// Every member is static, so every caller in the process reads and writes the same values, and
    /// nothing resets them between pages.
    /// </summary>
    public static class AppHelper
    {
        /// <summary>
        /// CheckIfAppVersionHasChanged compares this value with the cached version file, so it
        /// needs to be set before that check runs.
        /// </summary>
        public static Version AppVersion = null;

        // WE USE TO TRACK WHETHER CACHE HAS TO BE WIPED OUT
        public static async Task<bool> CheckIfAppVersionHasChanged()
        {
            // Set before the write below, so if the write throws (for example because AppVersion
            // is null), the catch logs it and the method still returns true.
            bool hasChanged = false;
            try
            {
                string cachedVersion = await Task.Run(() => AppIO.ReadFile(null, PublishedFiles.VersionFileName));
                hasChanged = String.IsNullOrEmpty(cachedVersion) || AppVersion == null || !AppVersion.ToString().Equals(cachedVersion);
                if (hasChanged)
                {
                    // Stores the current version, so the next launch with the same version finds a
                    // match and returns false.
                    await AppIO.WriteFile(null, PublishedFiles.VersionFileName, AppVersion.ToString());
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(8, "Problem loading the setting", ex, typeof(AppHelper).Name, "CheckIfAppVersionHasChanged");
            }
            return hasChanged;
        }

        public static string DevInfoModel = "";
        public static string DevInfoPlatform = "";
        public static string DevInfoVersion = "";
        public static string DevInfoVersionNumber = "";
        public static string DevInfoIdiom = "";
        /// <summary>
        /// RefreshHeaderStyles sets this to false once it finishes without an error.
        /// </summary>
        public static bool IsFirstLoad = true;
        public static string DeviceGuid = "";     // USED TO QUALIFY FEEDBACK IS CORRECT
        public static string TitleText = "RENRELIA";  // USED FOR PAGE HEADER

        /// <summary>
        /// The two properties below only wrap their backing fields and add no checks.
        /// </summary>
        private static string assetPath = null;
        public static string AssetPath {
            get { return assetPath; }
            set { assetPath = value; }
        }
        private static string assemblySuffix = "";
        public static string AssemblySuffix {
            get { return assemblySuffix; }
            set { assemblySuffix = value; }
        }

        public static bool IsHomePage = false;
        public static bool IsDocumentView = false;
        /// <summary>
        /// Controls whether the header title opens the document contents, and whether the title
        /// width is sized for three icons or four.
        /// </summary>
        public static ContentStatus CurrentContentStatus = ContentStatus.HasContent;
        /// <summary>
        /// These two IDs identify the open document version and section. The share, bookmark and
        /// contents handlers all read them.
        /// </summary>
        public static int CurrentWebDocVersionID = 0;
        public static int CurrentWebDocContentID = 0;
        /// <summary>
        /// Stays null until a document's contents are loaded. OnShareClicked shows a warning
        /// instead of sharing while it is null.
        /// </summary>
        public static List<ContentsItem> CurrentWebDocContents = null;
        public static List<WebDocTagXRef> CurrentWebDocTagXRefs = null;
        public static List<BookmarkItem> BookmarkItems = new List<BookmarkItem>();
        public static bool IsWindowsMobile = false;

        public static string StyleSheetDefaultContents = "";
        /// <summary>
        /// Probed by CheckInternetConnection once the operating system reports a connection.
        /// </summary>
        public static string InternetConnectionTestPage = PublishedFiles.RENRELIAWebsiteURL + "/Code/CheckConnectivity";

        /// <summary>
        /// The position of each entry matters: ResetHeaderSearch uses Layout.Default.CurrentView as
        /// an index into this list.
        /// </summary>
        public static List<RENRELIAMenuView> ContextMenuViews = new List<RENRELIAMenuView>();
        public static List<RENRELIAMenuView> AdditionalMenuViews = new List<RENRELIAMenuView>();

        /// <summary>
        /// Computed by SetButtonWidth from ScreenWidth. BuildToggle and BuildButtonRow reserve
        /// space based on it.
        /// </summary>
        public static int ButtonWidth = 0;

        public static List<WebDoc> AllWebDocuments = null;
        public static List<RENRELIAMenuView> ListStandards = new List<RENRELIAMenuView>();
        public static List<RENRELIAMenuView> ListResources = new List<RENRELIAMenuView>();
        public static List<RENRELIAMenuView> ListNews = new List<RENRELIAMenuView>();
        public static List<RENRELIAMenuView> ListTraining = new List<RENRELIAMenuView>();
        public static RENRELIAMenuView SurveyView = null;


        /// <summary>
        /// Must be assigned before any header tap or navigation helper runs, because they call
        /// Hide, Show and IsVisible on it directly.
        /// </summary>
        public static FormsPopup.Popup MenuPopUp = null;
        public static List<DownloadItem> DownloadItems = new List<DownloadItem>();
        public static Progress<ProgressDownload> ProgressReporter = new Progress<ProgressDownload>();

        /// <summary>
        /// Initialised from the clock ticks when the class is first used, so it differs between
        /// launches.
        /// </summary>
        public static long StyleSheetVersion = DateTime.Now.Ticks;

        /// <summary>
        /// Zero until the host sets it. GetHeader replaces a zero with 200 so the header widths
        /// stay positive.
        /// </summary>
        public static int ScreenWidth = 0;
        public static int ScreenHeight = 0;
        public static bool ScreenOrientation = true;
        public static int HeaderHeight = 0;

        /// <summary>
        /// The minimum travel, in the same units as the touch coordinates, that CheckForSwipe
        /// accepts as a swipe.
        /// </summary>
        public static int MinMovement = 60;

        /// <summary>
        /// Replaced on every GetHeader call. SetHeaderTitleWidth, GoToPage and RefreshHeaderStyles
        /// always work on the current label.
        /// </summary>
        public static Label PageTitle = new Label();
        public static List<Setting> AppSettings = new List<Setting>();

        // AT STARTUP, DEFINE THE RENRELIA CONTEXTMENU MENUS
        public static void BuildContextMenuViews()
        {
            // Ten entries. Their order decides which navigation target each CurrentView index maps
            // to.
            var atlist = new List<RENRELIAMenuView>();
            atlist.Add(new RENRELIAMenuView("Home", null, "GarveVia.Layout.Home", false, true));
            atlist.Add(new RENRELIAMenuView("Search", null, "GarveVia.Layout.Search", false, true));
            atlist.Add(new RENRELIAMenuView("Txt_Standards", null, "GarveVia.Layout.ListStandards", false, true));
            atlist.Add(new RENRELIAMenuView("Txt_Resources", null, "GarveVia.Layout.ListResources", false, true));
            atlist.Add(new RENRELIAMenuView("Txt_News", null, "GarveVia.Layout.ListNews", false, true));
            atlist.Add(new RENRELIAMenuView("Txt_Training", null, "GarveVia.Layout.ListTrainings", false, true));
            atlist.Add(new RENRELIAMenuView("Bookmarks", null, "GarveVia.Layout.Bookmarks", false, true));
            atlist.Add(new RENRELIAMenuView("Settings", null, "GarveVia.Layout.Settings", false, true));
            atlist.Add(new RENRELIAMenuView("Feedback", null, "GarveVia.Layout.Feedback", false, true));
            atlist.Add(new RENRELIAMenuView("About", null, "GarveVia.Layout.About", true, true));
            // Replaces the whole list, so calling this again does not create duplicate entries.
            ContextMenuViews = atlist;
        }

        // AT STARTUP, DEFINE THE RENRELIA ADDITIONAL MENUS
        public static void BuildAdditionalMenuViews()
        {
            // These pages sit outside the context menu. GoToPage falls back to them when
            // Layout.Default.AddView refuses a navigation target.
            var atlist = new List<RENRELIAMenuView>();
            atlist.Add(new RENRELIAMenuView("Home3", "Home2", "GarveVia.Layout.UpdateCheck", false, true));
            atlist.Add(new RENRELIAMenuView("Welcome", null, "GarveVia.Layout.Welcome", false, false));
            atlist.Add(new RENRELIAMenuView("TermsConditions", null, "GarveVia.Layout.TermsConditions", true, false));
            AdditionalMenuViews = atlist;
        }

        // USED TO CREATE BUTTONS AND STANDARDISE THEIR SIZES
        public static void SetButtonWidth()
        {
            // The width is split into five equal slots after padding, then clamped. For example, a
            // 400 wide Android screen gives round((400-38)/5) = 72, a 200 wide screen gives 32,
            // which becomes 60, and a 700 wide screen gives 132, which becomes 110.
            int paddingWidth = Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android" ? 38 : 30;
            ButtonWidth = (int)Math.Round((double)(ScreenWidth - paddingWidth) / 5);
            if (ButtonWidth < 60) { ButtonWidth = 60; }
            if (ButtonWidth > 110) { ButtonWidth = 110; }
        }
        /// <summary>
        /// The handler is attached before the button is returned, so callers only need to add it to
        /// a layout.
        /// </summary>
        public static Button CreateButton(string text, EventHandler clickEvent)
        {
            Button abtn = new Button
            {
                Text = text,
                VerticalOptions = LayoutOptions.Center
            };
            abtn.Clicked += clickEvent;
            return abtn;
        }

        // =========================================================
        // ==================== HEADER FUNCTIONS 
        // =========================================================

        // RENRELIA STANDARD HEADER
        public static void GetHeader(bool isHomePage, string headerText)
        {
            IsHomePage = isHomePage;                   // USED TO MANAGE THE HOMEPAGE LAYOUT
            try
            {
                // Falls back to 200 when the screen size is not known yet, so SetHeaderTitleWidth
                // and the icon layout still get a positive width.
                ScreenWidth = ScreenWidth == 0 ? 200 : ScreenWidth;

                #region MENU CIRCLE ICON
                // MENU CIRCLE ICON
                SKCanvasView theMenu = new SKCanvasView
                {
                    Style = GlobalAppStyles.AllStyles["HeadingSVG"]
                };
                var theMenuTap = new TapGestureRecognizer();
                theMenuTap.Tapped += delegate (object s, EventArgs e) {
                    // The tap toggles the popup. The context menu is rebuilt every time it opens,
                    // so it reflects the current state.
                    if (MenuPopUp.IsVisible)
                    {
                        MenuPopUp.Hide();
                    }
                    else
                    {
                        PopupMenuBuilder.BuildContextMenu();
                        MenuPopUp.Show();
                    }
                };
                theMenu.GestureRecognizers.Add(theMenuTap);

                // BACK ARROW - ONLY USED ON DOCUMENTVIEW
                SKCanvasView theBackArrow = new SKCanvasView
                {
                    Style = GlobalAppStyles.AllStyles["HeadingSVG"],
                    IsVisible = false
                };
                var theBackArrowTap = new TapGestureRecognizer();
                // The back arrow starts hidden. ResetHeader shows it only in document view.
                theBackArrowTap.Tapped += delegate (object s, EventArgs e) {
                    OnBackToTopLevelMenuClicked(s, e);
                };
                theBackArrow.GestureRecognizers.Add(theBackArrowTap);
                #endregion

                // PAGE TITLE
                int titleWidth = SetHeaderTitleWidth();
                // The width comes from SetHeaderTitleWidth, which was called just above. That call
                // also resized the previous PageTitle label before this new label replaced it.
                PageTitle = new Label
                {
                    Text = headerText,
                    Style = GlobalAppStyles.AllStyles["HeadingTitle"],
                    WidthRequest = titleWidth
                };
                // In a document, tapping its title opens the document's contents.
                var theTitleTap = new TapGestureRecognizer();
                // Outside a document the title tap does nothing.
                theTitleTap.Tapped += delegate (object s, EventArgs e) {
                    if (CurrentContentStatus == ContentStatus.Document) { OnContentsClicked(s, e); }
                };
                PageTitle.GestureRecognizers.Add(theTitleTap);

                #region BOOKMARK & SHARE ICONS
                // BOOKMARK ICON
                SKCanvasView theBookmark = new SKCanvasView
                {
                    Style = GlobalAppStyles.AllStyles["HeadingSVG"],
                    IsVisible = false
                };
                var theBookmarkTap = new TapGestureRecognizer();
                theBookmarkTap.Tapped += delegate (object s, EventArgs e) {
                    OnBookmarkClicked(s, e);
                };
                theBookmark.GestureRecognizers.Add(theBookmarkTap);

                // SHARE ICON
                SKCanvasView theShare = new SKCanvasView
                {
                    Style = GlobalAppStyles.AllStyles["HeadingSVG"],
                    IsVisible = false
                };
                var theShareTap = new TapGestureRecognizer();
                theShareTap.Tapped += delegate (object s, EventArgs e) {
                    OnShareClicked(s, e);
                };
                theShare.GestureRecognizers.Add(theShareTap);
                #endregion

                #region SEARCH & HOME ICONS
                // SEARCH ICON
                SKCanvasView theSearch = new SKCanvasView
                {
                    Style = GlobalAppStyles.AllStyles["HeadingSVG"]
                };
                var theSearchTap = new TapGestureRecognizer();
                theSearchTap.Tapped += delegate (object s, EventArgs e) {
                    GoToSearch();
                };
                theSearch.GestureRecognizers.Add(theSearchTap);

                // HOME ICON
                SKCanvasView theHome = new SKCanvasView
                {
                    Style = GlobalAppStyles.AllStyles["HeadingSVG"]
                };
                var theHomeTap = new TapGestureRecognizer();
                theHomeTap.Tapped += delegate (object s, EventArgs e) {
                    // The home icon is also the target of the loading animation in LoadingShow.
                    Layout.Default.GoHome();
                };
                theHome.GestureRecognizers.Add(theHomeTap);
                #endregion

                #region COMBINE THE ICONS
                // THE INITIAL HEADER STACK LAYOUT CONTAINS ALL THE ICONS
                StackLayout initSL = new StackLayout
                {
                    Style = GlobalAppStyles.AllStyles["Heading"],
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                        // LEFT SIDE ICONS
                        theMenu,
                        theBackArrow,
                        // MIDDLE PAGE TITLE
                        PageTitle,
                        // RIGHT SIDE ICONS
                        theBookmark,
                        theShare,
                        theSearch,
                        theHome
                    }
                };

                // WE AlSO HAVE A BOXVIEW AS A HORIZONTAL LINE AT THE BOTTOM OF THE HEADER
                StackLayout headerSL = new StackLayout
                {
                    Spacing = 0,
                    Children = {
                        initSL,
                        new BoxView {
                            Style = GlobalAppStyles.AllStyles["HeaderHorizontalLine"],
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        }
                    }
                };

                // SET THE HEADER BINDING
                Layout.Default.Header = headerSL;

                // RESET THE HEADER ICON STYLES BASED ON WHETHER THEY ARE VISIBLE OR NOT AT PRESENT
                RefreshHeaderStyles();
                #endregion
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(8, "Problem getting the page header", ex, typeof(AppHelper).Name, "GetHeader");
                // After an error, the header is a bare styled row with no icons in it.
                StackLayout initSL = new StackLayout
                {
                    Style = GlobalAppStyles.AllStyles["Heading"],
                    Orientation = StackOrientation.Horizontal
                };
                Layout.Default.Header = initSL;
            }
        }
        // THE ABOVE HEADER CODE REQUIRED THIS METHOD TO RESET THE VARIOUS ICONS BASED ON VISIBILITY
        public static void RefreshHeaderStyles()
        {
            try
            {
                // The header's first child is the icon row and its second is the horizontal line,
                // as built in GetHeader.
                StackLayout headerSL = (StackLayout)Layout.Default.Header.Children[0];
                PageTitle.Style = GlobalAppStyles.AllStyles["HeadingTitle"];
                SetHeaderTitleWidth();
                headerSL.Style = GlobalAppStyles.AllStyles["Heading"];
                Layout.Default.Header.Children[1].Style = GlobalAppStyles.AllStyles["HeaderHorizontalLine"];
                // On iOS the row gets an extra 20 units of top margin.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    headerSL.Margin = new Thickness(0, 20, 0, 0);
                }
                // Only reached when every style was applied without an error.
                IsFirstLoad = false;
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(8, "Problem refreshing the header styles", ex, typeof(AppHelper).Name, "RefreshHeaderStyles");
            }
        }

        // RENRELIA STANDARD HEADER
        public static void SetHeaderIcons()
        {
            // Children are drawn by position: 0 menu, 1 back, 3 bookmark, 4 share, 5 search, 6
            // home. Index 2 is the title label and gets no icon. Nothing here catches errors, so
            // the header from GetHeader must exist.
            StackLayout headerSL = (StackLayout)Layout.Default.Header.Children[0];
            ManageSVG.DrawSVGIcon((SKCanvasView)headerSL.Children[0], PublishedFiles.PCLResourceImagesDir, "menusvg.svg");
            ManageSVG.DrawSVGIcon((SKCanvasView)headerSL.Children[1], PublishedFiles.PCLResourceImagesDir, "backsvg.svg");
            ManageSVG.DrawSVGIcon((SKCanvasView)headerSL.Children[3], PublishedFiles.PCLResourceImagesDir, "bookmarksvg.svg");
            ManageSVG.DrawSVGIcon((SKCanvasView)headerSL.Children[4], PublishedFiles.PCLResourceImagesDir, "sharesvg.svg");
            ManageSVG.DrawSVGIcon((SKCanvasView)headerSL.Children[5], PublishedFiles.PCLResourceImagesDir, "searchsvg.svg");
            ManageSVG.DrawSVGIcon((SKCanvasView)headerSL.Children[6], PublishedFiles.PCLResourceImagesDir, "iconsvg.svg");
        }

        // THE HEADER IS THE SAME ACROSS THE APP - EXCEPT THIS METHOD REMOVES THE SEARCH BAR FOR DOCUMENTVIEW
        public static void ResetHeader(bool isDocumentView)
        {
            // The title width is recalculated first, because CurrentContentStatus, which sets the
            // icon count, may have just changed.
            try
            {
                SetHeaderTitleWidth();
                StackLayout headerSL = (StackLayout)Layout.Default.Header.Children[0];

                // SWITCH BETWEEN DOCUMENT VIEWER VS OTHER EXPERIENCES
                headerSL.Children[0].IsVisible = !isDocumentView;
                // Document view swaps the menu icon for the back arrow, shrinks the title font
                // from 15 to 11, and shows the bookmark and share icons.
                headerSL.Children[1].IsVisible = isDocumentView;
                ((Label)headerSL.Children[2]).FontSize = isDocumentView ? 11 : 15;
                headerSL.Children[3].IsVisible = isDocumentView;
                headerSL.Children[4].IsVisible = isDocumentView;

                // Outside document view, search visibility depends on the current page, so
                // ResetHeaderSearch decides it.
                if (!isDocumentView) { ResetHeaderSearch(); }
                else
                {
                    // This always hides the search icon, since the branch only runs when
                    // isDocumentView is true.
                    headerSL.Children[5].IsVisible = !isDocumentView;
                }
                // The home icon is hidden in document view and shown otherwise.
                headerSL.Children[6].IsVisible = !isDocumentView;
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(8, "Problem resetting the header icons", ex, typeof(AppHelper).Name, "ResetHeader");
            }
        }

        // SHOW OR HIDE THE SEARCH ICON ON THE RENRELIA PAGE HEADER
        public static void ResetHeaderSearch()
        {
            try
            {
                StackLayout headerSL = (StackLayout)Layout.Default.Header.Children[0];
                // The search icon is hidden only while the current context menu view navigates to
                // the Search page. An index outside ContextMenuViews throws, and the catch logs it
                // without changing the icon.
                bool theState = ContextMenuViews[Layout.Default.CurrentView].Navigation.Equals("GarveVia.Layout.Search") ? false : true;
                headerSL.Children[5].IsVisible = theState;
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(8, "Problem resetting the header for searches", ex, typeof(AppHelper).Name, "ResetHeaderSearch");
            }
        }

        // THE SIZE OF THE TITLE VARY ACROSS THE DIFFERENT EXPERIENCES, SO IT'S CALCULATED ON THE FLY
        // WE NEED TO RETURN THE WIDTH FOR OTHER EXPERIENCES
        public static int SetHeaderTitleWidth()
        {
            // With no document access, the title shares the row with three icons instead of four.
            int amt = CurrentContentStatus == ContentStatus.NoDocAccess ? 3 : 4;
            // Each icon takes its width plus 10 units. For example, a 400 wide screen with 30 wide
            // icons and four slots gives 400 - 120 - 40 = 240.
            int titleWidth = ScreenWidth - (GlobalAppStyles.DefaultIconWidth * amt) - (10 * amt);
            if (Device.RuntimePlatform == Device.UWP) { titleWidth = titleWidth - 20; }   // THERE IS SOMETHING SLIGHTLY WRONG WITH THE UWP CALCULATION, SO WE HAD TO REDUCE IT
            // Never returns less than 100, even on very narrow screens.
            titleWidth = titleWidth < 100 ? 100 : titleWidth;
            // Applies the width to the current title as well as returning it, so callers that
            // ignore the result still resize the label.
            if (PageTitle != null)
            {
                PageTitle.WidthRequest = titleWidth;
            }
            return titleWidth;
        }

        // =========================================================
        // ==================== MENUS 
        // =========================================================

        public static string GetImageName(string prefix, string suffix)
        {
            // Night mode is read from the stored settings each time this is called.
            int currTheme = ManageSettings.GetSettingValue(SettingType.NightMode).SettingValue;
            // A night mode value of 1 appends "2" to the prefix. For example, prefix "logo" with
            // suffix "svg" gives "logo2.svg" in night mode and "logo.svg" otherwise.
            string themeSuffix = currTheme == 1 ? "2" : "";
            // A null or empty suffix falls back to ".png".
            string extension = String.IsNullOrEmpty(suffix) ? ".png" : "." + suffix;
            return prefix + themeSuffix + extension;
        }
        public static string GetImageName(string prefix)
        {
            // Passes "png" explicitly, which gives the same result as the empty-suffix fallback.
            return GetImageName(prefix, "png");
        }
        public static void GoToSearch()
        {
            GoToPage("Search", "GarveVia.Layout.Search");
        }
        public static void GoToPage(string titleText, string navigation)
        {
            // The popup is hidden first, so a page chosen from the menu does not stay covered by
            // it.
            MenuPopUp.Hide();
            PageTitle.Text = titleText;
            // AddView reports whether the target is a regular view. If it is not, the page opens
            // through GoToAdditionalPage instead.
            if (Layout.Default.AddView(navigation))
            {
                Layout.Default.ShowView();
            }
            else
            {
                Layout.Default.GoToAdditionalPage(titleText, navigation);
            }
            // Runs after the navigation, so the search icon matches the page that is now shown.
            ResetHeaderSearch();
        }
        public static void OnBackToTopLevelMenuClicked(object sender, System.EventArgs e)
        {
            // Leaving a document resets the status first, so ResetHeader and the title-width
            // calculation see the non-document state.
            CurrentContentStatus = ContentStatus.HasContent;
            ResetHeader(false);
            Layout.Default.ShowView();
            // Outside iOS, the document web view is pointed at a blank page when the reader leaves
            // the document.
            if (Device.RuntimePlatform != Device.iOS) { DocumentViewer.WVE.Source = PublishedFiles.HTMLBlank; }
        }

        // RENRELIA STANDARD BASED ON WEBDOC
        public static void OnShareClicked(object sender, System.EventArgs e)
        {
            try
            {
                MenuPopUp.Hide();
                // The version is looked up before the contents check, because the link needs its
                // DocID and Language.
                WebDocVersion wdv = ManageContent.GetWebDocVersion(CurrentWebDocVersionID);
                // The link carries the document, version, language and section IDs as query
                // parameters of the website's ViewContent page.
                string shareLink = PublishedFiles.RENRELIAWebsiteURL + "/ViewContent?DocID=" + wdv.DocID.ToString() +
                    "&VersionID=" + CurrentWebDocVersionID.ToString() + "&Lang=" +
                    wdv.Language + "&ContentID=" + CurrentWebDocContentID.ToString();
                string webDocTitle = "";
                // Without loaded contents there is no section title to share, so a warning popup
                // is shown instead.
                if (CurrentWebDocContents == null)
                {
                    PopupMenuBuilder.BuildGenericOKMenu(Lang.Warning_Sharing1, Lang.Warning_Sharing2);
                    MenuPopUp.Show();
                }
                else
                {
                    // Stops at the first contents item whose ID matches the current section. If
                    // none matches, the title stays empty and the message is just ": ".
                    foreach (ContentsItem ci in CurrentWebDocContents)
                    {
                        if (ci.ID == CurrentWebDocContentID)
                        {
                            webDocTitle = wdv.Title + " - " + ci.Text;
                            break;
                        }
                    }
                    // The link travels in the share message's Url. On platforms that support it,
                    // it is also copied to the clipboard below.
                    string theMessageText = webDocTitle + ": ";
                    CrossShare.Current.Share(new ShareMessage
                    {
                        Title = webDocTitle,
                        Text = theMessageText,
                        Url = shareLink
                    });
                    // Clipboard support varies by platform, so it is checked before the link is
                    // copied.
                    if (CrossShare.Current.SupportsClipboard)
                    {
                        CrossShare.Current.SetClipboardText(shareLink);
                    }

                    // TRACK SHARING
                    ManageErrors.LogError(1, CurrentWebDocVersionID.ToString() + "-" + CurrentWebDocContentID.ToString(), null, typeof(AppHelper).Name, "Share");
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(4, "Ooops - the Sharing failed", ex, typeof(AppHelper).Name, "OnShareClicked");
            }
        }

        // RENRELIA STANDARD BASED ON WEBDOC
        public static void OnBookmarkClicked(object sender, System.EventArgs e)
        {
            // Only an existing bookmark has a description to edit. A new bookmark opens the same
            // menu with an empty description.
            bool isBookmark = ManageBookmarks.ContentIsBookmarked(CurrentWebDocContentID);
            string bmDesc = "";
            if (isBookmark)
            {
                // The ID passed here is the current section, not the document version, so
                // bookmarks are kept per section.
                bmDesc = ManageBookmarks.GetBookmarkDescription(CurrentWebDocContentID);
            }
            PopupMenuBuilder.BuildBookmarkAddOrEditMenu(bmDesc);
            MenuPopUp.Show();
        }

        // RENRELIA STANDARD - VIEW SPECIFIC
        public static void OnContentsClicked(object sender, System.EventArgs e)
        {
            // Replaces the main content with the contents view for the current version, passing
            // the current section along with it.
            Layout.Default.MainContent.Content = new DocumentContents(CurrentWebDocVersionID, CurrentWebDocContentID);
        }

        // =========================================================
        // ==================== FULLNAME & HEADER 
        // =========================================================

        public static void BuildToggle(StackLayout wrapperSL, Func<int, int, int> switcherActionMethod, int switcherActionParam, bool isToggled)
        {
            // The label takes the screen width minus the button width plus 100 and a further 20.
            // For example, 400 - (72 + 100) - 20 = 208.
            int reservedWidth = ButtonWidth + 100;
            int labelWidth = ScreenWidth - reservedWidth - 20;
            StackLayout settingsRowSL = new StackLayout
            {
                Style = GlobalAppStyles.AllStyles["SettingsWidgetWrapper"],
                Children = {
                    new Label
                    {
                        // The label text comes from a localised key built from the parameter. For
                        // example, 3 looks up "Setting_3".
                        Text = LangHelper.GetString("Setting_" + switcherActionParam.ToString()),
                        Style = GlobalAppStyles.AllStyles["FormSubTitle2"],
                        WidthRequest = labelWidth
                    },
                    new SwitchWrapper
                    {
                        Style = GlobalAppStyles.AllStyles["SettingsSwitcher"],
                        IsToggled = isToggled,
                        HorizontalOptions = LayoutOptions.EndAndExpand
                    }
                }
            };
            var switcher = (SwitchWrapper)settingsRowSL.Children[1];
            // Each toggle calls the callback with the same parameter and 1 for on or 0 for off.
            // The callback's return value is ignored.
            switcher.Toggled += delegate (object s, ToggledEventArgs e) {
                switcherActionMethod.Invoke(switcherActionParam, switcher.IsToggled ? 1 : 0);
            };
            wrapperSL.Children.Add(settingsRowSL);
        }
        public static StackLayout BuildFormEntryBlock(StackLayout wrapper, string title, bool wireUpFocusEvent, View entryField)
        {
            // The title label is added to the wrapper above the block, so each call adds two
            // children to the wrapper.
            wrapper.Children.Add(
                new Label { Text = title, Style = GlobalAppStyles.AllStyles["FormSubTitle"] });
            StackLayout block = new StackLayout { Style = GlobalAppStyles.AllStyles["FormItemWrapper"] };
            block.Children.Add(entryField);
            block.Children.Add(new BoxView { Style = GlobalAppStyles.AllStyles["FormLine"] });
            wrapper.Children.Add(block);

            // The entry field is child 0 and the underline is child 1 of the block. The focus
            // handlers rely on that order to colour the underline.
            if (wireUpFocusEvent)
            {
                block.Children[0].Focused += delegate (Object s, FocusEventArgs e) {
                    ((BoxView)block.Children[1]).BackgroundColor = GlobalAppStyles.Turquoise;
                };
                block.Children[0].Unfocused += delegate (Object s, FocusEventArgs e) {
                    ((BoxView)block.Children[1]).BackgroundColor = GlobalAppStyles.SandDark;
                };
            }
            // The block is returned so callers can reach the entry field and underline later.
            return block;
        }
        public static void BuildButtonRow(StackLayout wrapperSL, Func<int, int, int> switcherActionMethod, string desc, string buttonText)
        {
            // Uses the same width split as BuildToggle, so button rows and toggle rows line up.
            int availableWidth = ScreenWidth - 20;
            int reservedWidth = ButtonWidth + 100;
            int labelWidth = availableWidth - reservedWidth;
            StackLayout settingsRowSL = new StackLayout
            {
                Style = GlobalAppStyles.AllStyles["SettingsWidgetWrapper"],
                Children = {
                    new Label
                    {
                        Text = desc,
                        Style = GlobalAppStyles.AllStyles["FormSubTitle2"],
                        WidthRequest = labelWidth
                    },
                    new Button
                    {
                        Style = GlobalAppStyles.AllStyles["FormButton"],
                        Text = buttonText,
                        HorizontalOptions = LayoutOptions.EndAndExpand
                            }
                }
            };
            // The button ignores parameters and always calls the callback with (0, 0).
            var btn = (Button)settingsRowSL.Children[1];
            btn.Clicked += delegate (object s, EventArgs e) {
                switcherActionMethod.Invoke(0, 0);
            };
            wrapperSL.Children.Add(settingsRowSL);
        }
        public static int CheckForSwipe(double startX, double endX, double startY, double endY)
        {
            // Returns -2 for a downward swipe, 2 for upward, 1 for leftward, -1 for rightward, and
            // 0 when the gesture is too short or too diagonal.
            int retInt = 0;
            double rat = 0.7;
            // The slope is horizontal travel over vertical travel. With no vertical movement it
            // becomes infinity and counts as horizontal. With no movement at all it is NaN, fails
            // both tests, and returns 0.
            double slope = Math.Abs((endX - startX) / (endY - startY));
            // A steep gesture (slope under 0.7) with more than MinMovement vertical travel is
            // vertical. A flat one (slope over 1.7) with enough horizontal travel is horizontal.
            // Anything between counts as diagonal and returns 0.
            if (slope < rat && Math.Abs(endY - startY) > MinMovement)
            {
                // Screen Y grows downward, so a start Y above the end Y means a downward swipe.
                if (startY < endY) { retInt = -2; }
                else if (startY > endY) { retInt = 2; }
            }
            else if (slope > 1 + rat && Math.Abs(endX - startX) > MinMovement)
            {
                // For example, a swipe from (100,100) to (20,110) has a slope of 80/10 = 8 and 80
                // units of horizontal travel, so it returns 1.
                if (endX < startX) {
                    retInt = 1;
                }
                else if (endX > startX) {
                    retInt = -1;
                }
            }
            return retInt;
        }

        /// <summary>
        /// The OS connectivity flag is checked first, and only then is the test page probed, for
        /// at most numSeconds. Any exception counts as offline.
        /// </summary>
        public static async Task<bool> CheckInternetConnection(int numSeconds)
        {
            // Starts false, so only a successful check returns true.
            bool isSuccess = false;
            try
            {
                // When the operating system already reports no connection, the remote probe is
                // skipped and the method returns at once.
                isSuccess = CrossConnectivity.Current.IsConnected;
                if (isSuccess)
                {
                    // The timeout is built from whole seconds. For example, 10 becomes a
                    // ten-second limit on the probe.
                    isSuccess = await CrossConnectivity.Current.IsRemoteReachable(new System.Uri(InternetConnectionTestPage), new TimeSpan(0, 0, numSeconds));
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(2, "CheckInternetConnection - problem occured while trying to check for connectivity", ex, typeof(AppHelper).Name, "CheckInternetConnection");
                isSuccess = false;
            }
            return isSuccess;
        }
        public static async Task<bool> CheckInternetConnection()
        {
            // The overload without a parameter waits up to 10 seconds.
            return await CheckInternetConnection(10);
        }

        // =================================================
        // ==================== LOADING
        // =================================================

        public static async Task LoadingShow()
        {
            // The flag stops a second call from starting another animation loop while one is
            // already running.
            if (!ManageSVG.IsLoading)
            {
                ManageSVG.IsLoading = true;
                ManageSVG.LoadingState = 0;
                // The animated icon is child 6 of the header row, the home icon, so the header
                // must already be built.
                var stackLayout = (StackLayout)Layout.Default.Header.Children[0];
                var theIcon = (SKCanvasView)stackLayout.Children[6];

                // Loops until LoadingHide clears the flag. The loop only checks the flag between
                // frames, so it can run up to one more 750 ms cycle after the flag is cleared.
                while (ManageSVG.IsLoading)
                {
                    // State 0 paints all four blobs in LoadingCol2, which clears the previous
                    // cycle.
                    if (ManageSVG.LoadingState == 0)
                    {
                        await ManageSVG.ChangeElementStyleWrapper("iconsvg.svg", "path", new List<string> { "blob1", "blob2", "blob3", "blob4" }, "fill", ManageSVG.LoadingCol2);
                    }
                    else
                    {
                        // States 1 to 4 paint blobs 1 up to the state in LoadingCol1, so the blobs
                        // fill in one at a time. State 3, for example, colours blob1, blob2 and
                        // blob3.
                        for (int i = 1; i <= ManageSVG.LoadingState; i++)
                        {
                            await ManageSVG.ChangeElementStyleWrapper("iconsvg.svg", "path", "blob" + i.ToString(), "fill", ManageSVG.LoadingCol1);
                        }
                    }
                    theIcon.InvalidateSurface();

                    // The state runs 0, 1, 2, 3, 4 and then goes back to 0, giving five frames of
                    // 750 ms in each cycle.
                    if (++ManageSVG.LoadingState > 4) { ManageSVG.LoadingState = 0; }
                    await Task.Delay(TimeSpan.FromMilliseconds(750));
                }
                // Once stopped, all blobs are set back to LoadingCol1 and the icon is redrawn, so
                // it stays in its resting colours.
                await ManageSVG.ChangeElementStyleWrapper("iconsvg.svg", "path", new List<string> { "blob1", "blob2", "blob3", "blob4" }, "fill", ManageSVG.LoadingCol1);
                theIcon.InvalidateSurface();
            }
        }
        public static void LoadingHide()
        {
            // Only clears the flag. LoadingShow notices it on its next frame and restores the icon
            // itself.
            ManageSVG.IsLoading = false;
        }
        public static int GetViewWidth (int blockingObjWidth)
        {
            // Gives the width left after an object of the given width. For example, 400 - 120 =
            // 280, or 270 on UWP.
            int viewWidth = ScreenWidth - blockingObjWidth;
                                                              // DETECT UWP AND REMOVE 10 PIXELS - THIS IS ACCOUNTING FOR SOME KIND OF WHITE SPACE DIFFERENCE
            if (Device.RuntimePlatform == Device.UWP) { viewWidth = viewWidth - 10; }
            return viewWidth;
        }

        // CREATE A PADDED STACK LAYOUT TO ACCOUNT FOR SWIPING
        public static SwipeableStackLayout GetSwipeablePadding(int contentHeight)
        {
            // The padding is a fixed height. The overload without a parameter uses 400.
            SwipeableStackLayout aswsl = new SwipeableStackLayout { HeightRequest = contentHeight };
            // A left swipe on the padding goes back in page history and a right swipe goes
            // forwards.
            aswsl.GoLeft += delegate {
                Layout.Default.GoBack();
            };
            aswsl.GoRight += delegate {
                Layout.Default.GoForwards();
            };
            // A label of spaces gives the layout content without showing any visible text.
            aswsl.Children.Add(new Label { Text = "                " });
            return aswsl;
        }
        public static SwipeableStackLayout GetSwipeablePadding()
        {
            return GetSwipeablePadding(400);
        }
        public static void GoToTermsAndConditions()
        {
            // Uses the same navigation target as the TermsConditions entry in AdditionalMenuViews,
            // so GoToPage reaches it through GoToAdditionalPage whenever AddView refuses it.
            GoToPage(Lang.TermsConditions, "GarveVia.Layout.TermsConditions");
        }
    }
}
