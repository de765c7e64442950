using System;
using System.IO;
using System.Linq;
using GarveVia.Code;
using Xunit;

namespace GarveVia.Tests
{
    /// <summary>
    /// One test a job of the app, each acting as a user would on the phone stand-in.
    /// </summary>
    [Collection("app")]
    public class JobTests
    {
        readonly AppSession app;

        public JobTests(AppSession app)
        {
            this.app = app;
            app.GoHome();
        }

        [Fact]
        public void Start_RunsSetupAndShowsTheFirstScreen()
        {
            foreach (string file in new[] { "Settings.json", "Guid.txt", "Version.txt", "Bookmarks.json", "Errors.json", "Directory.json", "about_en.html", "styles/site_renrelia.min.css", "InteractiveSvg/svg_query.js" })
            {
                Assert.True(File.Exists(Path.Combine(AppSession.AppFolder, file)), file);
            }
            Assert.Equal(File.ReadAllText(Path.Combine(AppSession.AppFolder, "Guid.txt")), AppHelper.DeviceGuid);
            Assert.Contains("== Home ==", app.FirstScreen);
        }

        [Fact]
        public void Home_ListsServedStandardsNewsAndTraining()
        {
            string screen = app.Screen();
            Assert.Contains("Shelter Standard", screen);
            Assert.Contains("Water Supply Standard", screen);
            Assert.Contains("New shelter guidance published", screen);
            Assert.Contains("Shelter planning course", screen);
        }

        [Fact]
        public void About_ShowsItsPage()
        {
            app.Menu("About");
            Assert.True(app.WaitFor("About RENRELIA"), app.Screen());
        }

        [Fact]
        public void Download_AsksShowsProgressAndOpensTheDocument()
        {
            app.DeleteAllContent();
            app.Menu("Standards");
            app.Tap("Water Supply Standard");
            string request = app.Screen();
            Assert.Contains("Water Supply Standard", request);
            Assert.Contains("2026", request);
            Assert.Matches(@"\d+(\.\d)?kb", request);
            app.Tap("OK");
            Assert.True(app.Phone.WaitUntil(() => app.Title == "Water Supply Standard", 20000), app.Screen());
            Assert.True(app.WaitFor("Safe drinking water is the first need"), app.Screen());
        }
    
        [Fact]
        public void WelcomeAndTerms_ShowTheirPagesAndNextGoesHome()
        {
            app.Menu("Settings");
            app.Tap("By using this app you agree");
            Assert.Equal("Terms and conditions", app.Title);
            Assert.True(app.WaitFor("belong to their publishers"), app.Screen());
            app.Tap("Next");
            Assert.Equal("Home", app.Title);

            // With automatic updates off, the next start opens the welcome page.
            app.SetSwitch("Automatic updates", false);
            try
            {
                string first = app.Start();
                Assert.Equal("Welcome", app.Title);
                Assert.True(app.WaitFor("Please read the terms and conditions"), first);
                app.Tap("Next");
                Assert.Equal("Home", app.Title);
                Assert.Contains("Shelter Standard", app.Screen());
            }
            finally
            {
                app.SetSwitch("Automatic updates", true);
            }
        }

        [Fact]
        public void ListPages_ShowTheirDocumentsOrTheDisabledMessage()
        {
            app.Menu("Resources");
            Assert.Contains("Shelter Toolkit", app.Screen());
            app.SetSwitch("Show news", false);
            try
            {
                app.Menu("News");
                Assert.Contains("This content is turned off", app.Screen());
                app.Tap("Settings");
                Assert.Equal("Settings", app.Title);
            }
            finally
            {
                app.SetSwitch("Show news", true);
            }
            app.Menu("News");
            Assert.Contains("New shelter guidance published", app.Screen());
        }

        [Fact]
        public void Offline_ADownloadShowsTheNoInternetPopup()
        {
            app.Menu("Resources");
            app.StopServer();
            try
            {
                app.Tap("Shelter Toolkit");
                Assert.True(app.WaitFor("No internet"), app.Screen());
            }
            finally
            {
                app.StartServer();
            }
        }

        [Fact]
        public void ExternalLink_WarnsThenOpensTheLauncher()
        {
            app.Menu("Resources");
            app.Tap("Shelter photo library");
            Assert.Contains("This link opens outside the app", app.Screen());
            app.Tap("OK");
            Assert.Equal("https://photos.example.org/shelter", Xamarin.Essentials.Launcher.Opened.Last().ToString());
        }

        [Fact]
        public void Document_NavigatesSectionsContentsSeeAlsoAndHistory()
        {
            app.Download("Shelter Standard");
            app.Link("›");
            Assert.True(app.WaitFor("3.5 square metres"), app.Screen());
            Assert.Contains("Water Supply Standard:", app.Screen());
            app.Link("Water quantity");
            if (app.PopupVisible) app.Tap("OK");
            Assert.True(app.WaitFor("15 litres of water"), app.Screen());
            app.Link("↺");
            Assert.True(app.WaitFor("3.5 square metres"), app.Screen());
            app.Link("≡");
            Assert.True(app.WaitFor("Site planning"), app.Screen());
            app.Link("Site planning");
            Assert.True(app.WaitFor("safe walking distance"), app.Screen());
            app.TapIcon("back");
            Assert.DoesNotContain("] back", app.Screen());
        }

        [Fact]
        public void ContentsView_OpensFromTheTitleAndOpensASection()
        {
            app.Download("Shelter Standard");
            app.TapIcon("title");
            string contents = app.Screen();
            Assert.Contains("Covered living space", contents);
            Assert.DoesNotContain("(web page)", contents);
            app.Tap("Site planning");
            Assert.True(app.WaitFor("safe walking distance"), app.Screen());
        }

        [Fact]
        public void Bookmarks_AddEditOpenAndDelete()
        {
            app.Download("Shelter Standard");
            app.TapIcon("bookmark");
            app.Type("input", "read before the site visit");
            app.Tap("OK");
            app.Menu("Bookmarks");
            Assert.Contains("Shelter Standard - Introduction", app.Screen());
            Assert.Contains("read before the site visit", app.Screen());
            app.Tap("read before the site visit");
            Assert.True(app.WaitFor("keeps families safe and dry"), app.Screen());
            app.TapIcon("bookmark");
            Assert.Contains("read before the site visit", app.Screen());
            app.Type("read before the site visit", "edited note");
            app.Tap("OK");
            app.Menu("Bookmarks");
            Assert.Contains("edited note", app.Screen());
            app.Tap("Delete");
            app.Tap("OK");
            Assert.Contains("You have no bookmarks yet", app.Screen());
        }

        [Fact]
        public void Share_SendsTheSectionLinkToTheShareSheetAndClipboard()
        {
            app.Download("Shelter Standard");
            app.Link("›");
            app.TapIcon("share");
            Plugin.Share.Abstractions.ShareMessage shared = Plugin.Share.CrossShare.Current.Shared.Last();
            Assert.Equal("Shelter Standard - Covered living space", shared.Title);
            Assert.EndsWith("/ViewContent?DocID=1000011&VersionID=2000011&Lang=en&ContentID=3000112", shared.Url);
            Assert.Equal(shared.Url, Plugin.Share.CrossShare.Current.ClipboardText);
        }
    }
}
