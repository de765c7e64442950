/*
 * A WebView that loads only local content itself and sends every other link through DoNavigation.
 * For the app's own site, DoNavigation reads the query text to step back through history, open a
 * document version at a content item, or drill into the document list so a version can be
 * downloaded. Any other URL is opened outside the app with Launcher. GetParameter and GetContentID
 * pull numbers from the URL, and GetContentID maps chapter and order values to a content ID.
 * HandlePanOrSwipe turns a swipe into back or forward navigation, with a static timestamp that
 * ignores repeats.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using GarveVia.Layout;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;


namespace GarveVia.Code
{
    public class WebViewExtended : WebView
    {
        public WebViewExtended() : base()
        {
            // Because the handler is attached in the constructor, every instance intercepts its
            // own link clicks.
            this.Navigating += WebOnStartNavigating;

        }


        void WebOnStartNavigating(object sender, WebNavigatingEventArgs e)
        {
            // URLs starting with "file" or "ms-appx-web" load inside the view. Every other
            // navigation is cancelled and handed to DoNavigation.
            if (!e.Url.StartsWith("file") && !(e.Url.StartsWith("ms-appx-web")))
            {
                e.Cancel = true;
                DoNavigation(e.Url);
            } //ELSE we continue with the originally loaded document
        }

        public static void DoNavigation(string url)
        {
            try
            {
                // The URL must start with either site address, case-insensitively, and be more
                // than 10 characters longer than the main site URL. A bare home-page link fails
                // this test and falls through to the external launcher.
                if (((url.StartsWith(PublishedFiles.RENRELIAAdminWebsiteURL, StringComparison.OrdinalIgnoreCase)) || (url.StartsWith(PublishedFiles.RENRELIAWebsiteURL, StringComparison.OrdinalIgnoreCase)))
                    && url.Length > PublishedFiles.RENRELIAWebsiteURL.Length + 10)
                { //websites only
                        // These marker checks are case-sensitive, and a history link wins over
                        // SeeAlso and NavBlock.
                        bool isseealso = url.Contains("SeeAlso");
                        bool isnav = url.Contains("NavBlock");
                        if (url.Contains("NavigationHistory"))
                        {
                            ManageHistory.NavigateStack();
                        }
                        else if (isseealso || isnav)
                        {
                            // The version ID is taken from the second piece and the content ID
                            // from the fourth. For example, "...?SeeAlso=123&cc=45" splits into
                            // four pieces, giving version 123 and content 45. Non-numeric values
                            // parse to 0, and a URL with fewer than four pieces throws into the
                            // catch below.
                            string[] sections = url.Split(new string[] { "=", "&" }, StringSplitOptions.None);
                            int versionNum = 0;
                            int.TryParse(sections[1], out versionNum);
                            int ccId = 0;
                            int.TryParse(sections[3], out ccId);
                            // A SeeAlso link to a version that is not fully downloaded saves the
                            // wanted content ID and opens the document list so the version can be
                            // downloaded. NavBlock links skip this check.
                            if ((isseealso) && (ManageContent.IsWebDocVersionDownloaded(versionNum) != DownloadStatus.CompletlyDownloaded))
                            {
                                ManageContent.WebDocContentIDToDisplayAfterDownload = ccId;
                                DocumentList.DoDrillDown(ManageContent.GetWebDocVersion(versionNum).DocID, versionNum);
                            }
                            else
                            {
                                // A different version opens at ccId. The current version instead
                                // records ccId as the current content, and a ccId of 0 or less
                                // asks the viewer to show the first contents.
                                if (versionNum != AppHelper.CurrentWebDocVersionID)
                                {
                                    DocumentViewer.ManageDocView(versionNum, ccId, false);
                                } else
                                {
                                    AppHelper.CurrentWebDocVersionID = versionNum;
                                    bool showFirstContents = false;
                                    if (ccId > 0)
                                    {
                                        AppHelper.CurrentWebDocContentID = ccId;
                                    } else
                                    {
                                        showFirstContents = true;
                                    }
                                    DocumentViewer.ManageDocView(AppHelper.CurrentWebDocVersionID, ccId, showFirstContents);
                                }
                            }
                        }
                        else if (url.IndexOf("VersionID=", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            int vidind = url.IndexOf("VersionID=", StringComparison.OrdinalIgnoreCase);
                            // Reads exactly seven characters after the ten-character "VersionID=".
                            // Fewer than seven left makes Substring throw, and any non-digit in
                            // those seven parses to 0.
                            string vidstring = url.Substring(vidind + 10, 7);
                            int webDocVersionID = 0;
                            int.TryParse(vidstring, out webDocVersionID);
                            if (ManageContent.IsWebDocVersionDownloaded(webDocVersionID) == DownloadStatus.CompletlyDownloaded)
                            {
                                // ContentID is read as a fixed seven-character value. If it is not
                                // positive, GetContentID falls back to the chapter and order
                                // parameters.
                                int ccId = GetParameter("ContentID", 7, url);
                                ccId = GetContentID(ccId, url);
                                DocumentViewer.ManageDocView(webDocVersionID, ccId, false);
                            }
                            else
                            {
                                DocumentList.DoDrillDown(ManageContent.GetWebDocVersion(webDocVersionID).DocID, webDocVersionID);
                            }
                        }
                        else
                        {
                            // A page of the site with no version opens outside the app.
                            Launcher.OpenAsync(new System.Uri(url));
                        }

                }
                else
                {
                    // Non-site URLs are opened externally unless they carry the blank-page title
                    // markup.
                    if (!url.Contains("<title>Blank page</title>"))
                    {
                        Launcher.OpenAsync(new System.Uri(url));
                    }
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(NotificationLevel.Standard, "Problem navigating to the URL: " + url, ex, typeof(WebViewExtended).Name, "DoNavigation");
            }
        }

        /// <summary>
        /// Counts through CurrentWebDocContents with chapters numbered from 0. Within a chapter the
        /// heading itself is order 1 and the items below it are 2, 3 and so on. For example,
        /// ChapterNumber=1&amp;OrderInChapter=2 selects the first item under the second chapter. If
        /// nothing matches, the incoming contentID is returned unchanged.
        /// </summary>
        public static int GetContentID(int contentID, string url)
        {
            if (contentID <= 0)
            {
                int chapter = GetParameter("ChapterNumber", "&", url);
                int order = GetParameter("OrderInChapter", "&", url);
                int chap = -1;
                int ord = 1;
                foreach (ContentsItem ci in AppHelper.CurrentWebDocContents)
                {
                    if (ci.IsChapter)
                    {
                        chap++; ord = 1;
                    }
                    else
                    {
                        ord++;
                    }
                    if (chapter == chap && order == ord)
                    {
                        contentID = ci.ID;
                        break;
                    }
                }
            }
            return contentID;
        }

        /// <summary>
        /// Reads a fixed number of characters after "name="; Substring throws if fewer than
        /// paramValueLength remain.
        /// </summary>
        public static int GetParameter(string paramName, int paramValueLength, string url)
        {
            int paramIndex = url.IndexOf(paramName + "=", StringComparison.OrdinalIgnoreCase);
            string paramStr = url.Substring(paramIndex + paramName.Length + 1).Substring(0, paramValueLength);
            int index = 0;
            int.TryParse(paramStr, out index);
            return index;
        }

        /// <summary>
        /// Reads the value up to the next endParamToken, or to the end of the URL when it is the
        /// last parameter.
        /// </summary>
        public static int GetParameter(string paramName, string endParamToken, string url)
        {
            int paramIndex = url.IndexOf(paramName + "=", StringComparison.OrdinalIgnoreCase);
            string paramStr = url.Substring(paramIndex + paramName.Length + 1);
            paramStr = paramStr.Split(new string[] { endParamToken }, StringSplitOptions.None)[0];
            int index = 0;
            int.TryParse(paramStr, out index);
            return index;
        }
        public static DateTime lastSwipe = DateTime.MinValue;  //need this due to some issue on browsers with back button popping twice rapidly
        /// <summary>
        /// A negative value goes back, a positive value goes forward, and zero does nothing. Any
        /// swipe within 500 ms of the last accepted one is ignored; for example, swipes at 0 and
        /// 300 ms act once.
        /// </summary>
        public static void HandlePanOrSwipe(double swipeAction)
        {
            if (swipeAction != 0 && DateTime.Now - lastSwipe > new TimeSpan(0, 0, 0, 0, 500))
            {
                lastSwipe = DateTime.Now;
                if (swipeAction < 0)
                {
                    Default.GoBack();
                }
                else
                {
                    if (swipeAction > 0)
                    {
                        Default.GoForwards();
                    }
                }
            }
        }


    }
}
