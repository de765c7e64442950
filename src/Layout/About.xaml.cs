/*
 * Shows a culture-specific about page in a web view that fills the view, loading its HTML
 * asynchronously.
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
    public class About : BaseView
    {
        /// <summary>
        /// Static, so each new About replaces the web view that LoadHTMLSource fills.
        /// </summary>
        static WebViewExtended wve;

        public About()
        {
            wve = new WebViewExtended
            {               
                Margin = new Thickness(10, 0, 0, 0),
            };

            Content = wve;

            LoadHTMLSource();
        }

        /// <summary>
        /// Async void, so the constructor returns before the source is set; culture en-GB requests
        /// about_en-gb.html.
        /// </summary>
        protected static async void LoadHTMLSource()
        {
            // Get the appropriate document
            string docName = "about_" + Lang.Culture.Name.ToLower() + ".html";

            wve.Source = await FM.GetHTMLFileSource(docName, PublishedFiles.StylesheetDefault);
        }      
    }
}
