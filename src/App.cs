using System;
using System.Reflection;
using Xamarin.Forms;
using GarveVia.Code;
using GarveVia.Layout;

namespace GarveVia
{
    /// <summary>
    /// The application the phone's Xamarin.Forms platform creates. It wires up what the pages
    /// rely on, in this order, before the Default page shows the splash.
    /// </summary>
    public class App : Application
    {
        static bool progressReporterWired = false;

        public App()
        {
            AppHelper.AppVersion = typeof(App).GetTypeInfo().Assembly.GetName().Version;
            AppHelper.ScreenWidth = (int)Device.Info.ScaledScreenSize.Width;
            AppHelper.ScreenHeight = (int)Device.Info.ScaledScreenSize.Height;
            AppHelper.DevInfoPlatform = Device.RuntimePlatform;
            AppHelper.DevInfoIdiom = Device.Idiom.ToString();
            AppHelper.DevInfoModel = Environment.MachineName;
            AppHelper.DevInfoVersion = Environment.OSVersion.Platform.ToString();
            AppHelper.DevInfoVersionNumber = Environment.OSVersion.Version.ToString();

            GlobalAppStyles.AllStyles = GlobalAppStyles.AddStyles();
            AppHelper.BuildContextMenuViews();
            AppHelper.BuildAdditionalMenuViews();

            PopupMenuBuilder.InitialisePopupMenu();
            // The reporter is static, so a second App in the same process must not subscribe again.
            if (!progressReporterWired)
            {
                PopupMenuBuilder.WireupProgressReporter();
                progressReporterWired = true;
            }

            MainPage = new Default();
        }

        /// <summary>
        /// When the app leaves the screen, its search filters are saved for the next start.
        /// </summary>
        protected override void OnSleep()
        {
            ManageSettings.PersistSearchSettings();
        }
    }
}
