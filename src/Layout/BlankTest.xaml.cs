/*
 * Builds a standalone page whose only content is a scroll view around a stack holding one
 * whitespace label, with no shared styles applied.
 */
using System.Runtime.CompilerServices;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Forms;

using DataNirvana;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;

using GarveVia.Code;

using CM = DataNirvana.AppHelper.CultureManager;
using FM = GarveVia.Code.AppIO;

using Newtonsoft.Json;

using Plugin.Share;
using Plugin.Share.Abstractions;

using PCLStorage;

namespace GarveVia.Layout
{
    public class BlankTest : ContentPage
    {
        public BlankTest()
        {
            // CreatePage must run first, because SetPage only wraps the stack it is given.
            SetPage(CreatePage());
        }

        public StackLayout CreatePage()
        {
            StackLayout sl = new StackLayout();

            // A label of spaces gives the stack content without showing visible text.
            sl.Children.Add(new Label { Text = "      "});

            return sl;
        }

        public void SetPage(StackLayout sl)
        {

            ScrollView sv = new ScrollView
            {
                Content = sl
            };

            Content = sv;
        }             
    }
}
