using System;
using System.Threading.Tasks;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Forms;
using Xamarin.Essentials;

using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;

using GarveVia.Code;

namespace GarveVia.Layout
{
    /// <summary>
    /// This view shows almost nothing: its constructor always hands control back through
    /// Default.ShowView.
    /// </summary>
    public class Blank : BaseView
    {
        public Blank()
        {
            SetPage(CreatePage());

            // Go back to the settings view
            GoBackToSettings();
        }

        public StackLayout CreatePage()
        {
            StackLayout sl = new StackLayout { Style = GlobalAppStyles.AllStyles["PageWrapper"] };

            sl.Children.Add(new Label { Text = "      " });

            return sl;
        }

        public void SetPage(StackLayout sl)
        {
            ScrollView sv = new ScrollView
            {
                Style = GlobalAppStyles.AllStyles["DocumentScrollView"],
                Content = sl
            };

            Content = sv;
        }

        /// <summary>
        /// This is async void and is not awaited, so the constructor returns first and ShowView
        /// runs about 200 ms later.
        /// </summary>
        protected static async void GoBackToSettings()
        {
            // Allow pending navigating page methods to complete
            await Task.Delay(200);
            Default.ShowView();
        }
    }
}
