/*
 * Base for content views; each construction marks the app's current content status as in view.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

using DataNirvana.AppHelper;
using DataNirvana.DomainModel.Document;

namespace GarveVia.Layout
{
    public class BaseView : ContentView
    {
        // Constructor
        public BaseView()
        {
            AppHelper.CurrentContentStatus = ContentStatus.InView;

            return;
        }
    }
}
