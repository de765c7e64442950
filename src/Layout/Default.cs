using System;
using Xamarin.Forms;
using DataNirvana.DomainModel.Document;
using GarveVia.Code;

namespace GarveVia.Layout
{
    /// <summary>
    /// The app's one page: the header, the content area below it, and the menu popup over both.
    /// Its static members are the navigation between views.
    /// </summary>
    public class Default : ContentPage
    {
        static ContentView headerHolder = new ContentView();
        static StackLayout header = null;

        public static ContentView MainContent = new ContentView();
        public static int CurrentView { get; set; }
        public static bool ErrorEncounteredHomePageRequested { get; set; }

        /// <summary>
        /// Assigning a header puts it at the top of the page.
        /// </summary>
        public static StackLayout Header
        {
            get { return header; }
            set
            {
                header = value;
                headerHolder.Content = value;
            }
        }

        public Default()
        {
            headerHolder = new ContentView();
            MainContent = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
            AppHelper.GetHeader(true, AppHelper.TitleText);
            MainContent.Content = new Staging();

            BackgroundColor = GlobalAppStyles.White;
            Content = new Grid
            {
                Children =
                {
                    new StackLayout { Spacing = 0, Children = { headerHolder, MainContent } },
                    AppHelper.MenuPopUp
                }
            };
        }

        /// <summary>
        /// Shows the view of ContextMenuViews at CurrentView; its Navigation names the page type.
        /// </summary>
        public static void ShowView()
        {
            RENRELIAMenuView view = AppHelper.ContextMenuViews[CurrentView];
            View page = CreatePage(view.Navigation);
            // A page that cannot show without content (Search before any listing) asks for Home.
            if (ErrorEncounteredHomePageRequested)
            {
                ErrorEncounteredHomePageRequested = false;
                CurrentView = ViewController.Homepage;
                view = AppHelper.ContextMenuViews[CurrentView];
                page = CreatePage(view.Navigation);
            }
            MainContent.Content = page;
            AppHelper.PageTitle.Text = view.Title;
            AppHelper.ResetHeader(false);
            ManageHistory.AddNewView(CurrentView, 0);
        }

        static View CreatePage(string navigation)
        {
            return (View)Activator.CreateInstance(typeof(Default).Assembly.GetType(navigation, true));
        }

        public static bool AddView(string navigation)
        {
            int index = AppHelper.ContextMenuViews.FindIndex(v => v.Navigation.Equals(navigation));
            if (index < 0)
            {
                return false;
            }
            CurrentView = index;
            return true;
        }

        /// <summary>
        /// Opens one of the pages outside the menu's views: the update check, Welcome, or Terms.
        /// </summary>
        public static void GoToAdditionalPage(string titleText, string navigation)
        {
            MainContent.Content = CreatePage(navigation);
            AppHelper.PageTitle.Text = titleText;
        }

        public static void GoHome()
        {
            CurrentView = ViewController.Homepage;
            ShowView();
        }

        /// <summary>
        /// Next on Welcome and Terms: while the app holds no listing yet, Home with an update.
        /// </summary>
        public static void GoHomeOrCheckForUpdates()
        {
            if (AppHelper.AllWebDocuments == null || AppHelper.AllWebDocuments.Count == 0)
            {
                RENRELIAMenuView updateCheck = AppHelper.AdditionalMenuViews.Find(v => v.Navigation.Equals("GarveVia.Layout.UpdateCheck"));
                GoToAdditionalPage(updateCheck.Title, updateCheck.Navigation);
            }
            else
            {
                GoHome();
            }
        }

        public static void GoBack()
        {
            ManageHistory.NavigateStack();
        }

        /// <summary>
        /// In a document this is the next section; elsewhere there is no forward history.
        /// </summary>
        public static void GoForwards()
        {
            if (AppHelper.CurrentContentStatus == ContentStatus.Document)
            {
                ManageContent.LoadNextPage();
            }
        }

        /// <summary>
        /// Rebuilds the header and the page colours from the current styles.
        /// </summary>
        public void RefreshDefaultPage()
        {
            string title = AppHelper.PageTitle.Text;
            AppHelper.GetHeader(AppHelper.IsHomePage, title);
            AppHelper.SetHeaderIcons();
            AppHelper.ResetHeader(AppHelper.CurrentContentStatus == ContentStatus.Document);
            BackgroundColor = GlobalAppStyles.White;
        }
    }
}
