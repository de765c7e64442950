/*
 * Builds the home page as a scroll view of document lists: an optional survey, the standards list,
 * and news and training lists capped at three items when their settings equal 1, each followed by
 * a More link when more items exist. With no standards loaded, a single warning label replaces
 * every list. The parameterless constructor only builds the page; the other also starts background
 * uploads and downloads, sets the current view to the home page and shows it. BuildMoreLink is
 * static and navigates by class name to the full list pages.
 */
using System;
using System.Collections.Generic;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;
using GarveVia.Code;
using Xamarin.Forms;

namespace GarveVia.Layout
{
    public class Home : BaseView
    {
        /// <summary>
        /// Number of news or training items shown here; BuildMoreLink adds its link only when a
        /// list is longer than this.
        /// </summary>
        private static int maxListLength = 3;

        /// <summary>
        /// Shared flag: the parameterless constructor leaves it true, and the other constructor
        /// sets it false after starting the background work.
        /// </summary>
        public static bool DoBackgroundUpload = true;
        private static bool isFirstLoad = true;

        public Home()
        {
            try
            {
                // create page
                SetPage(CreatePage());
            }
            catch (Exception e)
            {
                ManageErrors.LogError(10, "Problem setting up the Home page (1)", e, this.GetType().Name, "Home");
            }
            finally
            {
                isFirstLoad = false;
                DoBackgroundUpload = true;
            }
        }

        /// <summary>
        /// Unlike the parameterless constructor, a failure here is only logged and
        /// DoBackgroundUpload keeps whatever value it had.
        /// </summary>
        public Home(bool doBackgroundDownload, bool doBackgroundUpload, bool showWhizzer)
        {
            try
            {
                // create page
                SetPage(CreatePage());

                // start the background upload and downloads services
                ManageContent.ManageBackgroundUploadsAndDownloads(doBackgroundDownload, doBackgroundDownload, doBackgroundUpload, showWhizzer);

                // custom menu handling
                Default.CurrentView = ViewController.Homepage;

                DoBackgroundUpload = false;
                Default.ShowView();
            }
            catch (Exception e)
            {
                ManageErrors.LogError(10, "Problem setting up the Home page (2)", e, this.GetType().Name, "Home");
            }
        }

        public ScrollView CreatePage()
        {
            StackLayout sl = new StackLayout() { Margin = 0, Padding = 0, Spacing = 0 };

            // Null and empty standards lists are treated alike.
            if (AppHelper.ListStandards == null || AppHelper.ListStandards.Count == 0)
            {
                sl.Children.Add(new Label() { Style = GlobalAppStyles.AllStyles["Heading2"], Margin = new Thickness(10), Text = Lang.Warning_NoContent });
            }
            else
            {
                // SURVEY
                if (AppHelper.SurveyView != null)
                {
                    sl.Children.Add(new DocumentList(WebDocType.Survey, false, false, 1, false));
                }

                // NEWS //
                // 1
                sl.Children.Add(new DocumentList(WebDocType.Standard, true, false, 0));

                // 2
                if (ManageSettings.GetSettingValue((int)SettingKey.News).SettingValue == 1)
                {
                    // A setting value of 1 enables the list; any other value omits both the list
                    // and its More link.
                    sl.Children.Add(new DocumentList(WebDocType.News, true, false, maxListLength));

                    StackLayout moreNews = BuildMoreLink(WebDocType.News);
                    if (moreNews != null) sl.Children.Add(moreNews);
                }

                // TRAINING //

                // 3
                if (ManageSettings.GetSettingValue((int)SettingKey.Training).SettingValue == 1)
                {
                    sl.Children.Add(new DocumentList(WebDocType.Training, true, false, maxListLength));

                    StackLayout moreTrainings = BuildMoreLink(WebDocType.Training);
                    if (moreTrainings != null) sl.Children.Add(moreTrainings);
                }
            }

            sl.Children.Add(AppHelper.GetSwipeablePadding(30));

            ScrollView pageContents = new ScrollView { Style = GlobalAppStyles.AllStyles["ScrollWrapper"], Content = sl };
            return pageContents;
        }

        public void SetPage(ScrollView sl)
        {
            this.Content = sl;
        }

        // helpers
        public static StackLayout BuildMoreLink(WebDocType wdt)
        {
            // Returns null for any type other than News or Training, and when the list has
            // maxListLength items or fewer: with 5 news items and a limit of 3 a link is built,
            // with 3 none is.
            StackLayout li1 = null;
            List<RENRELIAMenuView> fullList = null;
            string pageTitle = "";
            string navigation = "";

            if (wdt == WebDocType.News)
            {
                fullList = AppHelper.ListNews;
                pageTitle = Lang.Txt_News;
                // Passed to AppHelper.GoToPage, so it must stay in step with the ListNews and
                // ListTrainings class names.
                navigation = "GarveVia.Layout.ListNews";
            }
            else if (wdt == WebDocType.Training)
            {
                fullList = AppHelper.ListTraining;
                pageTitle = Lang.Txt_Training;
                navigation = "GarveVia.Layout.ListTrainings";
            }

            // Check there are items
            if (fullList != null && fullList.Count > maxListLength)
            {
                li1 = new StackLayout { Style = GlobalAppStyles.AllStyles["ListItemWrapper"], Padding = 5 };
                // Right-aligned text gets a 10-unit right margin.
                if (GlobalAppStyles.TextAligned == TextAlignment.End) li1.Margin = new Thickness(0, 0, 10, 0);

                int thumbnailWidth = AppHelper.GetViewWidth((int)ViewSize.ThumbnailWidth);

                li1.Children.Add(new BoxView { Style = GlobalAppStyles.AllStyles["HorizontalLine"] });
                li1.Children.Add(new Label { Style = GlobalAppStyles.AllStyles["ListItemTitle"], WidthRequest = thumbnailWidth, Text = Lang.Home_More });
                li1.Children.Add(new BoxView { Style = GlobalAppStyles.AllStyles["HorizontalLine"] });

                // tap gesture
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // The handler captures pageTitle and navigation, which are fixed before the link
                // is built.
                tapGestureRecognizer.Tapped += (s, e) => { AppHelper.GoToPage(pageTitle, navigation); };
                li1.GestureRecognizers.Add(tapGestureRecognizer);
            }

            return li1;
        }
    }
}
