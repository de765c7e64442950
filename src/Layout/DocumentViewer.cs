/*
 * Shows a downloaded document version inside one web view that every DocumentViewer shares through
 * the static WVE and SL fields. ManageDocView drives each visit: it loads the version's contents
 * list and tag cross-references from the version's folder, picks a content item, and either reads
 * that item's HTML file or builds a contents list. It then hands the result to LoadDocumentView,
 * which wraps the text in a full HTML page with platform-specific styles and scripts, see-also
 * links and two navigation bars, and sets it as the web view's source. The AppHelper fields
 * CurrentWebDocVersionID, CurrentWebDocContentID, CurrentWebDocContents and CurrentWebDocTagXRefs
 * carry state between these steps, so the loads must run before the page is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using PCLStorage;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel.Document;
using DataNirvana.DomainModel;
using GarveVia.Code;
using static DataNirvana.AppHelper.LangHelper;

namespace GarveVia.Layout {
    /// <summary>
    /// A content view whose Content is the shared StackLayout; constructing one also starts loading
    /// the requested page into the shared web view.
    /// </summary>
    public class DocumentViewer : ContentView {

        /// <summary>
        /// One web view shared by every instance and created by the first constructor;
        /// LoadDocumentView writes each page into it, so a new page replaces whatever was shown
        /// before.
        /// </summary>
        public static WebViewExtended WVE = null;
        /// <summary>
        /// Shared container that holds WVE; the child count check in the constructor keeps WVE from
        /// being added to it twice.
        /// </summary>
        public static StackLayout SL = null;

        /// <summary>
        /// A webDocContentID of 0 asks ManageDocView to choose the version's first contents item.
        /// </summary>
        public DocumentViewer(int webDocVersionID, int webDocContentID) {

            if (WVE == null) {
                WVE = new WebViewExtended() {
                    Margin = new Thickness(0, 0, 0, 0)
                };

            }
            if (SL == null) {
                SL = new StackLayout() {
                    Style = GlobalAppStyles.AllStyles["DocumentView"],
                    Spacing = 0
                };
            }
            // The header is reset only on the switch into document mode from another mode, so
            // moving between document pages keeps the current header.
            if (AppHelper.CurrentContentStatus != ContentStatus.Document) {
                AppHelper.ResetHeader(true);
                AppHelper.CurrentContentStatus = ContentStatus.Document;
            }

            WVE.HorizontalOptions = LayoutOptions.FillAndExpand;
            // The web view fills the screen below the header; the same difference is later written
            // into the page's TestHeight script.
            WVE.HeightRequest = AppHelper.ScreenHeight - AppHelper.HeaderHeight;
            // SL holds WVE only once, however many viewers are constructed.
            if (SL.Children.Count == 0) {
                SL.Children.Add(WVE);
            }
            // Every viewer shows the same shared layout.
            this.Content = SL;

            // Not awaited, so the constructor returns before the page is loaded, and the web view
            // shows its earlier source until LoadDocumentView replaces it.
            ManageDocView(webDocVersionID, webDocContentID, false);
        }

        /// <summary>
        /// Both loads run before CurrentWebDocVersionID is updated below, so their cache checks
        /// compare against the version shown before this call; moving to a new version therefore
        /// always reads that version's files.
        /// </summary>
        public static async Task ManageDocView(int webDocVersionID, int webDocContentID, bool showContentsPage) {
            bool success1 = await LoadContentItems(webDocVersionID, false);
            bool success2 = await LoadTagXrefs(webDocVersionID);
            success1 = success1 && success2;
            // Content ID 0 means no specific item. Unless the contents page was asked for while an
            // item is already current, the first contents entry is used: for example
            // showContentsPage false, ID 0 and a list whose first item has ID 12 loads 12.html.
            if (webDocContentID == 0) {
                if (!showContentsPage || AppHelper.CurrentWebDocContentID == 0) {
                    if (AppHelper.CurrentWebDocContents != null && AppHelper.CurrentWebDocContents.Count > 0) {
                        webDocContentID = AppHelper.CurrentWebDocContents[0].ID;
                    }
                }
            }
            // headerContents stays empty for document pages; only the contents list adds a style
            // block to the page head.
            string headerContents = "";
            string fileContents = "";
            if (!showContentsPage) {
                fileContents = await GetFileContents(webDocVersionID, webDocContentID);
                // An empty result means the file was missing or could not be read, and the first
                // item is tried instead. The log records the original ID and the default.
                if (string.IsNullOrEmpty(fileContents)) {
                    // error getting document.  Was probably contents - open the default doc page instead.
                    if (AppHelper.CurrentWebDocContents != null && AppHelper.CurrentWebDocContents.Count > 0) {
                        int originalContentID = webDocContentID;
                        webDocContentID = AppHelper.CurrentWebDocContents[0].ID;
                        // The retry result is not checked again: if the first item's file is also
                        // missing, fileContents stays empty and the page load below is skipped.
                        fileContents = await GetFileContents(webDocVersionID, webDocContentID);
                        ManageErrors.LogError(ErrorTypes.Information, "Getting the original content " + originalContentID.ToString() + " for doc version " + webDocVersionID.ToString() + " failed, so retrieving the default content " + webDocContentID.ToString() + ".  This has probably occurred as the cache of zip files in dropbox or the search indexes are out-of-date.", null, typeof(DocumentViewer).Name, "ManageDocView");
                    }
                }
            }
            else {
                // On failure BuildContentsList returns empty strings, so the emptiness check
                // before the page load skips it and the previous page stays visible.
                BuildContentsList(out fileContents, out headerContents);
            }
            AppHelper.CurrentWebDocVersionID = webDocVersionID;
            // On the contents page an item that is already current is kept. BuildContentsList has
            // already run above with the value from before this assignment.
            if (!showContentsPage || AppHelper.CurrentWebDocContentID == 0) {
                AppHelper.CurrentWebDocContentID = webDocContentID;
            }
            // The title is set even when no page text was found.
            AppHelper.PageTitle.Text = Code.ManageContent.GetWebDocVersion(webDocVersionID).Title;
            if (!String.IsNullOrEmpty(fileContents)) {
                // Passing the just-stored current IDs means the match test in BuildSeeAlsoLinks
                // holds for this call.
                await LoadDocumentView(fileContents,
                                       headerContents,
                                       AppHelper.CurrentWebDocVersionID,
                                       AppHelper.CurrentWebDocContentID);
            }
            // The contents page leaves webDocContentID at 0 when an item was already current, so
            // the bookmark icon is not toggled there.
            if (webDocContentID > 0) {
                await ManageBookmarks.ToggleHeaderIcon(webDocContentID);
            }
            // Logged with version and content joined by a hyphen, for example 57-12, or 57-0 for a
            // contents page with no item chosen.
            ManageErrors.LogError(ErrorTypes.Milestone, webDocVersionID.ToString() + "-" + webDocContentID.ToString(), null, typeof(DocumentViewer).Name, "LoadDocumentView");
            // History records the ID used here, which is 0 for the contents page when an item was
            // already current.
            ManageHistory.AddNewView(webDocVersionID, webDocContentID);
        }

        /// <summary>
        /// Returns true when the list is already cached or was read with at least one item;
        /// forceRefresh makes the read happen even for the version already shown.
        /// </summary>
        public static async Task<bool> LoadContentItems(int webDocVersionID, bool forceRefresh) {
            bool success = false;
            try {
                // A repeat load of the current version reuses the cached list unless forceRefresh
                // is set. An empty or missing file empties the cache, so no other version's
                // contents stand in for it, and returns false.
                if (!forceRefresh && AppHelper.CurrentWebDocVersionID == webDocVersionID && AppHelper.CurrentWebDocContents != null) {
                    success = true;
                } else {
                    IFolder osFolder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
                    // Files for a version sit in a folder named after its ID under the app folder,
                    // for example version 57 in folder 57.
                    IFolder docFolder = await osFolder.GetFolderAsync(webDocVersionID.ToString());
                    // A missing folder logs a warning and returns false but, unlike an empty file,
                    // leaves the cached list untouched; the same holds when an exception is caught
                    // below.
                    if (docFolder == null) {
                        ManageErrors.LogError(ErrorTypes.Warning, "No directory exists for the given WebDocVersion " + webDocVersionID.ToString() + ".  Are you sure the information has been downloaded already?", null, typeof(DocumentViewer).Name, "LoadContentsPage");
                    } else {
                        // The contents file is named by the version ID plus ContentsFileSuffix,
                        // inside that version's folder.
                        List<ContentsItem> items = await AppIO.ReadFile<List<ContentsItem>>(webDocVersionID.ToString(), webDocVersionID.ToString() + PublishedFiles.ContentsFileSuffix);
                        if (items != null && items.Count > 0) {
                            AppHelper.CurrentWebDocContents = items;
                            success = true;
                        }
                        else {
                            AppHelper.CurrentWebDocContents = null;
                            ManageErrors.LogError(ErrorTypes.Warning, "Possible problem getting the contents page for webDocVersion " + webDocVersionID.ToString() + " - the list of contents was empty!", null, typeof(DocumentViewer).Name, "LoadContentsPage");
                        }
                    }
                }
            }
            catch (Exception ex) {
                ManageErrors.LogError(ErrorTypes.Exception, "Problem getting the contents page for webDocVersion " + webDocVersionID.ToString(), ex, typeof(DocumentViewer).Name, "LoadContentsPage");
            }
            return success;
        }

        /// <summary>
        /// Reads the version's tag cross-references into CurrentWebDocTagXRefs for
        /// BuildSeeAlsoLinks, returning true when they are read or the read is skipped.
        /// </summary>
        public static async Task<bool> LoadTagXrefs(int webDocVersionID) {
            bool success = false;
            try {
                // The skip test looks at the version ID and the contents list, the same test
                // LoadContentItems makes without forceRefresh, not at the cross-reference list
                // itself.
                if (AppHelper.CurrentWebDocVersionID == webDocVersionID && AppHelper.CurrentWebDocContents != null) {
                    success = true;
                }
                else {
                    IFolder osFolder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
                    IFolder docFolder = await osFolder.GetFolderAsync(webDocVersionID.ToString());
                    if (docFolder == null) {
                        ManageErrors.LogError(ErrorTypes.Warning, "No directory exists for the given WebDocVersion " + webDocVersionID.ToString() + ".  Are you sure the information has been downloaded already?", null, typeof(DocumentViewer).Name, "LoadTagXrefs");
                    } else {
                        List<WebDocTagXRef> items = await AppIO.ReadFile<List<WebDocTagXRef>>(webDocVersionID.ToString(), webDocVersionID.ToString() + PublishedFiles.TagXRefFileSuffix);
                        // An empty or missing list logs a warning, returns false and leaves
                        // CurrentWebDocTagXRefs as it was.
                        if (items != null && items.Count > 0) {
                            AppHelper.CurrentWebDocTagXRefs = items;
                            success = true;
                        }
                        else {
                            ManageErrors.LogError(ErrorTypes.Warning, "Possible problem getting the tag XRefs for webDocVersion " + webDocVersionID.ToString() + " - the list of XRefs was empty!", null, typeof(DocumentViewer).Name, "LoadTagXrefs");
                        }
                    }
                }
            }
            catch (Exception ex) {
                ManageErrors.LogError(ErrorTypes.Exception, "Problem getting the tag XRefs page for webDocVersion " + webDocVersionID.ToString(), ex, typeof(DocumentViewer).Name, "LoadTagXrefs");
            }
            return success;
        }

        /// <summary>
        /// Returns the HTML text for one content item, or an empty string when the folder or file
        /// is missing or reading throws; callers treat the empty string as failure.
        /// </summary>
        public static async Task<string> GetFileContents(int webDocVersionID, int webDocContentID) {
            string fileContents = "";
            try {
                IFolder osFolder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
                IFolder docFolder = await osFolder.GetFolderAsync(webDocVersionID.ToString());
                if (docFolder == null) {
                    ManageErrors.LogError(ErrorTypes.Warning, "No directory exists for the given WebDocVersion " + webDocVersionID.ToString() + ".  Are you sure the information has been downloaded already?", null, typeof(DocumentViewer).Name, "GetFileContents");
                } else {
                    // Each item's text is stored as the content ID plus .html, so content 12 of
                    // version 57 is read from 57/12.html.
                    string fileName = webDocContentID.ToString() + ".html";
                    // Checking first means a missing file is logged as a warning instead of being
                    // raised as an exception into the catch.
                    if (await docFolder.CheckExistsAsync(fileName) == ExistenceCheckResult.FileExists) {
                        fileContents = await (await docFolder.GetFileAsync(fileName)).ReadAllTextAsync();
                    } else { 
                        ManageErrors.LogError(ErrorTypes.Warning, "Possible problem getting the file contents for webDocVersion " + webDocVersionID.ToString() + " and webDocContentID " + webDocContentID.ToString() + " - the file contents were empty!", null, typeof(DocumentViewer).Name, "GetFileContents");
                    }
                }
            }
            catch (Exception ex) {
                ManageErrors.LogError(ErrorTypes.Exception, "Problem getting the file contents for webDocVersionID " + webDocVersionID.ToString() + " and webDocContentID " + webDocContentID.ToString(), ex, typeof(DocumentViewer).Name, "GetFileContents");
            }
            return fileContents;
        }

        /// <summary>
        /// Builds the whole page around fileContents and makes it the shared web view's source; any
        /// exception is logged as a failure.
        /// </summary>
        public static async Task LoadDocumentView(string fileContents, string headerContents, int webDocVersionID, int webDocContentID) {
            try {
                IFolder osFolder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
                IFolder stylesFolder = await osFolder.GetFolderAsync(AppIO.StylesSubFolder);
                string stylesPath = stylesFolder.Path;
                string pathSeparator = (Device.RuntimePlatform == Device.UWP) ? @"\" : @"/";
                WebDocVersion webDocVersion = Code.ManageContent.GetWebDocVersion(webDocVersionID);
                // The organisation acronym picks the stylesheet file, site_ plus the acronym plus
                // .min.css, in both platform branches.
                string orgAcronym = Code.ManageContent.GetOrganisationAcronym(Code.ManageContent.GetWebDoc(webDocVersion.DocID).OrganisationID);
                StringBuilder sb = new StringBuilder();
                // The lowercased language code goes between the two template parts. For
                // right-to-left languages the extra text ends the quoted value and starts a dir
                // value of rtl, which the quote at the start of HtmlPrefix1b must close.
                sb.Append(PublishedFiles.HtmlPrefix1a);
                sb.Append(webDocVersion.Language.ToLower());
                if (LanguageIsRightToLeft(webDocVersion.Language)) {
                    sb.Append("\" dir=\"rtl");
                }
                sb.Append(PublishedFiles.HtmlPrefix1b);
                // Contents pages pass their style block here so it lands in the page head;
                // document pages pass an empty string.
                sb.Append(headerContents);
                // On UWP the stylesheet and scripts are inlined into the HTML rather than linked
                // by local path, and the body margins are 15px and 20px instead of 10px.
                if (Device.RuntimePlatform == Device.UWP) {
                    sb.Append(PublishedFiles.HtmlViewPort);
                    string css = await (await stylesFolder.GetFileAsync("site_" + orgAcronym + ".min.css")).ReadAllTextAsync();
                    sb.Append(@"<style>body {");
                    sb.Append(@"font-family: 'Open Sans', Verdana, Roboto, Arial, sans-serif;");
                    sb.Append(@"margin-left: 15px; margin-right:20px;");
                    sb.Append(@"overflow-wrap: break-word; word-wrap: break-word; word-break:break-word;");
                    sb.Append(@"}</style>");
                    sb.Append(@"<style>" + css);
                    sb.Append(@"</style>");
                    int nightMode = ManageSettings.GetSettingValue(SettingType.NightMode).SettingValue;
                    // The night mode setting is written into a page script variable as its raw
                    // number.
                    sb.Append("<script type='text/javascript'>var vvvvvv=" + nightMode.ToString() + ";</script>");
                    // The swipe script is added only on UWP.
                    sb.Append(PublishedFiles.HtmlJavaScriptForSwiping);
                }
                else {
                    // Among the non-UWP platforms, only iOS gets the viewport tag.
                    if (Device.RuntimePlatform == Device.iOS) {
                        sb.Append(PublishedFiles.HtmlViewPort);
                    }
                    sb.Append(@"<style>body {");
                    sb.Append(@"font-family: 'Open Sans', Verdana, Roboto, Arial, sans-serif;");
                    sb.Append(@"margin-left: 10px; margin-right:10px;");
                    sb.Append(@"overflow-wrap: break-word; word-wrap: break-word; word-break:break-word;");
                    sb.Append(@"}</style>");
                    // The night mode value is added as a query string to the stylesheet link, so
                    // toggling night mode changes the URL, for example site_ABC.min.css?v=1.
                    string changed = "?v=" + ManageSettings.GetSettingValue(SettingType.NightMode).SettingValue.ToString();
                    // Replaces the template's placeholder path with the local styles folder and
                    // the organisation's file, giving for example stylesPath/site_ABC.min.css?v=0.
                    sb.Append(PublishedFiles.HtmlPrefix2b.Replace(".min.css", ".min.css" + changed).Replace("styles/site_XXX", stylesPath + "/site_" + orgAcronym));
                }
                bool containsSVG = false;
                // Only the item being shown decides whether SVG support is added, and the loop
                // stops at the first matching ID with the flag set. A null contents list throws
                // here and ends in the catch.
                foreach (ContentsItem item in AppHelper.CurrentWebDocContents) {
                    if (item.ID == webDocContentID && item.ContainsInteractiveSVG) {
                        containsSVG = true;
                        break;
                    }
                }
                if (containsSVG) {
                    IFolder svgFolder = await osFolder.GetFolderAsync(PublishedFiles.InteractiveSvgFolder);
                    bool js1Exists = await AppIO.FileExists(PublishedFiles.InteractiveSvgFolder, PublishedFiles.InteractiveSvgJs1);
                    bool js2Exists = await AppIO.FileExists(PublishedFiles.InteractiveSvgFolder, PublishedFiles.InteractiveSvgJs2);
                    bool js3Exists = await AppIO.FileExists(PublishedFiles.InteractiveSvgFolder, PublishedFiles.InteractiveSvgJs3);
                    bool js4Exists = await AppIO.FileExists(PublishedFiles.InteractiveSvgFolder, PublishedFiles.InteractiveSvgJs4);
                    // UWP inlines all four script files without looking at the existence flags;
                    // other platforms link them only when all four exist, and otherwise load none
                    // of them.
                    if (Device.RuntimePlatform == Device.UWP) {
                        // save decompressing and loading them every time.  19 dec 2018
                        sb.Append("<script type='text/javascript'>" + await AppIO.ReadFile(PublishedFiles.InteractiveSvgFolder, PublishedFiles.InteractiveSvgJs1) + "</script>");
                        sb.Append("<script type='text/javascript'>" + await AppIO.ReadFile(PublishedFiles.InteractiveSvgFolder, PublishedFiles.InteractiveSvgJs2) + "</script>");
                        sb.Append("<script type='text/javascript'>" + await AppIO.ReadFile(PublishedFiles.InteractiveSvgFolder, PublishedFiles.InteractiveSvgJs3) + "</script>");
                        sb.Append("<script type='text/javascript'>" + await AppIO.ReadFile(PublishedFiles.InteractiveSvgFolder, PublishedFiles.InteractiveSvgJs4) + "</script>");
                    }
                    else if (js1Exists && js2Exists && js3Exists && js4Exists) {
                        sb.Append(@"<script type='text/javascript' src='" + svgFolder.Path + pathSeparator + PublishedFiles.InteractiveSvgJs1 + @"'></script>");
                        sb.Append(@"<script type='text/javascript' src='" + svgFolder.Path + pathSeparator + PublishedFiles.InteractiveSvgJs2 + @"'></script>");
                        sb.Append(@"<script type='text/javascript' src='" + svgFolder.Path + pathSeparator + PublishedFiles.InteractiveSvgJs3 + @"'></script>");
                        sb.Append(@"<script type='text/javascript' src='" + svgFolder.Path + pathSeparator + PublishedFiles.InteractiveSvgJs4 + @"'></script>");
                    }
                }
                // 11 dec: fixed navigation bar (fixed = visible on all screen sizes)
                sb.Append(@"
<style> 
    #NavBlock1 {
        position: fixed;
        top: 0;
        width: 100%;
        transition: top 0.3s;
     }
</style>
<script type='text/javascript'>
    var prevScrollpos = window.pageYOffset;
    window.onscroll = function() {
        var currentScrollPos = window.pageYOffset;
        if (prevScrollpos > currentScrollPos) {
            document.getElementById('NavBlock1').style.top = '0';
        } else {
            document.getElementById('NavBlock1').style.top = '-50px';
        }
        prevScrollpos = currentScrollPos;
    }
</script>
");
                // The script appended just above moves NavBlock1 up 50px while the page scrolls
                // down and back to the top when it scrolls up; the ID it uses must match the one
                // passed to BuildNavBlock below.
                sb.Append(PublishedFiles.HtmlPrefix3);
                if (containsSVG) {
                    // This wrapper marks the region whose script tags are re-run by the eval block
                    // near the end of the page.
                    sb.Append(@"<div id='SVGOuterWrapper'>");
                }
                // 11 dec: as we're using a position:fixed div, we need some space off the top of the content
                sb.Append(@"<div style='padding-top:55px;'>");
                // The document text is inserted as it is, with no escaping.
                sb.Append(fileContents);
                sb.Append(@"</div>");
                if (containsSVG) {
                    sb.Append(@"</div>");
                }
                sb.Append(@"</p></div>");
                // See-also links come after the document text and before the navigation bars; an
                // empty builder adds nothing.
                sb.Append(BuildSeeAlsoLinks(webDocVersionID, webDocContentID));
                // NavBlock1 is visible from the start and pinned to the top by the style above;
                // NavBlock2 is built hidden at the bottom and is shown only by TestHeight.
                sb.Append(BuildNavBlock("NavBlock1", true));
                sb.Append("<div class='NavBlockWrapper'>");
                sb.Append(BuildNavBlock("NavBlock2", false));
                sb.Append("</div>");
                // The screen height minus the header height, as in the constructor, is written
                // into TestHeight as a fixed number. For example 800 - 100 gives 700, so a page
                // taller than 700 pixels shows the bottom bar when TestHeight runs.
                int height = AppHelper.ScreenHeight - AppHelper.HeaderHeight;
                sb.Append(@"
<script type='text/javascript'>
  function GetHeight() {
    return Math.max(
      document.body.scrollHeight, 
      document.body.offsetHeight, 
      document.documentElement.clientHeight, 
      document.documentElement.scrollHeight, 
      document.documentElement.offsetHeight);
  }
  function TestHeight() {
    if (GetHeight() > " + height.ToString() + @") {
      document.getElementById('NavBlock2').style.display = '';
    }
  }
</script>");
                // Script elements inside the inserted content are run again through eval, using
                // the $ function, which must already be defined by a script loaded earlier in the
                // page.
                if (containsSVG) {
                    sb.Append(@"<script type='text/javascript'>");
                    sb.Append(@"$(""#SVGOuterWrapper"").find(""script"").each(function(i) {");
                    sb.Append(@"eval($(this).text());");
                    sb.Append(@"});");
                    sb.Append(@"</script>");
                }
                sb.Append(@"<br /><br />");
                sb.Append(PublishedFiles.HtmlSuffix2);
                // Because the source is set last, a failure anywhere above leaves the earlier page
                // in place.
                WVE.Source = new HtmlWebViewSource(){ Html = sb.ToString() };
            }
            catch (Exception ex) {
                ManageErrors.LogError(ErrorTypes.Failure, "Problem getting the file name for webDocVersion " + webDocVersionID.ToString(), ex, typeof(DocumentViewer).Name, "LoadDocumentView");
            }
        }


        /// <summary>
        /// Builds one six-button navigation bar: back 10, back 1, recent history, contents, forward
        /// 1 and forward 10, each a link to a URL under RENRELIAWebsiteURL.
        /// </summary>
        protected static StringBuilder BuildNavBlock(string navBlockID, bool isVisible) {
            StringBuilder sb = new StringBuilder();
            string backgroundCol = "ffffff";
            string unselectedFontCol = "aaaaaa";
            // Night mode (setting value 1) switches to a black background with darker grey for
            // inactive buttons; any other value keeps the white background.
            if (ManageSettings.GetSettingValue(SettingType.NightMode).SettingValue == 1) {
                backgroundCol = "000000";
                unselectedFontCol = "505050";
            }
            // Each move link ends with the target ContentID. The version comes from
            // CurrentWebDocVersionID, so that field must already hold the version being shown.
            string navigationURL = PublishedFiles.RENRELIAWebsiteURL + "/NavBlock?VersionID=" + AppHelper.CurrentWebDocVersionID.ToString() + "&ContentID=";
            string historyURL = PublishedFiles.RENRELIAWebsiteURL + "/NavigationHistory";
            // Used as the 20px left and right padding of the bar.
            int spacesButtonsHeight = 20;
            int maxWidthToUse = (int)Math.Round(AppHelper.ScreenWidth * 0.9);

            sb.Append("<div id='" + navBlockID + "'");
            if (!isVisible) {
                // initially hidden
                sb.Append(" style = 'display:none'");
            }
            sb.Append(">");

            int indexToPrior10, IndexToPrior, IndexToNext, IndexToNext10;
            // The four targets come from DocumentContents; any value of 0 or less makes the
            // matching button render without a link.
            DocumentContents.GetRelativeContentIDs(out indexToPrior10, out IndexToPrior, out IndexToNext, out IndexToNext10);
            sb.Append(@"<div style='background-color:#" + backgroundCol + @"; ");
            sb.Append(@"margin:0; width:100%; ");
            sb.Append(@"padding-left:" + spacesButtonsHeight.ToString() + "px; padding-right:" + spacesButtonsHeight.ToString() + @"px; padding-top:5px; padding-bottom:5px;'>");
            int buttonSize = 18;
            // Six cells of 16% each fill 96% of the row.
            sb.Append(@"<table style='border:none;width:100%;border-width:0px;text-align:center;'><tr>");
            // back 10
            sb.Append(@"<td style='width:16%;background-color:#" + backgroundCol + @";color:#" + unselectedFontCol + @";'>");
            // When the target is not above zero the arrow is still drawn, but without a link, in
            // the unselected colour set on the cell.
            if (indexToPrior10 > 0) { sb.Append(@"<a href='" + navigationURL + indexToPrior10.ToString() + @"'>"); }
            sb.Append(@"<span style='font-size:" + buttonSize.ToString() + @"pt;'>&laquo;</span>");
            if (indexToPrior10 > 0) { sb.Append(@"</a>"); }
            sb.Append(@"</td>");
            // back 1
            sb.Append(@"<td style='width:16%;background-color:#" + backgroundCol + @";color:#" + unselectedFontCol + @";'>");
            if (IndexToPrior > 0) { sb.Append(@"<a href='" + navigationURL + IndexToPrior.ToString() + @"'>"); }
            sb.Append(@"<span style='font-size:" + buttonSize.ToString() + @"pt;color:'>&lsaquo;</span>");
            if (IndexToPrior > 0) { sb.Append(@"</a>"); }
            sb.Append(@"</td>");
            // recent
            sb.Append(@"<td style='width:16%;background-color:#" + backgroundCol + @";'>");
            sb.Append(@"<a href='" + historyURL + "'><span style='font-size:" + buttonSize.ToString() + @"pt;'>&#8634;</span></a>");
            sb.Append(@"</td>");
            // table of contents
            sb.Append(@"<td style='width:16%;background-color:#" + backgroundCol + @";'>");
            // The contents button always links with ContentID 0, and the history button always has
            // a link.
            sb.Append(@"<a href='" + navigationURL + 0.ToString() + @"'><span style='font-size:" + buttonSize.ToString() + @"pt;'>&#8801;</span></a>");
            sb.Append(@"</td>");
            // forward 1
            sb.Append(@"<td style='width:16%;background-color:#" + backgroundCol + @";color:#" + unselectedFontCol + @";'>");
            if (IndexToNext > 0) { sb.Append(@"<a href='" + navigationURL + IndexToNext.ToString() + @"'>"); }
            sb.Append(@"<span style='font-size:" + buttonSize.ToString() + @"pt;'>&rsaquo;</span>");
            if (IndexToNext > 0) { sb.Append(@"</a>"); }
            sb.Append(@"</td>");
            // forward 10
            sb.Append(@"<td style='width:16%;background-color:#" + backgroundCol + @";color:#" + unselectedFontCol + @";'>");
            if (IndexToNext10 > 0) { sb.Append(@"<a href='" + navigationURL + IndexToNext10.ToString() + @"'>"); }
            sb.Append(@"<span style='font-size:" + buttonSize.ToString() + @"pt;'>&raquo;</span>");
            if (IndexToNext10 > 0) { sb.Append(@"</a>"); }
            sb.Append(@"</td>");
            sb.Append(@"</tr></table>");
            sb.Append(@"</div>");
            sb.Append(@"</div>");

            return sb;
        }


        /// <summary>
        /// Builds the see-also section for one item from the loaded cross-references. Links appear
        /// only for references whose first content ID is this item and whose second version is the
        /// preferred version of its document.
        /// </summary>
        protected static StringBuilder BuildSeeAlsoLinks(int webDocVersionID, int webDocContentID) {
            // go through all the cross references and see if any are for this content ID.
            StringBuilder seeAlso = new StringBuilder();
            try {
                // Nothing is built unless the arguments match the current version and item, so
                // this must run after ManageDocView stores the current IDs.
                if (AppHelper.CurrentWebDocTagXRefs != null
                    && AppHelper.CurrentWebDocVersionID == webDocVersionID 
                    && AppHelper.CurrentWebDocContentID == webDocContentID) {
                    foreach (WebDocTagXRef item in AppHelper.CurrentWebDocTagXRefs) {
                        if (item.DocContentID1 == webDocContentID) {
                            // see if there is only 1 version of this see-also document.  If so, show it.
                            // we should not be showing see also links where there's the same doc ID.
                            // so only show it if the pref version sees it
                            WebDocVersion webDocVersionAlso = Code.ManageContent.GetWebDocVersion(item.DocVersionID2);
                            // A target version with DocID 0 is skipped. For example, two
                            // references from item 12, where only one target is its document's
                            // preferred version, produce a single link.
                            if (webDocVersionAlso.DocID != 0
                             && Code.ManageContent.PreferredWebDocVersion(Code.ManageContent.GetWebDoc(webDocVersionAlso.DocID)) == webDocVersionAlso.ID) {
                                seeAlso.Append(@"<div class='contents' style='font-size:smaller;'>");
                                string navigationURL = PublishedFiles.RENRELIAWebsiteURL + "/SeeAlso?VersionID=" + item.DocVersionID2.ToString() + "&ContentID=" + item.DocContentID2.ToString();
                                seeAlso.Append(webDocVersionAlso.Title + ": ");
                                seeAlso.Append(@"<a href='" + navigationURL + "'>" + item.DocContentTitle2 + @"</a>");
                                seeAlso.Append(@"</div>");
                            }
                        }
                    }
                }
                // The heading is added only if at least one link was written; an exception part
                // way through returns the links written so far, without the heading.
                if (seeAlso.Length > 0) {
                    seeAlso.Insert(0, "<hr /><div class='contents'>See also:</div>");
                }
            }
            catch (Exception ex) {
                ManageErrors.LogError(ErrorTypes.Error, "Problem building the see also links " + webDocVersionID.ToString(), ex, typeof(DocumentViewer).Name, "BuildSeeAlsoLinks");
            }
            return seeAlso;
        }


        /// <summary>
        /// Matches item text whose first character is a digit from 0 to 9.
        /// </summary>
        static Regex regexStartsWithNumber = new Regex("^[0-9]");
        /// <summary>
        /// Builds the HTML contents list of CurrentWebDocContents and a style block for the page
        /// head. Both stay empty strings when an exception is caught, which makes ManageDocView
        /// skip the page load.
        /// </summary>
        protected static void BuildContentsList(out string contentsList, out string headerStyleBlock) {
            StringBuilder sb = new StringBuilder();
            contentsList = "";
            headerStyleBlock = "";
            try {
                // new buid oct 2018, for day or night
                string backgroundCol = "000000";
                string backgroundCol1 = "ffffff";
                string backgroundCol2 = "eeeeee";
                string fontCol = "cccccc";
                if (ManageSettings.GetSettingValue(SettingType.NightMode).SettingValue == 1) {
                    backgroundCol = "ffffff";
                    backgroundCol1 = "000000";
                    backgroundCol2 = "202020";
                    fontCol = "505050";
                }
                // Item links use the same NavBlock URL pattern as the navigation bar's move
                // buttons.
                string navigationURL = PublishedFiles.RENRELIAWebsiteURL + "/NavBlock?VersionID=" + AppHelper.CurrentWebDocVersionID.ToString() + "&ContentID=";
                // add the style sheet too
                headerStyleBlock = @"
<style>
    .DivDocListWrapper {
        line-height: 1.0em;
        padding: 0;
        margin: 0;
        width:100%;
        max-width:100%;
        background-color: #" + backgroundCol1 + @";
    }
    .DivDocListChapter {
        position: relative;
        line-height: 1.3em;
        border-top: 1px solid #" + backgroundCol2 + @";
        margin-top: 5px;
        padding: 3px 0px 3px 0px;
    }
    .DocListUlWrapper {
        list-style: none;
        padding: 0 0 0 1.9em;
        margin: 0;
        text-indent: -0.6em;
    }
    .DocListLiWrapper {
        position: relative;
        line-height: 0.9em;
        color: #" + fontCol + @";
    }
    .DocListChapter {
        font-size:1.3em;
        font-weight:300;
    }
    .DocListItem {
        font-size:0.8em;
        font-weight:300;
    }
    .DocListImportantItem {
        font-size:0.8em;
        font-weight:300;
    }
    .DocListSelectedWrapper {
        margin-left:0px;
        padding: 0 0 0 1.9em;
        text-indent: -0.6em;
    }
    .DocListSelected {
        font-weight:600;
    }
    .DocListSelected::before {
        content: '» ';
        color: #" + backgroundCol + @";
    }
    .DocListSelected::after {
        content: ' «';
        color: #" + backgroundCol + @";
    }
</style>
";
                sb.Append(@"<div class='DivDocListWrapper'>");
                // Counts chapters so the first chapter does not close a list that was never
                // opened. The post-increment compares the old count, so only the second and later
                // chapters close the previous list.
                int contChapterNbr = 0;
                foreach (ContentsItem item in AppHelper.CurrentWebDocContents) {
                    string className = item.IsChapter ? "DocListChapter" : "DocListItem";
                    string divClassName = item.IsChapter ? "DivDocListChapter" : "DocListLiWrapper";
                    // new dec 11, 2016: make the current item bold
                    if (item.ID == AppHelper.CurrentWebDocContentID) {
                        className += " DocListSelected";
                    }
                    string itemText = item.Text;
                    // Item text that starts with a digit marks a non-chapter item as important;
                    // the style rules for that class here match DocListItem's.
                    if (regexStartsWithNumber.IsMatch(itemText) && !item.IsChapter) {
                        // more important
                        className += " DocListImportantItem";
                    }
                    // Long text is cut to 110 characters, then back to the last space if it is
                    // past index 0, then given an ellipsis. Example: 130 characters whose last
                    // space within the first 110 is at index 104 become the first 104 characters
                    // plus " ...".
                    if (itemText.Length > 100) {
                        int maxLength = itemText.Length > 110 ? 110 : itemText.Length;
                        // substring() won't continue to the end of a word but will run to the last letter.
                        itemText = itemText.Substring(0, maxLength);
                        int lastSpace = itemText.LastIndexOf(" ");
                        if (lastSpace > 0) {
                            itemText = itemText.Substring(0, lastSpace); // get rid of the last word, since the substring() will split a word
                        }
                        itemText += " ...";
                    }

                    // Chapter starts in its own div
                    // it sits on top of an unordered list, no bullets and left-padding reduced
                    // list items all sit in their own divs

                    if (item.IsChapter) {
                        if (item.IsChapter) {
                            // Closes the previous chapter's item list before this chapter's
                            // heading is written.
                            if (contChapterNbr++ > 0) {
                                sb.Append(@"</ul>");
                            }
                        }
                        sb.Append(@"<div class='" + divClassName + "'>");
                        sb.Append(@"<a class='" + className + @"' href='" + navigationURL + item.ID.ToString() + @"'>" + itemText + @"</a>");
                        sb.Append(@"</div>");
                        // Opens a list for this chapter's items, which stays open until the next
                        // chapter or the end.
                        sb.Append(@"<ul class='DocListUlWrapper'>");
                    } else {
                        // new 27 dec 2016: save the user having to scroll down by not showing the hyphen for the currently viewed item.
                        if (item.ID == AppHelper.CurrentWebDocContentID) {
                            sb.Append(@"</ul>");
                            sb.Append(@"<div class='DocListSelectedWrapper'>");
                        } else {
                            sb.Append(@"<li class='" + divClassName + @"'>-&nbsp;");
                        }
                        sb.Append(@"<a class='" + className + @"' href='" + navigationURL + item.ID.ToString() + @"'>" + itemText + @"</a>");
                        if (item.ID == AppHelper.CurrentWebDocContentID) {
                            sb.Append(@"</div>");
                            sb.Append(@"<ul class='DocListUlWrapper'>");
                        } else {
                            sb.Append(@"</li>");
                        }
                    }
                }
                // Closes the list opened by the last chapter or by the selected-item step, then
                // the wrapper div.
                sb.Append(@"</ul>");
                sb.Append(@"</div>");
                contentsList = sb.ToString();
            }
            catch (Exception ex) {
                ManageErrors.LogError(ErrorTypes.Error, "Problem building the contents list for webDocVersion " + AppHelper.CurrentWebDocVersionID.ToString(), ex, typeof(DocumentViewer).Name, "BuildContentsList");
            }
        }
    }
}
