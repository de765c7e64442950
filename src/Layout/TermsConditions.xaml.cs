/*
 * Shows the culture-specific terms and conditions in a web view sized to leave room for a Next
 * button beneath it. Pressing Next calls Default.GoHomeOrCheckForUpdates. The HTML loads
 * asynchronously after the constructor returns.
 */
using System;

using Xamarin.Forms;
using Xamarin.Essentials;

using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;

using CM = DataNirvana.AppHelper.CultureManager;

using FM = GarveVia.Code.AppIO;
using GarveVia.Code;


namespace GarveVia.Layout
{
    public class TermsConditions : BaseView
    {
        /// <summary>
        /// Static and shared by every instance, so the latest constructor's view is the one
        /// LoadHTMLSource fills.
        /// </summary>
        static WebViewExtended wve;

        public TermsConditions()
        {
            int buttonRequestHeight = 50;

            // Example: screen height 800 and header 60 give 800 - 60 - 50 - 20 = 670 for the web
            // view.
            int browserWindowHeight = AppHelper.ScreenHeight - AppHelper.HeaderHeight - buttonRequestHeight - 20; // 10 top and 10 bottom

            wve = new WebViewExtended
            {
                HeightRequest = browserWindowHeight,
                WidthRequest = AppHelper.ScreenWidth - 10, // 10 left and 10 right
                Margin = new Thickness(10, 0, 0, 0)
            };

            Button butNext = new Button { Text = Lang.Nav_Next, Style = GlobalAppStyles.AllStyles["FormButton"] };

            butNext.Clicked += (s, e) =>
            {
                Default.GoHomeOrCheckForUpdates();
            };

            StackLayout sl = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 10, 0, 0),
                Margin = 0,
                Children = { wve, butNext }
            };

            Content = sl;

            LoadHTMLSource();

            return;
        }

        /// <summary>
        /// Async void and not awaited by the constructor; culture fr-FR requests
        /// termsconditions_fr-fr.html.
        /// </summary>
        protected static async void LoadHTMLSource()
        {
            // Get the appropriate Terms and Cond document
            string termsDocName = "termsconditions_" + Lang.Culture.Name.ToLower() + ".html";

            wve.Source = await FM.GetHTMLFileSource(termsDocName, PublishedFiles.StylesheetDefault);
        }
    }
}
