using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;

using GarveVia.Code;
using DataNirvana.DomainModel;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel.Document;

namespace GarveVia.Layout
{
    public class DocumentList : BaseView
    {

        // variables

        public WebDocType documentListType = WebDocType.Standard;  // other = resources, news, training  
        protected List<RENRELIAMenuView> menuList;

        /// <summary>
        /// Show the list of documents on the home page, on the resources screen or on the search results screen.  This screen allows 
        /// them to read the titles, select the documents, or download additional documents.  
        /// </summary> 
        /// <param name="docType"></param>
        /// <param name="showTitle"></param>
        /// <param name="wrapInScrollView"></param>
        /// <param name="maxLength"></param>
        /// <param name="reactIfUpdates"></param>
        public DocumentList(WebDocType docType, bool showTitle, bool wrapInScrollView, int maxLength = 0, bool reactIfUpdates = true)
        {
            documentListType = docType;

            StackLayout layout = new StackLayout { Style = GlobalAppStyles.AllStyles["PageWrapper4"], Padding = 5 };
            if (GlobalAppStyles.TextAligned == TextAlignment.End)
            {
                layout.Margin = new Thickness(0, 0, 10, 0);
            }
            string titleAddition = null;
            bool subscribed = true;

            if (documentListType == WebDocType.Standard)
            {
                titleAddition = Lang.Txt_Standards;
                menuList = AppHelper.ListStandards;
            }
            else if (documentListType == WebDocType.Resource)
            {
                titleAddition = Lang.Txt_Resources;
                menuList = AppHelper.ListResources;
                // Each content type has its own on/off setting, and the value 1 means switched on.
                // When it is off, the list is replaced by a message with a link to settings.
                subscribed = ManageSettings.GetSettingValue(Settings.ShowResources).SettingValue == 1;
            }
            else if (documentListType == WebDocType.News)
            {
                titleAddition = Lang.Txt_News;
                menuList = AppHelper.ListNews;
                subscribed = ManageSettings.GetSettingValue(Settings.ShowMotivationalContent).SettingValue == 1;
            }
            else if (documentListType == WebDocType.Training)
            {
                titleAddition = Lang.Txt_Training;
                menuList = AppHelper.ListTraining;
                subscribed = ManageSettings.GetSettingValue(Settings.ShowTrainingContent).SettingValue == 1;
            }
            else if (documentListType == WebDocType.Survey)
            {
                titleAddition = "";
                // The survey list is built fresh and holds at most the one survey view. If there
                // is none, it stays empty, and the empty case below adds nothing for surveys.
                menuList = new List<RENRELIAMenuView>();
                if (AppHelper.SurveyView != null)
                {
                    menuList.Add(AppHelper.SurveyView);
                }
                subscribed = true;
            }

            if (showTitle)
            {
                layout.Children.Add(new Label(){ Text = titleAddition, Style = GlobalAppStyles.AllStyles["Heading2"] });
            }

            if (!subscribed)
            {
                layout.Children.Add(GetGenericContentDisabledMessage());
                // The padding takes up most of the screen height so the swipe gestures still work
                // on the otherwise short page.
                layout.Children.Add(AppHelper.GetSwipeablePadding(AppHelper.ScreenHeight - 60)); 
            }
            else
            {
                List<RENRELIAMenuView> listToShow = new List<RENRELIAMenuView>();
                // News and training are limited to items whose standards are already downloaded,
                // so an item whose parent standard is absent is not listed.
                if (docType == WebDocType.News || docType == WebDocType.Training) //setting to only show docs downloaded for standards already downloaded
                {
                    listToShow = ManageContent.FilterMenuListBasedOnDownloadedStandards(menuList);
                }
                else
                {
                    listToShow = menuList;
                }
                if (listToShow.Count == 0)
                {
                    if (docType != WebDocType.Survey)
                    {
                        layout.Children.Add(new Label { Style = GlobalAppStyles.AllStyles["ListItemDesc"], Text = Lang.Doc_List_NoContent, Margin = new Thickness(5, 0, 5, 0) });
                        // Inside a scroll view the padding fills nearly the screen so the page can
                        // still be swiped. Without one, a small gap is enough.
                        int swipePadHeight = wrapInScrollView ? AppHelper.ScreenHeight - 120 : 30; 
                        layout.Children.Add(AppHelper.GetSwipeablePadding(swipePadHeight)); 
                    }
                }
                else
                {
                    // show limited number of titles if stipulated ... 
                    maxLength = (listToShow.Count < maxLength || maxLength == 0) ? listToShow.Count : maxLength; //can't just use max length as it requires it to be of 4 docs
                    for (int i = 0; i < maxLength; i++)
                    {
                        RENRELIAMenuView renreliaMV = listToShow[i];
                        SwipeableStackLayout doc = renreliaMV.GetView(docType);
                        if (String.IsNullOrEmpty(renreliaMV.ExternalLink))
                        {
                            doc.OnTap += (s, e) =>
                            {
                                DoDrillDown(renreliaMV.WebDocID, renreliaMV.WebDocVersionID);
                            };
                        }
                        else
                        {
                            doc.OnTap += (s, e) =>
                            {
                                // renreliaMV is declared inside the loop, so each handler keeps
                                // its own item rather than the last one in the list.
                                ExternalUriTemp = new Uri(renreliaMV.ExternalLink);
                                ShowExternalMessage();
                            };
                        }
                        doc.GoLeft += (s, e) => Default.GoBack();
                        doc.GoRight += (s, e) => Default.GoForwards();
                        layout.Children.Add(doc);
                    }
                    // With fewer than 4 rows the page is too short for the background to reach the
                    // bottom, so extra padding is added, but only when scrolling is used.
                    if (maxLength < 4) // if there aren't enough docs to fill the screen, the background page guidelines span isn't long enough (because the scroll weirdly adds more room dragging down when plenty of docs)
                    {
                        if (wrapInScrollView)
                        {
                            layout.Children.Add(AppHelper.GetSwipeablePadding()); //used purely/only so that the page scrolls a bit further down
                        }
                    }
                }
            }

            // wrap in a scroll view if requested
            if (wrapInScrollView)
            {
                ScrollView scrollView = new ScrollView { Style = GlobalAppStyles.AllStyles["ScrollWrapper"], Content = layout };
                Content = scrollView;
            }
            else
            {
                Content = layout;
            }

            // Show screen-specific update which is automatically recalled whenever the background update job has finished updating the content
            if (reactIfUpdates)
            {
                // This call is not awaited, so the constructor finishes and the screen shows while
                // the wait goes on.
                ListenForUpdates();
            }
        }

        /// <summary>
        /// This is static and so shared by every list. It holds the link most recently tapped,
        /// which LoadExternalFinish opens once the warning is confirmed.
        /// </summary>
        protected static System.Uri ExternalUriTemp = null;

        /// <summary>
        /// Either show the requested document, download the requested document, or ask the user to connect to the internet to stream it.
        /// </summary>
        /// <param name="webDocID"></param>
        /// <param name="webDocVersionID"></param>
        public static async void DoDrillDown(int webDocID, int webDocVersionID)
        {
            try
            {
                if (Settings.DeleteAllInProgress)
                {
                    PopupMenuBuilder.BuildGenericOKMenu(Lang.Delete_InProgress1, Lang.Delete_InProgress2);
                    AppHelper.MenuPopUp.Show(); 
                    return;
                }

                // A tap on the version the background job is fetching right now only gets a
                // notice, so the same file is not downloaded twice at once.
                if (ManageContent.CurrentBackgroundDownloadWDV == webDocVersionID)
                {
                    // document is currently downloading
                    PopupMenuBuilder.BuildGenericOKMenu(Lang.Background_Download1, Lang.Background_Download2);
                    AppHelper.MenuPopUp.Show(); 
                    return;
                }

                DownloadStatus status = ManageContent.IsWebDocVersionDownloaded(webDocVersionID);
                if (status == DownloadStatus.CompletlyDownloaded)
                {
                    // document is already downloaded, so just show the document
                    Default.MainContent.Content = new DocumentViewer(webDocVersionID, 0);
                    return;
                }
                else if (status == DownloadStatus.Partial)
                {
                    // document needs to be downloaded for either the first time, or updated
                    try
                    {
                        AppHelper.LoadingShow();

                        // if there's no connection, don't do anything
                        if (!await AppHelper.CheckInternetConnection())
                        {
                            PopupMenuBuilder.BuildGenericOKMenu(Lang.Popup_NoInternet1, Lang.Popup_NoInternet2);
                            AppHelper.MenuPopUp.Show(); 
                            return;
                        }
                        // otherwise download doc
                        ManageContent.WebDocVersionIDToDownload = webDocVersionID;
                        // This lookup runs only after the connection check, so it is skipped
                        // entirely when offline.
                        WebDocVersion docVersion = ManageContent.GetWebDocVersion(webDocVersionID);
                        WebDocType wdt = ManageContent.GetWebDoc(docVersion.DocID).DocumentType;
                        StringBuilder popupText = new StringBuilder();
                        // The "999" marker marks where the title and type name go. Split always
                        // returns at least one element, so reading splitter[0] is safe, but the
                        // text after the marker is only used when it exists.
                        string[] splitter = Lang.Popup_Download_Progress2.Split(new string[] { "999" }, StringSplitOptions.None);
                        if (!String.IsNullOrEmpty(splitter[0].Trim())) { popupText.Append(splitter[0].Trim() + " "); }
                        popupText.Append(docVersion.Title + " ");
                        popupText.Append(PublishedFiles.LocalisedWebDocTypeName(wdt, true) + " ");
                        if (splitter.Length > 1 && !String.IsNullOrEmpty(splitter[1].Trim())) { popupText.Append(splitter[1].Trim()); }
                        PopupMenuBuilder.BuildDownloadMenu(popupText.ToString(), docVersion.ID);
                        AppHelper.MenuPopUp.Show(); 
                        // A progress of 0 means no transfer has started for this version.
                        // Otherwise the popup just shows the transfer already under way, and no
                        // second download is started.
                        if (ManageContent.GetProgress(webDocVersionID) == 0)
                        {
                            ManageContent.WebDocVersionIDToDownload = webDocVersionID;
                            ManageContent.CommenceDownload();
                        }
                    }
                    catch (Exception ex)
                    {
                        ManageErrors.LogError(9, "Problem Drilling down - (internet connection?)", ex, typeof(DocumentList).Name, "DoDrillDown");
                    }
                    finally
                    {
                        // This runs on every path out of the inner try, including the early return
                        // when there is no connection, so the loading indicator never stays on
                        // screen.
                        AppHelper.LoadingHide();
                    }
                }
                else
                {
                    // check whether there is a list of all web docs available at all ...
                    List<WebDoc> tempDocs = AppHelper.AllWebDocuments;
                    // if there's no connection ...
                    if (!await AppHelper.CheckInternetConnection())
                    {
                        // ... then just quit and ask to connect to the internet
                        PopupMenuBuilder.BuildGenericOKMenu(Lang.Popup_NoInternet1, Lang.Popup_NoInternet2);
                        AppHelper.MenuPopUp.Show(); 
                        return;
                    }
                    // if the tempDocs list is empty (but there's a connection) ...
                    if (tempDocs == null || tempDocs.Count == 0)
                    {
                        // ... then just quit and tell the user what's going on
                        ManageContent.ManageBackgroundUploadsAndDownloads(true, false, false, true);
                        PopupMenuBuilder.BuildGenericOKMenu(Lang.Background_Download1, Lang.Background_Download3);
                        AppHelper.MenuPopUp.Show(); 
                        ManageErrors.LogError(2, "Web document list not yet available on drill down - (poor internet connection?)", null, typeof(DocumentList).Name, "DocumentList");
                        return;
                    }
                    ShowDownloadRequest(webDocID, webDocVersionID);
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(9, "Problem Drilling down - (internet connection?)", ex, typeof(DocumentList).Name, "DoDrillDown");
            }
        }


        public static void ShowExternalMessage()
        {
            FormattedString FS = new FormattedString();
            FS.Spans.Add(new Span { Text = Lang.Popup_Warn_External2 });
            PopupMenuBuilder.BuildGenericOKCancelMenu(Lang.Popup_Warn_External1, FS, null, LoadExternalFinish);
            AppHelper.MenuPopUp.Show(); 
        }

        public static void LoadExternalFinish()
        {
            // The popup is hidden first so it is not left open behind the browser or app that the
            // link opens.
            AppHelper.MenuPopUp.Hide(); 
            if (ExternalUriTemp != null)
            {
                // The launch is not awaited, so this method returns before the link has opened.
                Xamarin.Essentials.Launcher.OpenAsync(ExternalUriTemp);
            }
        }




        // show the user the chosen document (or if needs update or needs to be downloaded, ask if they want to update or download)

        public static void ShowDownloadRequest(int webDocID, int webDocVersionID)
        {
            WebDocVersion docVersion = ManageContent.GetWebDocVersion(webDocVersionID);
            // Setting this before the popup lets CommenceDownload, run when the user confirms,
            // pick up this version.
            ManageContent.WebDocVersionIDToDownload = webDocVersionID;
            string downloadSize = ManageContent.GetFileSizeString(docVersion.PublishedSize);
            string updateDate = ManageContent.GetMonthAndYear(docVersion.UpdateDate);
            string typeName = PublishedFiles.LocalisedWebDocTypeName(ManageContent.GetWebDoc(webDocID).DocumentType, true);

            FormattedString sentenceTop = new FormattedString();
            // Indexes 1 and 2 are read below without a length check, so this localized sentence
            // must contain at least two of the markers. The title, date and size are inserted
            // between the pieces in that order.
            string[] splitTop = Lang.Popup_Download_Request_Sentence1.Split(new string[] { "777", "888", "999" }, StringSplitOptions.None);

            if (splitTop[0].Trim().Length > 0) { sentenceTop.Spans.Add(new Span { Text = splitTop[0].Trim() + " " }); }
            sentenceTop.Spans.Add(new Span { Text = docVersion.Title, ForegroundColor = GlobalAppStyles.Sand2 });
            sentenceTop.Spans.Add(new Span { Text = " " + splitTop[1].Trim() + " " });
            sentenceTop.Spans.Add(new Span { Text = updateDate + " ", ForegroundColor = GlobalAppStyles.Sand2 });
            sentenceTop.Spans.Add(new Span { Text = " " + splitTop[2].Trim() + " " });
            sentenceTop.Spans.Add(new Span { Text = downloadSize + " ", ForegroundColor = GlobalAppStyles.Sand2 });
            if (splitTop.Length > 3)
            {
                sentenceTop.Spans.Add(new Span { Text = " " + splitTop[3].Trim() + " " });
            }


            splitTop = Lang.Popup_Download_Request_Sentence2.Split(new string[] { "999" }, StringSplitOptions.None);
            FormattedString sentenceBottom = new FormattedString();
            sentenceBottom.Spans.Add(new Span { Text = Lang.Question_Start });

            
            if (splitTop[0].Trim().Length > 0) { sentenceBottom.Spans.Add(new Span { Text = splitTop[0].Trim() }); }
            // Split returns a single element whether or not the marker is present, so Contains is
            // what decides whether the type name belongs in the sentence.
            if (Lang.Popup_Download_Request_Sentence2.Contains("999"))
            {
                string prevSpace = "";
                if (splitTop[0].Trim().Length > 0) { prevSpace = " "; }
                sentenceBottom.Spans.Add(new Span { Text = prevSpace + typeName });
            }
            if (splitTop.Length > 1 && splitTop[1].Trim().Length > 0) 
            {
                sentenceBottom.Spans.Add(new Span { Text = " " + splitTop[1].Trim() }); 
            }

            sentenceBottom.Spans.Add(new Span { Text = Lang.Question_End });


            PopupMenuBuilder.BuildGenericOKCancelMenu(Lang.Popup_Download_Request1, sentenceTop, sentenceBottom, ManageContent.CommenceDownload);
            AppHelper.MenuPopUp.Show(); 
        }


        protected View GetGenericContentDisabledMessage()
        {
            StackLayout message = new StackLayout();
            message.Children.Add(new Label { Style = GlobalAppStyles.AllStyles["ListItemDesc"], Text = Lang.Content_Disabled });
            // The spaces on each side widen the button around its text.
            Button continueButton = new Button { Style = GlobalAppStyles.AllStyles["FormButton"], Text = "  " + Lang.Settings + "  " };
            continueButton.Clicked += (s, e) => GoToSettings(); 
            message.Children.Add(continueButton); 
            return message; 
        }

        protected void GoToSettings()
        {
            AppHelper.GoToPage("Settings", "GarveVia.Layout.Settings");
        }









        #region LISTENING FOR BACKGROUND UPDATES

        /// <summary>
        /// Check whether there is a background job running, and if so, wait for it to complete.  Once it is complete, run the ShowView method again to make sure
        /// that the screen is updated with new content, if the job produced significant listing changes.
        /// </summary>
        /// <returns></returns>
        protected async Task ListenForUpdates()
        {
            // IMPORTANT to check for updates initially in case the job has finished before the screen has even loaded:
            if (ManageContent.BackgroundDownloadsIsRunning)
            {
                // Polls every 300 ms until the background job ends. The screen is rebuilt only
                // when that job reports significant listing changes.
                while (ManageContent.BackgroundDownloadsIsRunning)
                {
                    await Task.Delay(300);
                }
                if (ManageContent.BackgroundDownloadsProducedSignificantListingChanges)
                {
                    Default.ShowView(); 
                }
            }
        }
        #endregion


    }
}
