using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;
using GarveVia.Code;
using Xamarin.Forms;
using Xunit;

namespace GarveVia.Tests
{
    /// <summary>
    /// One test a job of the app, each acting as a user would on the phone stand-in.
    /// </summary>
    [Collection("app")]
    public class JobTests
    {
        /// <summary>
        /// xUnit builds one AppSession for the whole collection and hands the same instance to
        /// every JobTests object, so anything a fact leaves behind is seen by the next fact.
        /// </summary>
        readonly AppSession app;

        /// <summary>
        /// xUnit makes a new JobTests for each fact, so this constructor, and with it GoHome, runs
        /// before every fact.
        /// </summary>
        public JobTests(AppSession app)
        {
            this.app = app;
            // GoHome hides an open menu pop-up and leaves any sub page, so a fact does not start
            // on whatever page the last fact ended on.
            app.GoHome();
        }

        [Fact]
        public void Start_RunsSetupAndShowsTheFirstScreen()
        {
            foreach (string file in new[] { "Settings.json", "Guid.txt", "Version.txt", "Bookmarks.json", "Errors.json", "Directory.json", "about_en.html", "styles/site_renrelia.min.css", "InteractiveSvg/svg_query.js" })
            {
                Assert.True(File.Exists(Path.Combine(AppSession.AppFolder, file)), file);
            }
            // Guid.txt as written to disk must equal the value the app holds in memory.
            Assert.Equal(File.ReadAllText(Path.Combine(AppSession.AppFolder, "Guid.txt")), AppHelper.DeviceGuid);
            Assert.Contains("== Home ==", app.FirstScreen);

            // A setup file that cannot be written fails the setup, which opens the welcome page.
            string storage = Path.Combine(AppSession.Root, "broken-phone");
            // A folder named about_en.html sits where setup wants to write that file, so the write
            // fails on this fresh storage folder.
            Directory.CreateDirectory(Path.Combine(storage, "GarveVia", "about_en.html"));
            // A separate process is needed because the shared session has already run setup and
            // its static state cannot be reset.
            using (HostProcess broken = new HostProcess(storage))
            {
                Assert.Contains("== Welcome ==", broken.Screen);
            }
        }

        [Fact]
        public void Home_ListsServedStandardsNewsAndTraining()
        {
            string screen = app.Screen();
            Assert.Contains("Shelter Standard", screen);
            Assert.Contains("Water Supply Standard", screen);
            Assert.Contains("New shelter guidance published", screen);
            Assert.Contains("Shelter planning course", screen);
            Assert.Contains("Tell us how you use the standards", screen);
            app.Tap("More...");
            Assert.Equal("News", app.Title);
            Assert.Contains("Volunteers finish shelter repairs", app.Screen());

            // A training row with a preview image narrows its description beside it.
            app.Download("Shelter Standard");
            // Waits until the preview image file of version 2000051 is in the app folder after the
            // download. Only then can the row draw its preview.
            Assert.True(app.Phone.WaitUntil(() => File.Exists(Path.Combine(AppSession.AppFolder, "2000051", "2000051_image.png"))));
            app.GoHome();
            Label description = AppSession.All(Layout.Default.MainContent).OfType<Label>().First(l => l.Text == "A two-day course on planning shelter sites.");
            View preview = ((StackLayout)description.Parent).Children.OfType<SkiaSharp.Views.Forms.SKCanvasView>().Single();
            // The width check below only means something once the canvas has taken a width beyond
            // 18, so the fact waits for that first. The message shows both widths if their sum is
            // wider than the screen.
            Assert.True(app.Phone.WaitUntil(() => preview.WidthRequest > 18));
            Assert.True(description.WidthRequest + preview.WidthRequest <= AppHelper.ScreenWidth, description.WidthRequest + " + " + preview.WidthRequest);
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
            // Clearing all content first means Water Supply Standard is not on the device, so the
            // tap asks before downloading instead of opening the document.
            app.DeleteAllContent();
            app.Menu("Standards");
            app.Tap("Water Supply Standard");
            string request = app.Screen();
            Assert.Contains("Water Supply Standard", request);
            Assert.Contains("2026", request);
            // The size in the request, such as 12kb or 3.5kb.
            Assert.Matches(@"\d+(\.\d)?kb", request);
            app.Tap("OK");
            // The download may take time, so this waits up to 20 seconds for the document's title.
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
            // The finally block turns automatic updates back on, so later facts and starts go
            // straight to Home.
            try
            {
                // Start makes a new Phone in this same process and returns the first screen after
                // the splash. With updates off, that screen is the welcome page.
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
                // The disabled message's Settings entry opens the Settings page.
                app.Tap("Settings");
                Assert.Equal("Settings", app.Title);
            }
            finally
            {
                app.SetSwitch("Show news", true);
            }
            // Once the switch is back on, News lists its items again.
            app.Menu("News");
            Assert.Contains("New shelter guidance published", app.Screen());
        }

        [Fact]
        public void Offline_ADownloadShowsTheNoInternetPopup()
        {
            // The Resources list is opened while the server still runs, so only the download tap
            // meets the stopped server.
            app.Menu("Resources");
            app.StopServer();
            try
            {
                app.Tap("Shelter Toolkit");
                Assert.True(app.WaitFor("No internet"), app.Screen());
            }
            finally
            {
                // StartServer builds a new server on the same port and content, so later facts are
                // online again.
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
            // Launcher.Opened records every address opened. Facts run one at a time, so the last
            // entry comes from this tap.
            Assert.Equal("https://photos.example.org/shelter", Xamarin.Essentials.Launcher.Opened.Last().ToString());
        }

        [Fact]
        public void Document_NavigatesSectionsContentsSeeAlsoAndHistory()
        {
            app.Download("Shelter Standard");
            // Link finds the first link whose shown text starts with the given text. Here the ›
            // link moves to the section with "3.5 square metres", and ↺ later returns to it.
            app.Link("›");
            Assert.True(app.WaitFor("3.5 square metres"), app.Screen());
            Assert.Contains("Water Supply Standard:", app.Screen());
            app.Link("Water quantity");
            // The link leads into another document. If that document is not on the device a pop-up
            // shows, and OK is tapped only then, so the fact passes either way.
            if (app.PopupVisible) app.Tap("OK");
            Assert.True(app.WaitFor("15 litres of water"), app.Screen());
            app.Link("↺");
            Assert.True(app.WaitFor("3.5 square metres"), app.Screen());
            app.Link("≡");
            Assert.True(app.WaitFor("Site planning"), app.Screen());
            app.Link("Site planning");
            Assert.True(app.WaitFor("safe walking distance"), app.Screen());
            // Back leaves the document view, so the screen no longer offers a back icon.
            app.TapIcon("back");
            Assert.DoesNotContain("] back", app.Screen());

            // A site link that names the section by chapter and order, the order last.
            app.Download("Shelter Standard");
            // A site URL with chapter 0 and order 2 opens the same section the › link reached, the
            // one with "3.5 square metres".
            WebViewExtended.DoNavigation(PublishedFiles.RENRELIAWebsiteURL + "/ViewContent?DocID=1000011&VersionID=2000011&ChapterNumber=0&OrderInChapter=2");
            Assert.True(app.WaitFor("3.5 square metres"), app.Screen());
            // A page of the site that names no version opens outside the app.
            WebViewExtended.DoNavigation(PublishedFiles.RENRELIAWebsiteURL + "/Home/AboutTheStandards");
            // That URL names no version, so it goes to the launcher instead of being opened in the
            // app.
            Assert.Equal(PublishedFiles.RENRELIAWebsiteURL + "/Home/AboutTheStandards", Xamarin.Essentials.Launcher.Opened.Last().ToString());

            // A version whose contents file is missing does not show the previous document's contents.
            app.Download("Water Supply Standard");
            // Both documents are downloaded so Water Supply's contents file exists to be moved
            // away, and Shelter Standard is the document open before it, with its contents loaded.
            app.Download("Shelter Standard");
            string contents = Path.Combine(AppSession.AppFolder, "2000021", "2000021_contents.json");
            File.Move(contents, contents + ".bak");
            try
            {
                app.Menu("Standards");
                app.Tap("Water Supply Standard");
                app.TapIcon("title");
                // "Covered living space" is a Shelter Standard section, so finding it here would
                // mean the earlier document's contents were still shown.
                Assert.DoesNotContain("Covered living space", app.Screen());
            }
            finally
            {
                // The contents file is put back, so later facts find it.
                File.Move(contents + ".bak", contents);
            }
        }

        [Fact]
        public void ContentsView_OpensFromTheTitleAndOpensASection()
        {
            app.Download("Shelter Standard");
            app.TapIcon("title");
            string contents = app.Screen();
            Assert.Contains("Covered living space", contents);
            // The contents view replaces the web page, so the page's "(web page)" target is gone.
            Assert.DoesNotContain("(web page)", contents);
            app.Tap("Site planning");
            Assert.True(app.WaitFor("safe walking distance"), app.Screen());

            // An item whose label cannot be built is left out and the rest are listed.
            AppHelper.CurrentWebDocContents.Insert(1, new ContentsItem { ID = 3999999, Text = null });
            try
            {
                app.TapIcon("title");
                Assert.Contains("Site planning", app.Screen());
            }
            finally
            {
                AppHelper.CurrentWebDocContents.RemoveAt(1);
            }
        }

        [Fact]
        public void Bookmarks_AddEditOpenAndDelete()
        {
            app.Download("Shelter Standard");
            app.TapIcon("bookmark");
            // Find matches the innermost thing whose text holds "input", which is the text box of
            // the bookmark pop-up, since a box's text is "input", its placeholder and its content.
            app.Type("input", "read before the site visit");
            app.Tap("OK");
            // Opening another document first means opening the bookmark must switch documents.
            app.Download("Water Supply Standard");
            app.Menu("Bookmarks");
            // The bookmark is listed as the document title, a dash, and the section.
            Assert.Contains("Shelter Standard - Introduction", app.Screen());
            Assert.Contains("read before the site visit", app.Screen());
            app.Tap("read before the site visit");
            Assert.True(app.WaitFor("keeps families safe and dry"), app.Screen());
            app.Link("›");
            Assert.True(app.WaitFor("3.5 square metres"), app.Screen());
            app.Link("‹");
            app.TapIcon("bookmark");
            Assert.Contains("read before the site visit", app.Screen());
            // The box now holds the saved note, so it is found by that note.
            app.Type("read before the site visit", "edited note");
            app.Tap("OK");
            app.Menu("Bookmarks");
            Assert.Contains("edited note", app.Screen());
            // Delete removes the only bookmark, which leaves the empty-list message.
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
            // The shared link names the document, the version, the language and the section,
            // 3000112 for Covered living space. The clipboard gets that same URL.
            Assert.EndsWith("/ViewContent?DocID=1000011&VersionID=2000011&Lang=en&ContentID=3000112", shared.Url);
            Assert.Equal(shared.Url, Plugin.Share.CrossShare.Current.ClipboardText);
        }
    
        [Fact]
        public void Search_FindsOnlineHonoursTheFiltersAndSearchesOffline()
        {
            app.Download("Shelter Standard");
            app.Menu("Search");
            app.Type("input Search", "chlorine");
            // With the server running, the search is done online, and results from standards and
            // news are mixed.
            Assert.True(app.WaitFor("Search results (online)"), app.Screen());
            Assert.Contains("Water quality", app.Screen());
            // The result rows show their text as written.
            Assert.Contains("Water testing kits arrive", app.Screen());

            app.Tap("News");
            // The News filter drops the standard section but keeps the news item.
            Assert.True(app.Phone.WaitUntil(() => !app.Screen().Contains("Water quality")), app.Screen());
            Assert.Contains("Water testing kits arrive", app.Screen());
            // The logo is an organisation filter under which "chlorine" finds nothing. All brings
            // Water quality back.
            app.Tap("renrelia_logo.png");
            Assert.True(app.WaitFor("No search results found."), app.Screen());
            app.Tap("All");
            Assert.True(app.WaitFor("Water quality"), app.Screen());

            // A search the server fails still ends its loading indicator.
            string listing = Path.Combine(AppSession.Content, "documents.json");
            // With documents.json moved away, the server fails the search. The loading indicator
            // must still go off within 5 seconds.
            File.Move(listing, listing + ".bak");
            try
            {
                app.Type("input Search", "shelter");
                Assert.True(app.Phone.WaitUntil(() => !ManageSVG.IsLoading, 5000));
            }
            finally
            {
                File.Move(listing + ".bak", listing);
            }

            // With the server stopped, the search falls back to the downloaded Shelter Standard
            // and marks its results offline.
            app.StopServer();
            try
            {
                app.Type("input Search", "ventilation");
                Assert.True(app.WaitFor("Search results (offline)"), app.Screen());
                Assert.Contains("Covered living space", app.Screen());
                app.Tap("Covered living space");
                Assert.True(app.WaitFor("3.5 square metres"), app.Screen());
            }
            finally
            {
                app.StartServer();
            }

            // The organisation filter saved on sleep applies again on the next start.
            string storage = Path.Combine(AppSession.Root, "search-phone");
            // A fresh process on its own storage is used, so the filter can be saved on sleep:
            // Dispose sends quit, and the host sends the app to sleep before exiting.
            using (HostProcess first = new HostProcess(storage))
            {
                while (!File.Exists(Path.Combine(storage, "GarveVia", "Directory.json"))) first.Send("wait");
                while (!first.Screen.Contains("Shelter Standard")) first.Tap("home");
                // Each command the host gets prints the screen again, so "wait" polls until setup
                // has written Directory.json, and home is tapped until the listing shows.
                first.Tap("search");
                first.Tap(@"\(icon \S*hydrava_logo");
            }
            // A second process on the same storage starts from the saved settings, so the filter
            // chosen before must already apply.
            using (HostProcess second = new HostProcess(storage))
            {
                second.Tap("search");
                // The search box shows as "<Search", and its target number is read from the screen
                // to type into it.
                second.Send("type " + System.Text.RegularExpressions.Regex.Match(second.Screen, @"\[(\d+)\] <Search").Groups[1].Value + " water");
                while (!second.Screen.Contains("Search results (online)")) second.Send("wait");
                // Water quantity is listed and Site planning is not, which shows the filter
                // survived the restart.
                Assert.Contains("Water quantity", second.Screen);
                Assert.DoesNotContain("Site planning", second.Screen);
            }
        }

        [Fact]
        public void Settings_ChangeTheLanguageTheContrastAndDeleteTheContent()
        {
            app.Menu("Settings");
            // The Settings page shows the app's version.
            Assert.Contains("v 1.0.0.0", app.Screen());
            // Tapping the current language opens the choice, and the second tap picks the new
            // language.
            app.Tap("English");
            app.Tap("Français");
            try
            {
                app.Menu("Standards");
                Assert.Contains("Norme Abri", app.Screen());
                app.Menu("About");
                Assert.True(app.WaitFor("À propos de RENRELIA"), app.Screen());
                app.Menu("Settings");
                app.Tap("Français");
                app.Tap("العربية");
                app.Menu("About");
                Assert.True(app.WaitFor("حول RENRELIA"), app.Screen());
                // In Arabic, the About page's HTML runs right to left.
                Assert.Contains("dir=\"rtl\"", app.PageHtml());
            }
            finally
            {
                // The finally block switches back from Arabic to English, so later facts read
                // English text.
                app.Menu("Settings");
                app.Tap("العربية");
                app.Tap("English");
            }
            app.Menu("About");
            Assert.True(app.WaitFor("About RENRELIA"), app.Screen());

            // The switch rewrites the app's copy of site.min.css: a black background with high
            // contrast on, a white one with it off.
            string styles = Path.Combine(AppSession.AppFolder, "styles", "site.min.css");
            app.SetSwitch("High contrast colour scheme", true);
            Assert.Contains("background:#000000", File.ReadAllText(styles));
            app.SetSwitch("High contrast colour scheme", false);
            Assert.Contains("background:#ffffff", File.ReadAllText(styles));

            app.Download("Shelter Standard");
            app.DeleteAllContent();
            // Deleting removes the downloaded version's folder and leaves Downloads.json as an
            // empty JSON array.
            Assert.False(Directory.Exists(Path.Combine(AppSession.AppFolder, "2000011")));
            Assert.Equal("[]", File.ReadAllText(Path.Combine(AppSession.AppFolder, "Downloads.json")));
        }

        [Fact]
        public void Feedback_WarnsSendsAndSavesOfflineToUploadLater()
        {
            app.Menu("Feedback");
            // Sending the empty form warns first.
            app.Tap("Send");
            Assert.Contains("Missing details", app.Screen());
            app.Tap("OK");

            SendFeedback("Heat chapter");
            Assert.True(app.WaitFor("Your feedback has been sent."), app.Screen());
            // Feedback sent online shows up in the server's store.
            Assert.Contains("Heat chapter", File.ReadAllText(Path.Combine(AppSession.Store, "feedback.jsonl")));
            app.Tap("OK");

            app.StopServer();
            try
            {
                SendFeedback("Offline note");
                Assert.True(app.WaitFor("saved and will be sent later"), app.Screen());
                // Feedback sent offline is kept in Feedback.json for later.
                Assert.Contains("Offline note", File.ReadAllText(Path.Combine(AppSession.AppFolder, "Feedback.json")));
            }
            finally
            {
                app.StartServer();
            }
            // The upload starts only once more than 11 seconds have passed since the last upload
            // and the list pages are opened. The wait below then looks for the offline note in the
            // server's store.
            app.UploadInTheBackground();
            Assert.True(app.Phone.WaitUntil(() => File.ReadAllText(Path.Combine(AppSession.Store, "feedback.jsonl")).Contains("Offline note")), app.Screen());

            // Only the items the server refused stay saved, then the items saved while the uploads ran.
            string saved = Path.Combine(AppSession.AppFolder, "Feedback.json");
            // Seeds the saved file with two items, whose subjects "accepted" and "refused" decide
            // the answers below.
            File.WriteAllText(saved, "[" + string.Join(",", new[] { "accepted", "refused" }.Select(s => Newtonsoft.Json.JsonConvert.SerializeObject(new FeedbackItem("g", 1, "a@example.org", s, "text", DateTime.UtcNow)))) + "]");
            string url = ManageFeedback.FeedbackUrl;
            bool firstPass = true;
            // On the first pass the server answers "0" to the post holding "refused" and "1" to
            // the others. On later passes it saves a new item during each post, then answers "1".
            using (Answerer server = new Answerer(AppSession.Port + 2, async form =>
            {
                if (!firstPass) await ManageFeedback.SaveFeedback(new FeedbackItem("g", 1, "a@example.org", "written meanwhile", "text", DateTime.UtcNow));
                return firstPass && form.Contains("refused") ? "0" : "1";
            }))
            {
                ManageFeedback.FeedbackUrl = server.Url;
                try
                {
                    // One refusal makes the upload return false. The accepted item leaves the file
                    // and the refused one stays.
                    Assert.False(app.Run(ManageFeedback.UploadAllSavedFeedback()));
                    Assert.DoesNotContain("accepted", File.ReadAllText(saved));
                    Assert.Contains("refused", File.ReadAllText(saved));
                    firstPass = false;
                    // This time every item is accepted, so the upload returns true. The item saved
                    // while the posts ran stays in the file instead of being overwritten.
                    Assert.True(app.Run(ManageFeedback.UploadAllSavedFeedback()));
                    Assert.DoesNotContain("refused", File.ReadAllText(saved));
                    Assert.Contains("written meanwhile", File.ReadAllText(saved));
                }
                finally
                {
                    // The real feedback address and an empty saved list are put back for later
                    // facts.
                    ManageFeedback.FeedbackUrl = url;
                    File.WriteAllText(saved, "[]");
                }
            }
        }

        /// <summary>
        /// Fills the feedback form by the placeholders of its boxes and sends it. The server's
        /// state decides whether it is sent or saved.
        /// </summary>
        void SendFeedback(string subject)
        {
            app.Tap("Feedback type");
            app.Tap("Suggestion");
            app.Type("input The subject", subject);
            app.Type("input Your email", "field.officer@example.org");
            app.Type("input Your message", "The new chapter helps.");
            app.Tap("Send");
        }

        [Fact]
        public void BackgroundSync_RedownloadsAChangedDocumentAndItsStylesheet()
        {
            app.Download("Shelter Standard");
            // Changes, on the server, a section of the downloaded version, the served stylesheet,
            // and a title in the listing, so the update has something new to fetch.
            string section = Path.Combine(AppSession.Content, "versions", "2000011", "3000113.html");
            File.AppendAllText(section, "<p>Revised for hot seasons.</p>\n");
            File.WriteAllText(Path.Combine(AppSession.Content, "styles", "Styles", "site_renrelia.min.css"), "body{color:#101010}h2,a{color:#0e918f}\n");
            string listing = Path.Combine(AppSession.Content, "documents.json");
            File.WriteAllText(listing, File.ReadAllText(listing).Replace("\"Heat season checklist\"", "\"Heat season checklist, revised\""));
            app.GoHome();
            app.Menu("Check for updates");
            // The Home page rebuilds itself with the new listing, with no further tap.
            Assert.True(app.WaitFor("Heat season checklist, revised"), app.Screen());
            // The app's copy of the section gets the appended paragraph.
            Assert.True(app.Phone.WaitUntil(() => File.ReadAllText(Path.Combine(AppSession.AppFolder, "2000011", "3000113.html")).Contains("Revised")), app.Screen());
            Assert.True(app.Phone.WaitUntil(() => File.ReadAllText(Path.Combine(AppSession.AppFolder, "styles", "site_renrelia.min.css")).Contains("#101010")));

            // A call that overlaps a running download neither runs nor ends that run.
            Assert.True(app.Phone.WaitUntil(() => !ManageContent.BackgroundDownloadsIsRunning));
            // The task is not awaited. The flag must already be set when the call returns.
            Task<bool> running = ManageContent.ManageBackgroundDownloads(true, false, false);
            Assert.True(ManageContent.BackgroundDownloadsIsRunning);
            // An upload call made during a running download returns false and leaves the running
            // flag set.
            Assert.False(app.Run(ManageContent.ManageBackgroundUploads()));
            Assert.True(ManageContent.BackgroundDownloadsIsRunning);
            // A second download call returns false, and the first run still completes with true
            // and clears the flag.
            Assert.False(app.Run(ManageContent.ManageBackgroundDownloads(true, false, false)));
            Assert.True(app.Run(running));
            Assert.False(ManageContent.BackgroundDownloadsIsRunning);
        }

        [Fact]
        public void Navigation_MenuEntriesIconsAndSwipes()
        {
            // Each menu entry opens the page with the paired title and closes the pop-up. "Check
            // for updates" lands on Home.
            foreach ((string entry, string title) in new[] { ("Search", "Search"), ("Standards", "Standards"), ("Resources", "Resources"), ("News", "News"),
                ("Training", "Training"), ("Bookmarks", "Bookmarks"), ("Settings", "Settings"), ("Feedback", "Feedback"), ("About", "About"), ("Check for updates", "Home"), ("Home", "Home") })
            {
                app.Menu(entry);
                Assert.Equal(title, app.Title);
                Assert.False(app.PopupVisible);
            }
            // The menu icon opens the pop-up, and a second tap closes it.
            app.TapIcon("menu");
            Assert.True(app.PopupVisible);
            app.TapIcon("menu");
            Assert.False(app.PopupVisible);
            app.TapIcon("search");
            Assert.Equal("Search", app.Title);
            app.TapIcon("home");
            Assert.Equal("Home", app.Title);

            app.Menu("News");
            app.Menu("Training");
            // After News then Training, a right swipe on a Training row shows News.
            app.Phone.Swipe("right", app.Find("Shelter planning course"));
            app.Wait();
            Assert.Equal("News", app.Title);

            app.Download("Shelter Standard");
            // The target number of the web page is read from its "(web page)" line. A left swipe
            // shows the next section and a right swipe goes back.
            int page = int.Parse(System.Text.RegularExpressions.Regex.Match(app.Screen(), @"\[(\d+)\] \(web page\)").Groups[1].Value);
            app.Phone.Swipe("left", page);
            Assert.True(app.WaitFor("3.5 square metres"), app.Screen());
            System.Threading.Thread.Sleep(600); // swipes closer together count once
            app.Phone.Swipe("right", page);
            Assert.True(app.WaitFor("keeps families safe and dry"), app.Screen());

            // An icon drawn twice on one canvas looks as drawn once.
            SkiaSharp.Views.Forms.SKCanvasView blank = Icon(0), once = Icon(1), twice = Icon(2);
            Assert.NotEqual(Pixels(blank), Pixels(once));
            // Drawn twice gives the same image bytes as drawn once.
            Assert.Equal(Pixels(once), Pixels(twice));
        }

        static SkiaSharp.Views.Forms.SKCanvasView Icon(int draws)
        {
            // With draws at 0, nothing is drawn onto the canvas, so it gives the blank image.
            SkiaSharp.Views.Forms.SKCanvasView canvas = new SkiaSharp.Views.Forms.SKCanvasView { WidthRequest = 40, HeightRequest = 40 };
            for (int i = 0; i < draws; i++) ManageSVG.DrawSVGIcon(canvas, PublishedFiles.PCLResourceImagesDir, "searchsvg.svg");
            return canvas;
        }

        static byte[] Pixels(SkiaSharp.Views.Forms.SKCanvasView canvas)
        {
            byte[] pixels = null;
            canvas.PaintSurface += (s, e) => { using (SkiaSharp.SKImage image = e.Surface.Snapshot()) pixels = image.Encode().ToArray(); };
            canvas.InvalidateSurface();
            return pixels;
        }

        [Fact]
        public void ErrorLog_IsWrittenAndUploaded()
        {
            // Waits until some error with a severity has been logged since the start.
            Assert.True(app.Phone.WaitUntil(() => File.ReadAllText(Path.Combine(AppSession.AppFolder, "Errors.json")).Contains("\"Severity\"")));
            app.UploadInTheBackground();
            // The server's store is expected to hold the text DeviceInfo in Base64 form.
            string deviceInfo = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("DeviceInfo"));
            Assert.True(app.Phone.WaitUntil(() => File.Exists(Path.Combine(AppSession.Store, "errors.jsonl"))
                && File.ReadAllText(Path.Combine(AppSession.Store, "errors.jsonl")).Contains(deviceInfo)), app.Screen());

            // An error logged while the uploads run stays queued for the next save, or is saved.
            string errors = Path.Combine(AppSession.AppFolder, "Errors.json");
            ManageContent.LastUpload = DateTime.MinValue;
            app.Run(ManageErrors.SaveErrors(ManageErrors.GetError(3, "before the upload", null, "JobTests", "ErrorLog")));
            AppError during = ManageErrors.GetError(3, "during the upload", null, "JobTests", "ErrorLog");
            string url = ManageErrors.ErrorUrl;
            bool asked = false;
            // This server refuses every post. On the first post it adds an error to the queue, as
            // if one were logged while the uploads ran.
            using (Answerer server = new Answerer(AppSession.Port + 2, form =>
            {
                if (!asked) ManageErrors.TempErrors.Add(during);
                asked = true;
                return Task.FromResult("0");
            }))
            {
                ManageErrors.ErrorUrl = server.Url;
                try
                {
                    app.Run(ManageErrors.UploadAllSavedErrors());
                }
                finally
                {
                    ManageErrors.ErrorUrl = url;
                }
            }
            Assert.True(asked);
            // Either outcome passes: the error is still queued, or it was saved to the file.
            Assert.True(ManageErrors.TempErrors.Contains(during) || File.ReadAllText(errors).Contains(during.Description));

            // An error that cannot be written is queued, not lost.
            File.Move(errors, errors + ".bak");
            // A folder takes the place of Errors.json, so saving errors fails.
            Directory.CreateDirectory(errors);
            try
            {
                ManageContent.LastUpload = DateTime.MinValue;
                AppError unwritten = ManageErrors.GetError(3, "not written", null, "JobTests", "ErrorLog");
                // The failed save returns false and keeps the error in TempErrors.
                Assert.False(app.Run(ManageErrors.SaveErrors(unwritten)));
                Assert.Contains(unwritten, ManageErrors.TempErrors);
            }
            finally
            {
                // The folder is removed and the file restored, so later saves work.
                Directory.Delete(errors);
                File.Move(errors + ".bak", errors);
            }
        }
    
        [Fact]
        public void BookmarkAndShare_WarnInADocumentWithoutContents()
        {
            string storage = Path.Combine(AppSession.Root, "fresh-phone");
            // The first process downloads Shelter Standard into a fresh storage and polls with
            // "wait" until the section text shows.
            using (HostProcess first = new HostProcess(storage))
            {
                while (!File.Exists(Path.Combine(storage, "GarveVia", "Directory.json"))) first.Send("wait");
                first.Tap("home");
                first.Tap("Shelter Standard");
                first.Tap(@"\(OK\)");
                while (!first.Screen.Contains("keeps families safe and dry")) first.Send("wait");
            }
            // Deleting the contents file gives the second process a downloaded document without
            // contents.
            File.Delete(Path.Combine(storage, "GarveVia", "2000011", "2000011_contents.json"));

            using (HostProcess second = new HostProcess(storage))
            {
                Assert.Contains("Shelter Standard", second.Screen);
                second.Tap("Shelter Standard");
                // Without contents, no section of the document opens.
                Assert.DoesNotContain("keeps families safe and dry", second.Screen);
                second.Tap("bookmark");
                second.Tap(@"\(OK\)");
                // The bookmark icon brings a pop-up. After OK on it, the screen holds the warning,
                // and a second OK closes that.
                Assert.Contains("Open a section of a document before adding a bookmark.", second.Screen);
                second.Tap(@"\(OK\)");
                second.Tap("share");
                Assert.Contains("Open a section of a document before sharing it.", second.Screen);
            }
        }
    }
}
