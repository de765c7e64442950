/*
 * Checks the app's history, change detection, version choice, download tracking, offline search,
 * organisation filters, file storage and package unpacking by calling the app's own static
 * managers inside the shared running session. Each test saves the static state it replaces, such
 * as history, download items, settings or organisation filters, and restores it in a finally block
 * so later tests see the session unchanged. Tests that need content call the session to download
 * it, and the package test serves its own zip from a local listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;
using GarveVia.Code;
using GarveVia.Layout;
using Xunit;

namespace GarveVia.Tests
{
    /// <summary>
    /// The rules the jobs rest on, called as the app calls them, inside the running session; any
    /// shared state a test changes is put back.
    /// </summary>
    [Collection("app")]
    public class RuleTests
    {
        /// <summary>
        /// Session shared by every test in the "app" collection, so changes to its state outlive a
        /// single test unless put back.
        /// </summary>
        readonly AppSession app;

        public RuleTests(AppSession app)
        {
            this.app = app;
            // xUnit builds a new instance for each test, so every test starts from the home view
            // whatever the previous one left open.
            app.GoHome();
        }

        [Fact]
        public void History_DropsRepeatsKeepsAHundredAndNeedsAnEarlierView()
        {
            List<HistoryItem> saved = ManageHistory.HistoryItems;
            // An empty list isolates the history rules from the views the session has already
            // recorded.
            ManageHistory.HistoryItems = new List<HistoryItem>();
            try
            {
                ManageHistory.AddNewView(3, 0);
                // Adding the same view twice in a row must leave a single entry, and one entry
                // alone gives nothing to navigate back to.
                ManageHistory.AddNewView(3, 0);
                Assert.Single(ManageHistory.HistoryItems);
                Assert.False(ManageHistory.NavigateStack());

                // 120 views with secondary IDs 3000000 to 3000119 go in; the cap of 100 drops the
                // oldest 20, so the first remaining entry is 3000020.
                for (int i = 0; i < 120; i++) ManageHistory.AddNewView(2000011, 3000000 + i);
                Assert.Equal(100, ManageHistory.HistoryItems.Count);
                Assert.Equal(3000020, ManageHistory.HistoryItems[0].SecondaryNavigationID);

                // With two entries, navigating back must leave the later entry and open the
                // earlier view, which the test expects to be titled Settings.
                ManageHistory.HistoryItems = new List<HistoryItem> { new HistoryItem(7, 0), new HistoryItem(2000011, 3000112) };
                Assert.True(ManageHistory.NavigateStack());
                Assert.Equal("Settings", app.Title);
            }
            finally
            {
                ManageHistory.HistoryItems = saved;
            }
        }

        /// <summary>
        /// Two documents, one Standard and one News; title2 and version let a test change one
        /// document's title or every published version.
        /// </summary>
        static List<WebDoc> Listing(string title2 = "Second", string version = "a") => new List<WebDoc>
        {
            new WebDoc { ID = 1, DocumentType = WebDocType.Standard, Image = "x_favicon.png", DocumentVersions = new List<WebDocVersion> { Version(11, "First", version) } },
            new WebDoc { ID = 2, DocumentType = WebDocType.News, Image = "x_favicon.png", DocumentVersions = new List<WebDocVersion> { Version(21, title2, version) } }
        };

        /// <summary>
        /// The second argument is id / 10, so versions 11 and 21 get 1 and 2, the IDs of the
        /// documents that hold them.
        /// </summary>
        static WebDocVersion Version(int id, string title, string published) =>
            new WebDocVersion(id, id / 10, 1, title, "description", "", "en", DateTime.Today, DateTime.Today, DateTime.Today) { PublishedURL = "url" + id, PublishedVersion = published };

        [Fact]
        public void CheckForChanges_SeesListingChangesButNotNewFileVersions()
        {
            // A missing old listing counts as a change, even when the new listing is missing too.
            Assert.True(ManageContent.CheckForChanges(Listing(), null));
            Assert.True(ManageContent.CheckForChanges(null, null));
            Assert.False(ManageContent.CheckForChanges(Listing(), Listing()));
            // A new published version alone is not a change, but a new title or a dropped document
            // is.
            Assert.False(ManageContent.CheckForChanges(Listing(version: "b"), Listing()));
            Assert.True(ManageContent.CheckForChanges(Listing("Renamed"), Listing()));
            Assert.True(ManageContent.CheckForChanges(Listing().Take(1).ToList(), Listing()));
        }

        [Fact]
        public void PreferredVersion_PrefersDownloadedThenTheSettingsLanguageThenEnglish()
        {
            WebDoc shelter = ManageContent.GetWebDoc(1000011);
            List<DownloadItem> saved = AppHelper.DownloadItems;
            // The setting is changed in place, so its old value is kept and written back in the
            // finally block.
            Setting language = ManageSettings.GetSettingValue(1);
            int savedLanguage = language.SettingValue;
            try
            {
                language.SettingValue = 1;
                AppHelper.DownloadItems = new List<DownloadItem>();
                // With nothing downloaded and language setting 1, the test expects version
                // 2000012.
                Assert.Equal(2000012, ManageContent.PreferredWebDocVersion(shelter));
                AppHelper.DownloadItems = new List<DownloadItem> { new DownloadItem(1000011, 2000011, "v") };
                // A downloaded version wins over the language setting.
                Assert.Equal(2000011, ManageContent.PreferredWebDocVersion(shelter));
                AppHelper.DownloadItems.Add(new DownloadItem(1000011, 2000012, "v"));
                // When both versions are downloaded, the language setting again decides and picks
                // 2000012.
                Assert.Equal(2000012, ManageContent.PreferredWebDocVersion(shelter));
                language.SettingValue = 4;
                AppHelper.DownloadItems = new List<DownloadItem>();
                // With language setting 4 and nothing downloaded, the test expects 2000011 as the
                // fallback.
                Assert.Equal(2000011, ManageContent.PreferredWebDocVersion(shelter));
                // A document with no versions yields 0.
                Assert.Equal(0, ManageContent.PreferredWebDocVersion(new WebDoc { DocumentVersions = new List<WebDocVersion>() }));
            }
            finally
            {
                language.SettingValue = savedLanguage;
                AppHelper.DownloadItems = saved;
            }
        }

        [Fact]
        public void DownloadStatusAndProgress_FollowTheStoredItems()
        {
            List<DownloadItem> saved = AppHelper.DownloadItems;
            try
            {
                // An item with an empty third value counts as Partial and one with a value as
                // complete; a version with no item is NotLocallyStored.
                AppHelper.DownloadItems = new List<DownloadItem> { new DownloadItem(1000011, 2000011, ""), new DownloadItem(1000021, 2000021, "abc") };
                Assert.Equal(DownloadStatus.Partial, ManageContent.IsWebDocVersionDownloaded(2000011));
                Assert.Equal(DownloadStatus.CompletlyDownloaded, ManageContent.IsWebDocVersionDownloaded(2000021));
                Assert.Equal(DownloadStatus.NotLocallyStored, ManageContent.IsWebDocVersionDownloaded(2000031));
                Assert.Equal(DownloadStatus.CompletlyDownloaded, ManageContent.IsWebDocDownloaded(101));

                // Progress is a fraction turned into a rounded percent: 0.456 gives 45.6, stored
                // as 46.
                Assert.Equal(46, ManageContent.UpdateProgress(2000011, 0.456));
                Assert.Equal(46, ManageContent.GetProgress(2000011));
                // A fraction above 1 is capped at 100, and a version with no item reports 0.
                Assert.Equal(100, ManageContent.UpdateProgress(2000011, 1.2));
                Assert.Equal(0, ManageContent.UpdateProgress(2000031, 0.5));

                // Reporting 100 marks an existing item complete.
                ManageContent.UpdateDownloadStatus(2000011, 100);
                Assert.Equal(DownloadStatus.CompletlyDownloaded, ManageContent.IsWebDocVersionDownloaded(2000011));
                // Reporting 100 for a version with no item adds a new one, so the count goes from
                // 2 to 3.
                ManageContent.UpdateDownloadStatus(2000031, 100);
                Assert.Equal(3, AppHelper.DownloadItems.Count);
            }
            finally
            {
                AppHelper.DownloadItems = saved;
            }
        }

        [Fact]
        public void OfflineSearch_WeighsPhrasesAboveWordsAndHonoursTheFilters()
        {
            // Offline search reads downloaded content, so the package is fetched first and the
            // organisation filters are reset.
            app.Download("Shelter Standard");
            ManageSettings.SetDefaultSearchOrganisationSettings();
            int savedType = ManageSettings.SearchType;
            try
            {
                List<WebDocSearchResult> phrase = app.Run(Search.DoSearchOffline("living space", "en", 1, 1, 1));
                Assert.Equal("Covered living space", phrase[0].SectionTitle);
                // The section containing the whole phrase must rank first and weigh more than the
                // last result, and every result must weigh more than zero.
                Assert.True(phrase[0].Weight > phrase.Last().Weight);
                Assert.All(phrase, r => Assert.True(r.Weight > 0));
                Assert.Contains("living space", phrase[0].TextSnippet);

                // Words that do not appear together still match, and a stray parenthesis must not
                // stop the search.
                Assert.NotEmpty(app.Run(Search.DoSearchOffline("planning sites", "en", 1, 1, 1)));
                Assert.NotEmpty(app.Run(Search.DoSearchOffline("living space (", "en", 1, 1, 1)));

                // Setting the search type to News must leave only results from News documents.
                ManageSettings.SearchType = (int)WebDocType.News;
                List<WebDocSearchResult> news = app.Run(Search.DoSearchOffline("shelter", "en", 1, 1, 1));
                Assert.NotEmpty(news);
                Assert.All(news, r => Assert.Equal(WebDocType.News, ManageContent.GetWebDoc(r.DocID).DocumentType));
            }
            finally
            {
                ManageSettings.SearchType = savedType;
            }
        }

        [Fact]
        public void OrganisationFilters_ToggleAndReportFiltering()
        {
            List<KeyValuePair<int, int>> saved = ManageSettings.SearchOrgs;
            // Clearing the list lets the defaults be built from scratch rather than merged into
            // the saved list.
            ManageSettings.SearchOrgs = null;
            try
            {
                ManageSettings.SetDefaultSearchOrganisationSettings();
                Assert.Equal(new[] { 100, 101 }, ManageSettings.SearchOrgs.Select(p => p.Key));
                Assert.False(ManageSettings.CheckIfAnyOrganisationSearchFiltering());
                // Toggling returns the new state: 0 turns organisation 101 off and counts as
                // filtering, and a second toggle returns 1.
                Assert.Equal(0, ManageSettings.ToggleOrganisationSearchFilterState(101));
                Assert.True(ManageSettings.CheckIfAnyOrganisationSearchFiltering());
                Assert.False(ManageSettings.CheckOrganisationSearchFilterState(101));
                Assert.Equal(1, ManageSettings.ToggleOrganisationSearchFilterState(101));
                Assert.Equal(1, ManageSettings.IndexOfOrganisationSearchFilter(101));
                // An unknown organisation has index -1, and setting its state does not add it.
                Assert.Equal(-1, ManageSettings.IndexOfOrganisationSearchFilter(555));
                ManageSettings.SetOrganisationSearchFilterState(555, 1);
                Assert.False(ManageSettings.CheckOrganisationSearchFilterState(555));
            }
            finally
            {
                ManageSettings.SearchOrgs = saved;
            }
        }

        [Fact]
        public void AppIO_RoundTripsFilesAndObjects()
        {
            // A missing file reads as null, and writing a nested path creates its folders.
            Assert.Null(AppIO.ReadFile("99", "missing.txt").Result);
            Assert.True(AppIO.WriteFile("99", "deep/inside/note.txt", "text").Result);
            Assert.Equal("text", AppIO.ReadFile("99", "deep/inside/note.txt").Result);
            Assert.True(AppIO.WriteFile("99", "empty.json", new byte[0]).Result);
            // An empty file read as an object yields null.
            Assert.Null(AppIO.ReadFile<List<Setting>>("99", "empty.json").Result);

            // The two-argument write stores at the app folder root, which a null folder reads back
            // from.
            Assert.True(AppIO.WriteFile("rules-test.json", new List<Setting> { new Setting(5, "news", 1) }).Result);
            Setting back = AppIO.ReadFile<List<Setting>>(null, "rules-test.json").Result.Single();
            Assert.Equal((5, "news", 1), (back.ID, back.Name, back.SettingValue));
            // The test removes its own files so other tests and runs start without them.
            Directory.Delete(Path.Combine(AppSession.AppFolder, "99"), true);
            File.Delete(Path.Combine(AppSession.AppFolder, "rules-test.json"));
        }

        [Fact]
        public void ZipEntries_OutsideTheVersionFolderAreNotWritten()
        {
            byte[] zip;
            using (MemoryStream memory = new MemoryStream())
            {
                // The archive must be disposed before ToArray to write its directory, and
                // leaveOpen keeps the memory stream usable afterwards.
                using (ZipArchive archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    // Two names stay inside the version folder; the other three point to a parent
                    // folder, a rooted path and a drive-relative path.
                    foreach (string name in new[] { "3999991.html", "sub/3999992.html", "../escaped.html", "/rooted.html", "C:escaped2.html" })
                    {
                        using (Stream s = archive.CreateEntry(name).Open()) s.Write(Encoding.UTF8.GetBytes("<p>x</p>"));
                    }
                }
                zip = memory.ToArray();
            }
            HttpListener listener = new HttpListener();
            string url = "http://127.0.0.1:" + (AppSession.Port + 1) + "/";
            listener.Prefixes.Add(url);
            listener.Start();
            // The listener answers only the first request, sending the zip bytes and closing the
            // response.
            listener.GetContextAsync().ContinueWith(t => { t.Result.Response.OutputStream.Write(zip); t.Result.Response.Close(); });
            WebDoc doc = new WebDoc { ID = 1999999, DocumentType = WebDocType.Resource, Image = "renrelia_favicon.png", OrganisationID = 100,
                DocumentVersions = new List<WebDocVersion> { new WebDocVersion { ID = 2999999, DocID = 1999999, Language = "en", PublishedURL = url + "z.zip", PublishedCount = 5 } } };
            // The download looks the document up among all documents, so the document is added for
            // the test and removed afterwards.
            AppHelper.AllWebDocuments.Add(doc);
            try
            {
                // A package with no stylesheet still downloads.
                Assert.True(app.Run(ManageContent.DownloadAndUpdateWebDoc(1999999, 2999999, new Progress<ProgressDownload>())));
                string folder = Path.Combine(AppSession.AppFolder, "2999999");
                Assert.True(File.Exists(Path.Combine(folder, "3999991.html")));
                Assert.True(File.Exists(Path.Combine(folder, "sub", "3999992.html")));
                Assert.False(File.Exists(Path.Combine(AppSession.AppFolder, "escaped.html")));
                Assert.False(File.Exists("/rooted.html"));
                // Only the two entries inside the version folder may exist there.
                Assert.Equal(2, Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length);
            }
            finally
            {
                listener.Stop();
                AppHelper.AllWebDocuments.Remove(doc);
                // The download leaves an item for the version, so it is removed along with the
                // document.
                AppHelper.DownloadItems.RemoveAll(d => d.WebDocVersionID == 2999999);
            }
        }
    }
}
