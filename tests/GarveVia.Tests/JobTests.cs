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
    }
}
