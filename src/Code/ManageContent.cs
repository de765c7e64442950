using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using Xamarin.Forms;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;
using PCLStorage;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using System.Threading;
using System.Net.Http;
using GarveVia.Layout;
using System.Text;
using System.Text.RegularExpressions;

namespace GarveVia.Code
{
	public static class ManageContent
	{
		public static int WebDocVersionIDToDownload = 0;
		public static int WebDocContentIDToDisplayAfterDownload = 0;
		public static DateTime LastUpload = DateTimeNull.NullDate;
		public static int NumPageAccess = 0;
		public static bool BackgroundDownloadsIsRunning = false;
		public static bool BackgroundDownloadsProducedSignificantListingChanges = false;
		public static int CurrentBackgroundDownloadWDV = 0;
		//CreateOrLoadGuid -------------------------------------------------------------------
		//if the guid file does not exist, a new guid is created and written; otherwise the stored guid is read.
		//CreateOrLoadGuid should ONLY be called on Thread==1 to avoid a 2 thread thread clash.
		public static async Task<string> CreateOrLoadGuid() {
			string guid = "";
			try
			{
				if ((await (await FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder)).CheckExistsAsync(PublishedFiles.GuidFileName)) == ExistenceCheckResult.NotFound)
				{
					// The platform name is appended so the stored id also shows which platform
					// created it.
					guid = Guid.NewGuid().ToString() + "-" + Device.RuntimePlatform;
					await AppIO.WriteFile(null, PublishedFiles.GuidFileName, guid);
				}
				else
				{
					guid = await AppIO.ReadFile(null, PublishedFiles.GuidFileName);
				}
			}
			catch (Exception exp) { ManageErrors.LogError(7, "Problem creating or loading the guid", exp, typeof(ManageContent).Name, "CreateOrLoadGuid"); }
			// Returns an empty string if the file could not be created or read.
			return guid;
		}

		//DownloadDirectoryListing ----------------------------------------------------------
		//called when: On load of app, and after certain tasks are completed
		//the directory listing is a list of all WebDocs, including versions, that are available
		//it is stored locally in a serialised file - we update this
		//we also record whether this downloaded version differs significantly to the old version,
		//and therefore whether to update the homeview screen. We also update the RENRELIAMenuViews.
		public static async Task<bool> DownloadDirectoryListing() {
			bool success = false;

			try
			{
				if (await AppHelper.CheckInternetConnection()) {
					DownloadFile.FileURLToDownload = PublishedFiles.DirectoryWebFileName;
					// The listing is saved to file first and read back from there, so the file and
					// the in-memory list match.
					await DownloadFile.DownloadFileAsync(DownloadFile.FileURLToDownload, AppIO.AppFolder, PublishedFiles.DirectoryFileName, null);
					List<WebDoc> newWebDocList = await ReadDirectoryListing();
					// The old list is compared before it is replaced, so the flag tells whether
					// the homeview needs rebuilding.
					BackgroundDownloadsProducedSignificantListingChanges = CheckForChanges(newWebDocList, AppHelper.AllWebDocuments);
					AppHelper.AllWebDocuments = newWebDocList;
					success = ConvertWebDocsToRENRELIAMenuView(AppHelper.AllWebDocuments);
				} else {
					// Without a connection the stored listing is kept and this still counts as
					// success.
					success = true;
				}
			}
			catch (Exception exp) { ManageErrors.LogError(10, "Problem downloading and parsing the directory file (internet connection?)", exp, typeof(ManageContent).Name, "DownloadDirectoryListing"); }
			return success;
		}
		//Checks that the two given lists of web docs are, essentially, the same.  Returns false if just the 'date uploaded' has changed
		//...this scenario is considered 'not significent' and the later 'LoadNewVersionsInBackground' will take care of it.
		//if we return true then the homeview will be updated (and new RENRELIAMenuviews will be created).
		public static bool CheckForChanges(List<DataNirvana.DomainModel.Document.WebDoc> newList, List<DataNirvana.DomainModel.Document.WebDoc> oldList) {
			bool changes = false;
			// Any null list, including both being null, counts as a change, so the menus are
			// always rebuilt after a first load.
			if ((newList == null && oldList == null) || (newList == null && oldList != null) || (newList != null && oldList == null)) { changes = true; }
			else if (newList.Count != oldList.Count) { changes = true; }
			else {
				for (int i = 0; i < newList.Count; i++) {
					WebDoc doc1 = newList[i];
					WebDoc doc2 = oldList[i];
					// Only the ID, type and image of each doc, and the ID, title, description,
					// language and URL of each version, are compared in order; upload dates and
					// published versions are ignored, so a changed file alone does not refresh the
					// homeview.
					if (doc1.ID != doc2.ID || doc1.DocumentType != doc2.DocumentType || !doc1.Image.Equals(doc2.Image)) { changes = true; break; }
					if ((doc1.DocumentVersions == null && doc2.DocumentVersions == null) || (doc1.DocumentVersions == null && doc2.DocumentVersions != null) || (doc1.DocumentVersions != null && doc2.DocumentVersions == null)) { changes = true; break; }
					if (doc1.DocumentVersions.Count != doc2.DocumentVersions.Count) { changes = true; break; }
					for (int i2 = 0; i2 < doc1.DocumentVersions.Count; i2++) {
						WebDocVersion docV1 = doc1.DocumentVersions[i2];
						WebDocVersion docV2 = doc2.DocumentVersions[i2];
						if (docV1.ID != docV2.ID || !docV1.Title.Equals(docV2.Title) || !docV1.Description.Equals(docV2.Description) || !docV1.Language.Equals(docV2.Language) || !docV1.PublishedURL.Equals(docV2.PublishedURL)) { changes = true; break; }
					}
					// The inner break only leaves the version loop, so the outer loop has to stop
					// here too.
					if (changes) { break; }//nested break
				}
			}
			return changes;
		}

		public static async Task<List<WebDoc>> ReadDirectoryListing() {
			return await Task.Run(() => AppIO.ReadFile<List<WebDoc>>(null, PublishedFiles.DirectoryFileName));
		}

		public static bool ConvertWebDocsToRENRELIAMenuView (List<WebDoc> webDocs) {
			bool success = false;
			try {
				// An empty or null list returns false and leaves the current menu lists untouched.
				if (webDocs != null && webDocs.Count > 0) {
					success = true;
					AppHelper.ListStandards.Clear();
					AppHelper.ListResources.Clear();
					AppHelper.ListNews.Clear();
					AppHelper.ListTraining.Clear();
					//keep track of the currently selected language version ID
					string selLangCode = ManageSettings.GetLanguageCode();
					foreach (WebDoc wd in webDocs) {
						RENRELIAMenuView thisMV = null;
						foreach (WebDocVersion wdv in wd.DocumentVersions) {
							// The first version in the selected language wins; the match ignores
							// case.
							if (wdv.Language.Equals(selLangCode, StringComparison.CurrentCultureIgnoreCase)) {
								thisMV = new RENRELIAMenuView(wd.ID, wdv.ID, wdv.Title, "GarveVia.Layout.DocumentViewer", wdv.Description, wd.Image, true, wdv.ExternalLink);
								break;//we've got a suitable WDV we want to use, so exit loop around WDV
							}
						}
						//we didnt get one yet, so try defaulting to the English version
						if (thisMV == null) {
							// Without a break, the last English version in the list is used if
							// there are several.
							foreach (WebDocVersion wdv in wd.DocumentVersions) {
								if (wdv.Language.Equals("EN", StringComparison.CurrentCultureIgnoreCase)) {
									thisMV = new RENRELIAMenuView(wd.ID, wdv.ID, wdv.Title, "GarveVia.Layout.DocumentViewer", wdv.Description, wd.Image, true, wdv.ExternalLink);
								}
							}
						}
						//add the RENRELIAMenuView to one of the lists, based on the document type
						if (thisMV != null) {
							if (wd.DocumentType == WebDocType.Standard) { AppHelper.ListStandards.Add(thisMV); }
							else if (wd.DocumentType == WebDocType.Resource) { AppHelper.ListResources.Add(thisMV); }
							else if (wd.DocumentType == WebDocType.News) { AppHelper.ListNews.Add(thisMV); }
							else if (wd.DocumentType == WebDocType.Training) { AppHelper.ListTraining.Add(thisMV); }
							else if (wd.DocumentType == WebDocType.Survey) { AppHelper.SurveyView = thisMV; }
						}
					}
				}
			}
			catch (Exception exp) { ManageErrors.LogError(9, "Problem ConvertWebDocsToRENRELIAMenuView", exp, typeof(ManageContent).Name, "ConvertWebDocsToRENRELIAMenuView"); }
			return success;
		}
		public static void ConvertDefaultWebDocsToRENRELIAMenuView () {
			try {
				//this is the canned version of the directoryListing file
				List<WebDoc> cannedWebDocs = new List<WebDoc>();
				cannedWebDocs.Add(new WebDoc(1000011, WebDocType.Standard, "Sphere Handbook", 0, "sphere_favicon.png", new DateTime(2016, 11, 7), new DateTime(2017, 6, 9), 13, 118) { DocumentVersions = new List<WebDocVersion>() { new WebDocVersion(2000017, 1000011, 2, "Sphere Handbook", "Humanitarian Charter and Minimum Standards in Humanitarian Response.", "", "en",  new DateTime(2018, 11, 6), new DateTime(2016, 11, 7), new DateTime(2018, 11, 06)) { PublishedURL = "https://files.example/s/1000011_2000017.zip?dl=1", PublishedVersion = "5fc4f77f545", PublishedCount = 422, PublishedSize = 1386510 } } });
				cannedWebDocs.Add(new WebDoc(1000023, WebDocType.Standard, "Child Protection Minimum Standards", 0, "alliance_favicon.png", new DateTime(2016, 12, 2), new DateTime(2017, 9, 4), 13, 102) { DocumentVersions = new List<WebDocVersion>() { new WebDocVersion(2000060, 1000023, 2, "Child Protection Minimum Standards", "The Child Protection Minimum Standards aim to ensure that measures to protect children are a central component of all humanitarian action.", "", "en", new DateTime(2017, 5, 1), new DateTime(2016, 12, 2), new DateTime(2017, 5, 1)) { PublishedURL = "https://files.example/s/1000023_2000060.zip?dl=1", PublishedVersion = "5dd4f77f545", PublishedCount = 166, PublishedSize = 399570 } } });
				cannedWebDocs.Add(new WebDoc(1000025, WebDocType.Standard, "Livestock Emergency Guidelines and Standards", 0, "legs_favicon.png", new DateTime(2016, 12, 12), new DateTime(2017, 5, 2), 13, 104) { DocumentVersions = new List<WebDocVersion>() { new WebDocVersion(2000036, 1000025, 2, "Livestock Emergency Guidelines and Standards", "International guidelines and standards for designing, implementing, and evaluating livestock interventions to help people affected by humanitarian crises.", "", "en", new DateTime(2016, 12, 1), new DateTime(2016, 12, 12), new DateTime(2017, 9, 8)) { PublishedURL = "https://files.example/s/1000025_2000036.zip?dl=1", PublishedVersion = "5df4f77f545", PublishedCount = 310, PublishedSize = 1949826 } } });
				cannedWebDocs.Add(new WebDoc(1000033, WebDocType.Standard, "Minimum Economic Recovery Standards", 0, "mers_favicon.png", new DateTime(2017, 1, 26), new DateTime(2017, 5, 2), 13, 105) { DocumentVersions = new List<WebDocVersion>() { new WebDocVersion(2000040, 1000033, 2, "Minimum Economic Recovery Standards", "Technical assistance to be provided in promoting the recovery of economies and livelihoods affected by crisis.", "", "en", new DateTime(2017, 1, 26), new DateTime(2017, 1, 26), new DateTime(2017, 5, 2)) { PublishedURL = "https://files.example/s/1000033_2000040.zip?dl=1", PublishedVersion = "5e04f77f545", PublishedCount = 84, PublishedSize = 595921 } } });
				cannedWebDocs.Add(new WebDoc(1000047, WebDocType.Standard, "Minimum Standards for Education: Preparedness, Response, Recovery", 0, "inee_favicon.png", new DateTime(2017, 5, 1), new DateTime(2018, 11, 19), 13, 107) { DocumentVersions = new List<WebDocVersion>() { new WebDocVersion(2000059, 1000047, 2, "Minimum Standards for Education: Preparedness, Response, Recovery", "Enhances the quality of educational preparedness, response and recovery, increase access to safe and relevant learning opportunities and ensure accountability in providing these services.", "", "en", new DateTime(2017, 5, 1), new DateTime(2017, 5, 1), new DateTime(2018, 11, 19)) { PublishedURL = "https://files.example/s/1000047_2000059.zip?dl=1", PublishedVersion = "5e14f77f545", PublishedCount = 70, PublishedSize = 419125 } } });
				cannedWebDocs.Add(new WebDoc(1000050, WebDocType.Standard, "MISMA", 0, "calp_favicon.png", new DateTime(2016, 11, 24), new DateTime(2017, 9, 8), 13, 106) { DocumentVersions = new List<WebDocVersion>() { new WebDocVersion(2000058, 1000050, 2, "Minimum Standard for Market Analysis", "The MISMA establishes the standard that must be met in any market analysis exercise to ensure the quality of humanitarian response and associated contingency plans.", "", "en", new DateTime(2017, 5, 1), new DateTime(2016, 11, 24), new DateTime(2017, 9, 8)) { PublishedURL = "https://files.example/s/1000050_2000058.zip?dl=1", PublishedVersion = "5e44f77f545", PublishedCount = 44, PublishedSize = 141256 } } });
				// Built-in listing used when no directory file can be had; only standards and
				// surveys are placed in menus, and the lists are not cleared first.
				if (cannedWebDocs != null && cannedWebDocs.Count > 0) {
					foreach (WebDoc wd in cannedWebDocs) {
						// Each built-in doc holds exactly one version, taken as index 0.
						RENRELIAMenuView thisMV = new RENRELIAMenuView(wd.ID, wd.DocumentVersions[0].ID, wd.DocumentVersions[0].Title, "GarveVia.Layout.DocumentViewer", wd.DocumentVersions[0].Description, wd.Image, true, wd.DocumentVersions[0].ExternalLink);
						//add the menu view to one of the lists, based on the document type
						if (wd.DocumentType == WebDocType.Standard)
							AppHelper.ListStandards.Add(thisMV);
						else if (wd.DocumentType == WebDocType.Survey) {
							AppHelper.SurveyView = thisMV;
						}
					}
				}
				AppHelper.AllWebDocuments = cannedWebDocs;
			}
			catch (Exception exp) { ManageErrors.LogError(9, "Problem ConvertWebDocsToRENRELIAMenuView", exp, typeof(ManageContent).Name, "ConvertWebDocsToRENRELIAMenuView"); }
		}

		public static async Task<bool> DownloadAndUpdateWebDoc(int webDocID, int webDocVersionID, IProgress<ProgressDownload> progressReporter) {
			bool success = true;
			try {
				WebDocVersion thisWebDocVersion = GetWebDocVersion(webDocVersionID);
				string url = thisWebDocVersion.PublishedURL;
				int totalFileCount = thisWebDocVersion.PublishedCount;
				//switch the dropbox download address from the legacy address to the new one
				url = url.Replace(PublishedFiles.DropboxURLStubLegacy, PublishedFiles.DropboxURLStub);
				string zipFileName = webDocID.ToString() + "_" + webDocVersionID.ToString() + ".zip";
				IFolder rootFolder = FileSystem.Current.LocalStorage;
				//create root doc viewer folder
				IFolder folder = await rootFolder.CreateFolderAsync(AppIO.AppFolder, CreationCollisionOption.OpenIfExists);
				//if the previous web doc version folder exists, delete it
				if (await folder.CheckExistsAsync(webDocVersionID.ToString()) == ExistenceCheckResult.FolderExists) {
					IFolder subFolder = await folder.GetFolderAsync(webDocVersionID.ToString());
					await subFolder.DeleteAsync();
				}
				//create destination folder
				IFolder subFolder2 = await folder.CreateFolderAsync(webDocVersionID.ToString(), CreationCollisionOption.OpenIfExists);
				//extract downloaded zip file to destination directory (unzipping on the fly)
				success = success & await UnZipFile(webDocVersionID, url, totalFileCount, progressReporter);
				//Update the downloadListing file - to show that this WDV id has been successfully downloaded
				if (success) {
					// Runs only after every entry was written; the current progress is kept and
					// the published version recorded, then the listing is saved so the completed
					// state survives a restart.
					UpdateDownloadStatus(webDocVersionID, GetProgress(webDocVersionID));
					await WriteDownloadListing(AppHelper.DownloadItems);
					//try to upgrade the stylesheet in any case; a package without one still downloaded
					await UpgradeStylesheet(webDocVersionID);
					if (webDocVersionID == AppHelper.CurrentWebDocVersionID) {
						// If the version being shown was the one replaced, its contents are
						// reloaded and the viewer moves to the first page.
						success = await DocumentViewer.LoadContentItems(webDocVersionID, true);
						AppHelper.CurrentWebDocContentID = AppHelper.CurrentWebDocContents[0].ID;
					}
					//if there are blog or media documents of the same organisation to be autodownloaded, download them too
					await AutoDownloadBlogDocuments(webDocID, AppHelper.ProgressReporter);
				}
			}
			catch (Exception exp) { ManageErrors.LogError(9, "Problem DownloadAndUpdateWebDoc" + webDocVersionID.ToString(), exp, typeof(ManageContent).Name, "DownloadAndUpdateWebDoc"); }
			return success;
		}

		//UnZipFile
		//downloads the zip file of the given webDocVersionID from the url and
		//unzips it on the fly into the folder named after the webDocVersionID
		private static async Task<bool> UnZipFile(int webDocVersionID, string url, int totalNumberOfFilesToExtract, IProgress<ProgressDownload> progressReporter) {
			bool success = true;
			try {
				int totalBytes = 0;
				int numContentPages = 0;
				// The folder is named after the web doc version id, not the web doc id, so each
				// language version unpacks into its own folder.
				string docFolderName = webDocVersionID.ToString();//were passing around the WEBDOCVERSIONID here (not the webDocID)

				ProgressDownload args = new ProgressDownload(webDocVersionID);

				args.PercentComplete = 0.1;
				progressReporter.Report(args);
				using (var client = new HttpClient()) {
					// ResponseHeadersRead returns once the headers arrive, so the body is streamed
					// into the zip reader rather than buffered in memory first.
					HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
					response.EnsureSuccessStatusCode();
					args.PercentComplete = 0.2;
					progressReporter.Report(args);
					using (Stream stream = await response.Content.ReadAsStreamAsync()) {
						using (var zis = new ZipInputStream(stream)) {
							ZipEntry zipEntry = zis.GetNextEntry();
							while (zipEntry != null) {
								if (zipEntry.IsFile) {
									String entryFileName = zipEntry.Name;
									int contentLength = (int)zipEntry.Size;
									// Entries with a size of zero or less are not written, and
									// neither are names that are absolute, carry a drive colon or
									// step up with "..", so nothing lands outside the version
									// folder; they still count towards progress below.
									if (contentLength > 0 && IsEntryInsideFolder(entryFileName)) {
										byte[] buffer = new byte[contentLength];
										ICSharpCode.SharpZipLib.Core.StreamUtils.ReadFully(zis, buffer);
										totalBytes = totalBytes + buffer.Length;
										success = success & await AppIO.WriteFile(docFolderName, zipEntry.Name, buffer);
									}
									numContentPages++;
									// Progress runs from 0.2 to 1.0 across the extracted files,
									// e.g. 211 of 422 files gives 0.2 + 0.8 * 0.5 = 0.6; the first
									// 0.2 is reported before the body is read, and a zip with more
									// entries than PublishedCount reports past 1.0.
									double percentComplete = 0.2 + 0.8 * ((double)numContentPages / totalNumberOfFilesToExtract);
									args.PercentComplete = percentComplete;
									progressReporter.Report(args);
								}

								zipEntry = zis.GetNextEntry();
							}
						}

					}//stream close
				}//client close	

			}
			catch (Exception exp) {
				ManageErrors.LogError(7, "Problem unzipping the file " + url + " for webDocVersionID " + webDocVersionID.ToString() + ".", exp, typeof(ManageContent).Name, "UnZipFile");
				success = false;
			}
			return success;
		}

		//checks that a zip entry name is a relative path that stays within the document folder
		private static bool IsEntryInsideFolder(string entryName) {
			if (String.IsNullOrEmpty(entryName)) return false;
			string name = entryName.Replace('\\', '/');
			if (name.StartsWith("/") || name.Contains(":")) return false;
			foreach (string part in name.Split('/')) {
				if (part.Trim() == "..") return false;
			}
			return true;
		}

		public static async Task<List<DownloadItem>> ReadDownloadListing() {
			if (!await AppIO.FileExists(null, PublishedFiles.DownloadFileName))
				await WriteDownloadListing(new List<DownloadItem>());//so the listing is never missing.
			return await Task.Run(() => AppIO.ReadFile<List<DownloadItem>>(null, PublishedFiles.DownloadFileName));
		}

		public static async Task WriteDownloadListing(List<DownloadItem> downloadedWebDocVersions) {
			await Task.Run(() => AppIO.WriteFile(PublishedFiles.DownloadFileName, downloadedWebDocVersions));
		}

		//TrimPartiallyDownloadedDocuments-------------------------------------------------------
		//the downloadedItems file contains whatever was last downloaded.  If a download stopped half way,
		//the item has no file version; such not totally downloaded documents are removed here, 
		//and got again via 'LoadNewVersionsInBackground'.
		public static async Task TrimPartiallyDownloadedDocuments() {
			try {
				List<DownloadItem> downloadedWebDocVersions = await ReadDownloadListing();
				if (downloadedWebDocVersions != null && downloadedWebDocVersions.Count > 0) {
					for (int i = 0; i < downloadedWebDocVersions.Count; i++) {
						// An item with an empty DropboxFileVersion was added when a download
						// started but never marked finished; removing it lets the background
						// update fetch it again.
						if (String.IsNullOrEmpty(downloadedWebDocVersions[i].DropboxFileVersion)) {
							downloadedWebDocVersions.RemoveAt(i);
							// Step back after RemoveAt so the item shifted into this index is not
							// skipped.
							i--;
						}
					}
				}
				await WriteDownloadListing(downloadedWebDocVersions);
			}
			catch (Exception exp) { ManageErrors.LogError(2, "Problem trimming the partially downloaded documents", exp, typeof(ManageContent).Name, "TrimPartiallyDownloadedDocuments"); }
		}

		//CheckAndLoadNewDocumentsVersions
		//this automatically downloads and updates documents when new versions are available on the server side
		//important: note that this function only gets documents that were selected for download by the user
		public static async Task<bool> CheckAndLoadNewDocumentVersions(List<DownloadItem> downloadedItems, IProgress<ProgressDownload> progressReporter) {
			bool success = true;
			try {
				for (int i = 0; i < downloadedItems.Count; i++) {
					DownloadItem di = downloadedItems[i];
					bool useLiveData = true;
					//the stored version must match the published version, otherwise the document is downloaded again
					string publishedVersion = GetWebDocVersion(di.WebDocVersionID).PublishedVersion;
					// A missing published version, a missing stored version or any mismatch forces
					// a new download; only an exact match keeps the local copy.
					if (string.IsNullOrEmpty(publishedVersion) || string.IsNullOrEmpty(di.DropboxFileVersion) || !publishedVersion.Equals(di.DropboxFileVersion))
						useLiveData = false;
					bool doDownload = !useLiveData;
					if (doDownload) doDownload = await AppHelper.CheckInternetConnection();
					if (doDownload) {
						// Set for the duration of the download so the homeview can tell this
						// version is being refreshed, and cleared back to 0 afterwards.
						CurrentBackgroundDownloadWDV = di.WebDocVersionID;//to allow a the homeview refresh when it's this wdv
						success = success & await DownloadAndUpdateWebDoc(di.WebDocID, di.WebDocVersionID, progressReporter);
						CurrentBackgroundDownloadWDV = 0;
					}
				}
				//check the download listing still exists
				if ((!await AppIO.FileExists(null, PublishedFiles.DownloadFileName))) {
					await WriteDownloadListing(new List<DownloadItem>());
				}
			}
			catch (Exception exp) { ManageErrors.LogError(9, "Problem when checking for and then loading new document versions (internet connection?)", exp, typeof(ManageContent).Name, "CheckAndLoadNewDocumentVersions"); }
			return success;
		}

		//GetWebDocVersion -----------------------------------------------------------------
		//this function returns the WebDocVersion sat with the given id 
		public static WebDocVersion GetWebDocVersion(int webDocVersionID) {
			// Returns a blank version, never null, when the id is not found, so callers can read
			// its fields without a null check.
			WebDocVersion wd = new WebDocVersion();
			try {
				bool found = false;
				if (AppHelper.AllWebDocuments != null) {
					foreach (WebDoc thisWebDoc in AppHelper.AllWebDocuments) {
						foreach (WebDocVersion thisWebDocVersion in thisWebDoc.DocumentVersions) {
							if (webDocVersionID == thisWebDocVersion.ID) {
								wd = thisWebDocVersion;
								found = true;
								break;//of this webdocversion loop 
							}
						}
						if (found) break;//of webdoc loop 
					}
				}
			}
			catch (Exception exp) { ManageErrors.LogError(4, "Problem getting the WebDocVersion in GetWebDocVersion", exp, typeof(ManageContent).Name, "GetWebDocVersion"); }
			return wd;
		}

		public static bool WebDocVersionTextIsRightToLeft(int webDocVersionID) {
			bool res = false;
			WebDocVersion wd = GetWebDocVersion(webDocVersionID);
			// GetWebDocVersion never returns null, so an unknown id falls through to the language
			// of a blank version.
			if (wd != null) {
				res = DataNirvana.AppHelper.LangHelper.LanguageIsRightToLeft(wd.Language);
			}
			return res;
		}

		public static WebDoc GetWebDoc(int webDocID) {
			// Returns a blank WebDoc, never null, when the id is not found.
			WebDoc wd = new WebDoc();
			if (AppHelper.AllWebDocuments != null) {
				foreach (WebDoc thisWebDoc in AppHelper.AllWebDocuments) {
					if (webDocID == thisWebDoc.ID) {
						wd = thisWebDoc;
						break;
					}
				}
			}
			return wd;
		}

		//IsWebDocVersionDownloaded -------------------------------------------------------------
		//controls whether a document needs to be downloaded or is already stored locally
		public static DownloadStatus IsWebDocVersionDownloaded(int webDocVersionID) {
			DownloadStatus ds = DownloadStatus.NotLocallyStored;

			try {
				if (AppHelper.DownloadItems != null) {
					foreach (DownloadItem savedDownloadItem in AppHelper.DownloadItems) {
						if (webDocVersionID == savedDownloadItem.WebDocVersionID) {
							if (string.IsNullOrEmpty(savedDownloadItem.DropboxFileVersion)) {
								ds = DownloadStatus.Partial;
							} else {
								ds = DownloadStatus.CompletlyDownloaded;
							}
							break;
						}
					}
				}
			}
			catch (Exception exp) { ManageErrors.LogError(7, "Problem checking if the given web doc version has been downloaded already", exp, typeof(ManageContent).Name, "IsWebDocVersionDownloaded"); }
			return ds;
		}

		public static DownloadStatus IsWebDocDownloaded(int orgID) {
			DownloadStatus ds = DownloadStatus.NotLocallyStored;
			try {
				if (AppHelper.DownloadItems != null) {
					foreach (DownloadItem savedDownloadItem in AppHelper.DownloadItems) {
						// Matches by organisation, not by doc id: the first tracked item whose doc
						// belongs to the organisation decides the status.
						if (GetWebDoc(savedDownloadItem.WebDocID).OrganisationID == orgID) {
							if (string.IsNullOrEmpty(savedDownloadItem.DropboxFileVersion)) {
								ds = DownloadStatus.Partial;
							} else {
								ds = DownloadStatus.CompletlyDownloaded;
							}
							break;
						}
					}
				}
			}
			catch (Exception exp) { ManageErrors.LogError(7, "Problem checking if the given web doc with organisation ID " + orgID.ToString() + " has been downloaded already", exp, typeof(ManageContent).Name, "IsWebDocDownloaded"); }
			return ds;
		}


		//UpdateDownloadStatus --------------------------------------------------------------
		//updates the (static) list which stores the status of all downloads in the format of download items
		public static void UpdateDownloadStatus(int webDocVersionID, int percentComplete) {
			try {
				WebDocVersion webDocVersion = GetWebDocVersion(webDocVersionID);
				bool found = false;
				for (int i = 0; i < AppHelper.DownloadItems.Count; i++) {
					DownloadItem di = AppHelper.DownloadItems[i];
					if (webDocVersionID == di.WebDocVersionID) {
						di.PercentDownloaded = percentComplete;
						// Storing the published version is what marks the item as completely
						// downloaded in IsWebDocVersionDownloaded.
						di.DropboxFileVersion = webDocVersion.PublishedVersion;
						found = true;
						break;
					}
				}
				if (!found) {
					// A version not yet tracked is added already stamped with its published
					// version.
					AppHelper.DownloadItems.Add(new DownloadItem(webDocVersion.DocID, webDocVersion.ID, webDocVersion.PublishedVersion) { PercentDownloaded = percentComplete });
				}
			}
			catch (Exception exp) { ManageErrors.LogError(7, "Problem getting the download status for webDocVersionID " + webDocVersionID.ToString() + " ...", exp, typeof(ManageContent).Name, "UpdateDownloadStatus"); }
		}

		/// <summary>
		/// async void, so callers cannot await it or see its errors; failures are only logged here.
		/// </summary>
		public static async void CommenceDownload() {
			try {
				AppHelper.MenuPopUp.Hide();
				if (WebDocVersionIDToDownload != 0) {
					WebDocVersion wdv = GetWebDocVersion(WebDocVersionIDToDownload);
					WebDocType wdt = GetWebDoc(wdv.DocID).DocumentType;
					AppHelper.LoadingShow();
					ManageErrors.LogError(1, WebDocVersionIDToDownload.ToString(), null, typeof(ManageContent).Name, "CommenceDownload");
					bool doDownload = await OnDownloadRequestedByUserStart(wdv);
					// The download item was already saved before the connection check, so a
					// refusal here leaves a partial entry in the listing.
					if (!doDownload) {
						PopupMenuBuilder.BuildGenericOKMenu(Lang.Popup_NoInternet1, Lang.Popup_NoInternet2);
						AppHelper.MenuPopUp.Show();
						return;
					}
					if (AppHelper.MenuPopUp.IsVisible == true) AppHelper.MenuPopUp.Hide();

					StringBuilder sb = new StringBuilder();
					// The localised text holds the marker "999" where the title and type name go;
					// the parts before and after it are kept only if not blank.
					string[] popUpBits = Lang.Popup_Download_Progress2.Split(new string[] { "999" }, StringSplitOptions.None);
					if (!String.IsNullOrEmpty(popUpBits[0].Trim()))
						sb.Append(popUpBits[0].Trim() + " ");
					sb.Append(wdv.Title + " ");
					sb.Append(PublishedFiles.LocalisedWebDocTypeName(wdt, true) + " ");
					if (popUpBits.Length > 1 && !String.IsNullOrEmpty(popUpBits[1].Trim()))
						sb.Append(popUpBits[1].Trim());
					PopupMenuBuilder.BuildDownloadMenu(sb.ToString(), wdv.ID);
					AppHelper.MenuPopUp.Show();
					// Not awaited, so this method returns while the download runs;
					// OnDownloadRequestedByUserFinish hides the loading indicator when it ends.
					OnDownloadRequestedByUserFinish(wdv, AppHelper.ProgressReporter);
				}
			}
			catch (Exception exp) { ManageErrors.LogError(7, "Problem Commencing the download for WebDocVersion " + WebDocVersionIDToDownload.ToString() + " ...", exp, typeof(ManageContent).Name, "CommenceDownload"); }
		}

		//OnDownloadRequestedByUserStart --------------------------------------------------
		//called at the beginning of the download requested process.
		//returns a bool to say if the download can proceed - it needs the internet at this point.
		public static async Task<bool> OnDownloadRequestedByUserStart(WebDocVersion wdv) {
			bool doDownload = false;
			try {
				if (AppHelper.DownloadItems == null) AppHelper.DownloadItems = new List<DownloadItem>();
				// The item is added with an empty file version and saved before the download, so
				// an interrupted download shows as Partial and is later removed by
				// TrimPartiallyDownloadedDocuments.
				AppHelper.DownloadItems.Add(new DownloadItem(wdv.DocID, wdv.ID, ""));
				//update immediately - we need to track incomplete downloads persisted in file
				await Task.Run(() => WriteDownloadListing(AppHelper.DownloadItems));
				doDownload = await AppHelper.CheckInternetConnection();
			}
			catch (Exception exp) { ManageErrors.LogError(9, "Problem with the OnDownloadeRequestedByUser (internet connection?)", exp, typeof(ManageContent).Name, "OnDownloadRequestedByUserStart"); }
			return doDownload;
		}

		//OnDownloadRequestedByUserFinish ------------------------------------------------------
		//does the download itself, refreshes the search if it is the current view, then hides the loading indicator
		public static async Task OnDownloadRequestedByUserFinish(WebDocVersion wdv, IProgress<ProgressDownload> progressReporter) {
			try {
				// Runs the download on a worker thread and waits for it before refreshing the
				// search results.
				await Task.Run(() => DownloadAndUpdateWebDoc(wdv.DocID, wdv.ID, progressReporter));
				// Only an open search view is refreshed, so newly downloaded text shows up in its
				// results.
				if (AppHelper.ContextMenuViews[Default.CurrentView].Navigation.Equals("GarveVia.Layout.Search", StringComparison.CurrentCultureIgnoreCase))
					Search.DoSearch();
			}
			catch (Exception exp) { ManageErrors.LogError(9, "Problem with the OnDownloadeRequestedByUserFinish (internet connection?)", exp, typeof(ManageContent).Name, "OnDownloadRequestedByUserFinish"); }
			finally { AppHelper.LoadingHide(); }
		}

		//helper methods ---------------------------------------------

		public static string GetMonthAndYear(DateTime dt) {
			String[] months = { Lang.Month1, Lang.Month2, Lang.Month3, Lang.Month4, Lang.Month5, Lang.Month6, Lang.Month7, Lang.Month8, Lang.Month9, Lang.Month10, Lang.Month11, Lang.Month12 };
			// Month is 1..12, so subtracting 1 maps it onto the array.
			return months[dt.Month - 1] + " " + dt.Year.ToString();
		}

		/// <summary>
		/// Returns the file size in a string format appropriate for the size given
		/// </summary>
		public static string GetFileSizeString(int fileSize) {
			string sizeString = "";
			// Uses powers of 1000, not 1024, e.g. 1386510 gives "1.4mb" and 399570 gives
			// "399.6kb".
			if (fileSize < 1000) {
				sizeString = fileSize.ToString() + "" + "bytes";
			} else if (fileSize < 1000000) {
				sizeString = (Math.Round((double)fileSize / 1000, 1)).ToString() + "" + "kb";
			} else {
				sizeString = (Math.Round((double)fileSize / 1000000, 1)).ToString() + "" + "mb";
			}
			return sizeString;
		}

		public static double UpdateProgress(int webDocVersionID, double percComplete) {
			double perc = 0;
			for (int i = 0; i < AppHelper.DownloadItems.Count; i++) {
				DownloadItem di = AppHelper.DownloadItems[i];
				if (di.WebDocVersionID == webDocVersionID) {
					// The fraction 0..1 is turned into a whole percent, e.g. 0.456 gives 46, and
					// capped at 100; an untracked version returns 0 and changes nothing.
					perc = Math.Round(100 * percComplete);
					if (perc > 100) perc = 100;
					di.PercentDownloaded = perc;
					break;
				}
			}
			return perc;
		}
		public static int GetProgress(int webDocVersionID) {
			int perc = 0;
			for (int i = 0; i < AppHelper.DownloadItems.Count; i++) {
				DownloadItem di = AppHelper.DownloadItems[i];
				if (di.WebDocVersionID == webDocVersionID) {
					// The stored percent is truncated to an int; 0 when the version is not
					// tracked.
					perc = (int)di.PercentDownloaded;
					break;
				}
			}
			return perc;
		}

		//pre launch stuff ---------------------------------------------------------------
		public static async Task<bool> CreateAppRootFolder() {
			bool success = true;

			try {
				IFolder rootFolder = FileSystem.Current.LocalStorage;
				//if app root folder does not exist, create it
				if ((await rootFolder.CheckExistsAsync(AppIO.AppFolder)) == ExistenceCheckResult.NotFound) {
					IFolder folder = await rootFolder.CreateFolderAsync(AppIO.AppFolder, CreationCollisionOption.OpenIfExists);
					success = (folder != null);
				}
			}
			catch (Exception exp) { ManageErrors.LogError(9, "Problem with CreateAppRootFolder", exp, typeof(ManageContent).Name, "CreateAppRootFolder"); }
			return success;
		}

		//no web connection required to do this - the stylesheets are copied from the embedded resources.
		//they are only copied if the styles folder does not exist, or if a replacement is forced.
		public static async Task<bool> CopyStylesheets(bool forceReplace) {
			bool success = true;

			try {
				IFolder folder = await FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
				ExistenceCheckResult folderResult = await folder.CheckExistsAsync(AppIO.StylesSubFolder);
				IFolder stylesFolder = null;
				if (folderResult == ExistenceCheckResult.NotFound || forceReplace) {
					Setting stylesheetVersionSetting = ManageSettings.GetSettingValue((int)SettingName.StyleSheetVersion);
					string subFolder = stylesheetVersionSetting.SettingValue == (int)StyleSheetVersionSelection.Alternative ? PublishedFiles.PCLResourceStyleAlternativeDir : PublishedFiles.PCLResourceStyleDefaultDir;
					// ReplaceExisting empties the styles folder before copying, so files of the
					// other style set do not remain.
					stylesFolder = await folder.CreateFolderAsync(AppIO.StylesSubFolder, CreationCollisionOption.ReplaceExisting);
					List<string> res = AppIO.ListResources(subFolder);
					foreach (string embeddedResourceHandle in res) {
						string fileName = AppIO.FileNameFromEmbeddedResource(PublishedFiles.PCLResourcePrefix + subFolder, embeddedResourceHandle);
						byte[] fileContent = AppIO.ReadResourceFile(subFolder, fileName);
						success = success & await AppIO.WriteFile(AppIO.StylesSubFolder, fileName, fileContent);
					}
				}
				// Set on every call, even when nothing was copied, so views reload the
				// stylesheets.
				AppHelper.StyleSheetVersion = DateTime.Now.Ticks;
				//on uwp the default stylesheet contents are kept in memory
				if (stylesFolder != null && Device.RuntimePlatform == "UWP") {
					AppHelper.StyleSheetDefaultContents = await (await stylesFolder.GetFileAsync(PublishedFiles.StylesheetDefault)).ReadAllTextAsync();
				}
			}
			catch (Exception exp) { ManageErrors.LogError(9, "Problem with CopyStylesheets", exp, typeof(ManageContent).Name, "CopyStylesheets"); }
			return success;
		}

		//This copies the app's html resource files (welcome, about, terms and conditions) to the app's private storage.
		public static async Task<bool> CopyResourceFiles(bool isNewVersion) {
			bool success = true;

			try {
				IFolder folder = await FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
				// Pages are only copied on a new app version; otherwise the stored copies are
				// kept.
				if (isNewVersion) {
					List<string> htmlPageFiles = new List<string>() { "welcome_en.html", "welcome_fr.html", "welcome_es.html", "welcome_ar.html", "welcome_de.html", "welcome_ja.html", "about_en.html", "about_fr.html", "about_es.html", "about_ar.html", "about_de.html", "about_ja.html", "termsconditions_en.html", "termsconditions_fr.html", "termsconditions_es.html", "termsconditions_ar.html", "termsconditions_de.html", "termsconditions_ja.html" };
					foreach (string embeddedResourceHandle in htmlPageFiles) {
						string fileName = AppIO.FileNameFromEmbeddedResource(PublishedFiles.PCLResourcePrefix, embeddedResourceHandle);
						byte[] res = AppIO.ReadResourceFile(null, fileName);
						success = success & await AppIO.WriteFile(null, fileName, res);
					}
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(9, "Problem with CopyWebViews", exp, typeof(ManageContent).Name, "CopyWebViews");
				success = false;
			}
			return success;
		}

		public static async Task<bool> CopyInteractiveSVGJavascript(bool isNewVersion) {
			bool success = true;
			try {
				IFolder folder = await FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
				// The folder is created on every call, but its files are copied only on a new app
				// version.
				IFolder svgFolder = await folder.CreateFolderAsync(PublishedFiles.InteractiveSvgFolder, CreationCollisionOption.OpenIfExists);
				if (isNewVersion) {//just the javascript
					List<string> svgFiles = new List<string>() { PublishedFiles.InteractiveSvgJs1, PublishedFiles.InteractiveSvgJs2, PublishedFiles.InteractiveSvgJs3, PublishedFiles.InteractiveSvgJs4 };
					foreach (string embeddedResourceHandle in svgFiles) {
						string fileName = AppIO.FileNameFromEmbeddedResource(PublishedFiles.PCLResourcePrefix, embeddedResourceHandle);
						byte[] res = AppIO.ReadResourceFile(PublishedFiles.InteractiveSvgFolder + ".", fileName);
						success = success & await AppIO.WriteFile(PublishedFiles.InteractiveSvgFolder, fileName, res);
					}
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(9, "Problem with CopyInteractiveSVGJavascript", exp, typeof(ManageContent).Name, "CopyInteractiveSVGJavascript");
				success = false;
			}
			return success;
		}





		//NAVIGATION CODE ---------------------------
		//moves the document viewer to the previous or next page of the current web doc version
		public static void LoadPreviousPage() {
			try {
				if (AppHelper.CurrentWebDocContents != null) {
					int i = 0;
					foreach (ContentsItem ci in AppHelper.CurrentWebDocContents) {
						if (ci.ID == AppHelper.CurrentWebDocContentID) {
							break;
						}
						i++;
					}
					// Starting from the index of the current page, one back; if the current page
					// is not in the list the index ends at the count and the step lands on the
					// last page.
					i--;
					// On the first page the index goes to -1 and nothing changes.
					if (i >= 0) {
						AppHelper.CurrentWebDocContentID = AppHelper.CurrentWebDocContents[i].ID;
						DocumentViewer.ManageDocView(AppHelper.CurrentWebDocVersionID, AppHelper.CurrentWebDocContentID, false);
					}
				} else {
					ManageErrors.LogError(9, "LoadPreviousPage - the list of WebDocContents in the app is null", null, typeof(ManageContent).Name, "LoadPreviousPage");
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(9, "Problem navigating to the previous page", exp, typeof(ManageContent).Name, "LoadPreviousPage");
			}
		}
		public static void LoadNextPage() {
			try {
				if (AppHelper.CurrentWebDocContents != null) {
					int i = 0;
					foreach (ContentsItem ci in AppHelper.CurrentWebDocContents) {
						if (ci.ID == AppHelper.CurrentWebDocContentID) {
							break;
						}
						i++;
					}
					i++;
					// On the last page, or when the current id is not found, the index reaches the
					// count and nothing changes.
					if (i < AppHelper.CurrentWebDocContents.Count) {
						AppHelper.CurrentWebDocContentID = AppHelper.CurrentWebDocContents[i].ID;
						DocumentViewer.ManageDocView(AppHelper.CurrentWebDocVersionID, AppHelper.CurrentWebDocContentID, false);
					}
				} else {
					ManageErrors.LogError(9, "ManageContent - LoadPreviousPage - the list of WebDocContents in the app is null - this should not happen", null, typeof(ManageContent).Name, "LoadNextPage");
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(9, "Problem navigating to the next page", exp, typeof(ManageContent).Name, "LoadNextPage");
			}
		}

		//returns the preferred web doc version: a downloaded version in the selected language, then a downloaded
		//English version, then the selected language version, then the English version.
		public static int PreferredWebDocVersion(WebDoc wd) {
			int ret = 0;
			//keep track of the currently selected language version ID
			string selLangCode = ManageSettings.GetLanguageCode();
			int defID = 0;
			int enID = 0;
			foreach (WebDocVersion wdv in wd.DocumentVersions) {
				// With several versions in one language the last one in the list wins.
				if (wdv.Language.Equals(selLangCode, StringComparison.CurrentCultureIgnoreCase)) {
					defID = wdv.ID;
				}
				if (wdv.Language.Equals("EN", StringComparison.CurrentCultureIgnoreCase)) {
					enID = wdv.ID;
				}
			}
			bool hasWDVPreferred = false;
			bool hasWDVEN = false;
			// DownloadItems is read without a null check and must be set before this is called.
			foreach (DownloadItem di in AppHelper.DownloadItems) {
				hasWDVEN = hasWDVEN || di.WebDocVersionID == enID;
				hasWDVPreferred = hasWDVPreferred || di.WebDocVersionID == defID;
			}
			// Order of choice: downloaded selected language, downloaded English, any selected
			// language version, any English version, else 0 and an error log.
			if (hasWDVPreferred) {
				ret = defID;
			} else if (hasWDVEN) {
				ret = enID;
			} else if (defID > 0) {
				ret = defID;
			} else if (enID > 0) {
				ret = enID;
			} else {
				ManageErrors.LogError(7, "No suitable version of web doc " + wd.ID.ToString() + " is available to download.  The currently set language is " + selLangCode + ".", null, typeof(ManageContent).Name, "PreferredWebDocVersion");
			}
			return ret;
		}

		//if any blog (news) or media (training) documents of the same organisation as the standard just downloaded
		//are set to be auto downloaded, then download them all
		public static async Task<bool> AutoDownloadBlogDocuments(int relatedWebDocID, IProgress<ProgressDownload> progressReporter) {
			bool success = true;
			try {
				WebDoc wd = GetWebDoc(relatedWebDocID);
				// Only a standard triggers auto downloads; news and training docs downloaded here
				// do not start more.
				if (wd.DocumentType == WebDocType.Standard) {
					bool autoDownloadBlog = ManageSettings.GetSettingValue((int)SettingName.AutoDownloadBlog).SettingValue == (int)AutomaticBlogDocumentDownloads.Download;
					bool autoDownloadMedia = ManageSettings.GetSettingValue((int)SettingName.AutoDownloadMedia).SettingValue == (int)AutomaticMediaDocumentDownloads.Download;
					if (autoDownloadBlog || autoDownloadMedia) {
						//filter webdocs by type to give blogs that support the org
						List<WebDoc> webDocsToDownload = new List<WebDoc>();
						foreach (WebDoc thisDocToBeDownloaded in AppHelper.AllWebDocuments) {
							if (autoDownloadBlog && thisDocToBeDownloaded.DocumentType == WebDocType.News &&
								thisDocToBeDownloaded.OrganisationID == wd.OrganisationID) {
								webDocsToDownload.Add(thisDocToBeDownloaded);
							} else if (autoDownloadMedia && thisDocToBeDownloaded.DocumentType == WebDocType.Training &&
								thisDocToBeDownloaded.OrganisationID == wd.OrganisationID) {
								webDocsToDownload.Add(thisDocToBeDownloaded);
							}
						}
						if (webDocsToDownload.Count > 0) {
							foreach (WebDoc thisWebDocToDownload in webDocsToDownload) {
								int preferredWDVID = PreferredWebDocVersion(thisWebDocToDownload);
								//dont download if its downloaded already
								if (IsWebDocVersionDownloaded(preferredWDVID) != DownloadStatus.CompletlyDownloaded) {
									AppHelper.DownloadItems.Add(new DownloadItem(thisWebDocToDownload.ID, preferredWDVID, ""));
									await WriteDownloadListing(AppHelper.DownloadItems);
									success = success & await DownloadAndUpdateWebDoc(thisWebDocToDownload.ID, preferredWDVID, progressReporter);
								}
							}
						}
					}
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(7, "Problem with AutoDownloadBlogDocuments", exp, typeof(ManageContent).Name, "AutoDownloadBlogDocuments");
			}
			return success;
		}

		//filter the homeview menu view list - based on downloaded standards AND one for the default standard for this app
		public static List<RENRELIAMenuView> FilterMenuListBasedOnDownloadedStandards(List<RENRELIAMenuView> fullList) {
			List<RENRELIAMenuView> filteredList = new List<RENRELIAMenuView>();
			try {
				if (fullList != null) {
					foreach (RENRELIAMenuView mv in fullList) {
						WebDoc wd = GetWebDoc(mv.WebDocID);
						// Docs of the app's own organisation are always shown even with nothing
						// downloaded for it.
						if (IsWebDocDownloaded(wd.OrganisationID) == DownloadStatus.CompletlyDownloaded || wd.OrganisationID == PublishedFiles.RENRELIAOrganisationID) {
							filteredList.Add(mv);
						}
					}
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(7, "Problem with AutoDownloadBlogDocuments", exp, typeof(ManageContent).Name, "AutoDownloadBlogDocuments");
			}
			return filteredList;
		}

		//runs the background downloads (directory listing and documents) and uploads (feedback and errors).
		//the number of page accesses is counted so uploads are only done every few page accesses.
		public static async void ManageBackgroundUploadsAndDownloads(bool doDownloadDirectory, bool doDownloadDocuments, bool doUpload, bool showWhizzer = false) {
			try {
				// Every call counts as a page access, including calls that upload or download
				// nothing.
				NumPageAccess++;
				if (doDownloadDocuments || doDownloadDirectory)
					await ManageBackgroundDownloads(doDownloadDirectory, doDownloadDocuments, showWhizzer);
				if (doUpload)
					await ManageBackgroundUploads();
			}
			catch (Exception exp) {
				ManageErrors.LogError(6, "Problem with ManageBackgroundUploadsAndDownloads", exp, typeof(ManageContent).Name, "ManageBackgroundUploadsAndDownloads");
			}
		}

		public static async Task<bool> ManageBackgroundDownloads(bool doDownloadDirectory, bool doDownloadDocuments, bool showWhizzer) {
			bool success = false;
			bool entered = false;
			try {
				ManageErrors.IncrementNumBackgroundRuns(1);
				// The counter gates entry: only the call that takes it to 1 does the work, and only
				// that call resets it, so an overlapping call does nothing and returns false.
				entered = ManageErrors.BackgroundRuns == 1;
				if (entered) {
					BackgroundDownloadsIsRunning = true;
					if (showWhizzer)
						AppHelper.LoadingShow();
					// Skipping the directory download counts as success so the later steps still
					// run.
					success = doDownloadDirectory ? await DownloadDirectoryListing() : true;
					if (success) {
						// Versions that left the directory are dropped before updating, so no
						// download is tried for a version the listing no longer holds.
						await TrimDownloadListing();
						if (doDownloadDocuments)
							success = success & await LoadNewVersionsInBackground(AppHelper.ProgressReporter);
					}
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(6, "Problem with ManageBackgroundDownloads", exp, typeof(ManageContent).Name, "ManageBackgroundDownloads");
			}
			finally {
				if (entered) {
					ManageErrors.ResetNumBackgroundRuns();
					BackgroundDownloadsIsRunning = false;
					AppHelper.LoadingHide();
				}
			}
			return success;
		}

		public static async Task TrimDownloadListing() {
			bool changed = false;
			for (int i = 0; i < AppHelper.DownloadItems.Count; i++) {
				// GetWebDocVersion returns a blank version with ID 0 when no match exists, so ID 0
				// marks a version that has left the directory listing.
				if (GetWebDocVersion(AppHelper.DownloadItems[i].WebDocVersionID).ID == 0) {//the web doc version is no longer in the directory listing
					// The post-decrement keeps the index on the item that moved into the removed
					// slot.
					AppHelper.DownloadItems.RemoveAt(i--);
					changed = true;
				}
			}
			if (changed) await WriteDownloadListing(AppHelper.DownloadItems);
		}

		//LoadNewVersionsInBackground - updates the downloaded documents that have new versions
		public static async Task<bool> LoadNewVersionsInBackground(IProgress<ProgressDownload> progressReporter) {
			bool success = await CheckAndLoadNewDocumentVersions(AppHelper.DownloadItems, progressReporter);
			// Run even when no document changed, since a stylesheet may differ in a version
			// already stored.
			await TryUpgradeAllStyleSheets();//in case no changes detected above by directory listing for stylesheet changes
			return success;
		}

		//uploads the saved feedback and errors, at most every 10 seconds and only after a few page accesses
		public static async Task<bool> ManageBackgroundUploads() {
			bool success = false;
			bool entered = false;
			try {
				ManageErrors.IncrementNumBackgroundRuns(1);
				// Shares the same counter as the downloads, so uploads are skipped while a
				// download run holds it, and only the call that entered resets it.
				entered = ManageErrors.BackgroundRuns == 1;
				if (entered) {
					// Uploads need more than 10 seconds since the last one and more than 2 page
					// accesses; otherwise nothing is sent and the call still reports success.
					if (DateTime.Now.Subtract(LastUpload).TotalSeconds > 10 && NumPageAccess > 2) {
						success = await ManageFeedback.UploadAllSavedFeedback();
						success = success & await ManageErrors.UploadAllSavedErrors();
						// Set after both uploads whatever their result, so a failed upload waits
						// the same interval before a retry.
						LastUpload = DateTime.Now;
					} else {
						//No upload required
						success = true;
					}
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(6, "Problem with ManageBackgroundUploads", exp, typeof(ManageContent).Name, "ManageBackgroundUploads");
			}
			finally {
				if (entered) ManageErrors.ResetNumBackgroundRuns();
			}
			return success;
		}

		//returns the acronym of the organisation, taken from the image name of its standard
		public static string GetOrganisationAcronym(int orgID) {
			string acronym = "";
			try {
				if (AppHelper.AllWebDocuments != null) {
					foreach (WebDoc thisWebDoc in AppHelper.AllWebDocuments) {
						if (thisWebDoc.DocumentType == WebDocType.Standard && orgID == thisWebDoc.OrganisationID) {
							acronym = thisWebDoc.Image;
						}
					}
					//renrelia cant be found in the directory listing
					if (orgID == PublishedFiles.RENRELIAOrganisationID) acronym = PublishedFiles.RENRELIAAcronym.ToLower();
					// The acronym is the image name up to the first underscore, e.g.
					// "sphere_favicon.png" gives "sphere".
					acronym = acronym.Split('_')[0];
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(4, "Problem with GetOrganisationAcronym", exp, typeof(ManageContent).Name, "GetOrganisationAcronym");
			}
			return acronym;
		}

		//resolves a web doc version from a given stylesheet name
		public static int GetWebDocVersionFromStyleSheetName(string styleSheetName) {
			int wdv = 0;
			try {
				// Expects at least four dot-separated parts with the fourth starting "site_"; the
				// text after its underscore is matched against the start of each standard's image
				// name.
				if (!String.IsNullOrEmpty(styleSheetName) && Regex.IsMatch(styleSheetName, @"[a-zA-Z]+[.][a-zA-Z]+[.][a-zA-Z_]+[.]site_[a-z]+[.]")) {
					string orgImage = styleSheetName.ToLower().Split('.')[3].Split('_')[1];
					string selLangCode = ManageSettings.GetLanguageCode();
					foreach (WebDoc wd in AppHelper.AllWebDocuments) {
						if (wd.DocumentType == WebDocType.Standard && wd.Image.ToLower().StartsWith(orgImage)) {
							foreach (WebDocVersion nextWdv in wd.DocumentVersions) {
								if (nextWdv.Language.Equals(selLangCode, StringComparison.CurrentCultureIgnoreCase)) {
									wdv = nextWdv.ID;
									break;
								}
							}
							// Falls back to English when the standard has no version in the
							// selected language; a later matching standard overrides the result.
							if (wdv == 0) {
								foreach (WebDocVersion nextWdv in wd.DocumentVersions) {
									if (nextWdv.Language.Equals("en", StringComparison.CurrentCultureIgnoreCase)) {
										wdv = nextWdv.ID;
										break;
									}
								}
							}
						}
					}
				}

			}
			catch (Exception exp) {
				ManageErrors.LogError(4, "Problem with GetWebDocVersionFromStyleSheetName", exp, typeof(ManageContent).Name, "GetWebDocVersionFromStyleSheetName");
			}
			return wdv;
		}
		//copies the organisation's stylesheet from the downloaded web doc version folder into the styles folder
		public static async Task<bool> UpgradeStylesheet(int webDocVersionID) {
			bool success = false;
			try {
				WebDoc wd = GetWebDoc(GetWebDocVersion(webDocVersionID).DocID);
				string acronym = GetOrganisationAcronym(wd.OrganisationID);
				string wdvFolderName = webDocVersionID.ToString();
				// Passing false means a missing version folder yields null and no stylesheet is
				// copied.
				IFolder folder = await GetFolder(wdvFolderName, false);//will be null if not available
				if (folder != null) {
					string sourceStyleSubFolder = ManageSettings.GetSettingValue((int)SettingName.StyleSheetVersion).SettingValue == (int)StyleSheetVersionSelection.Alternative ? PublishedFiles.PCLResourceStyleAlternativeDir : PublishedFiles.PCLResourceStyleDefaultDir;
					// The stylesheet inside the downloaded folder sits under the chosen style
					// subfolder and is named after the organisation acronym.
					string sourceStyleFileName = sourceStyleSubFolder + "site_" + acronym + ".min.css";
					string targetStyleFileName = "site_" + acronym + ".min.css";
					if (await AppIO.FileExists(wdvFolderName, sourceStyleFileName)) {
						string fileContent = await AppIO.ReadFile(wdvFolderName, sourceStyleFileName);
						success = await AppIO.WriteFile(AppIO.StylesSubFolder, targetStyleFileName, fileContent);
						if (success) {
							// A new tick value changes the stylesheet version so views pick up the
							// replaced file.
							AppHelper.StyleSheetVersion = DateTime.Now.Ticks;
						}
					}
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(4, "Problem with UpdateDownloadedStylesheet", exp, typeof(ManageContent).Name, "UpdateDownloadedStylesheet");
			}
			return success;
		}
		//tries to upgrade the stylesheets of all completely downloaded standards
		public static async Task<bool> TryUpgradeAllStyleSheets() {
			bool atLeastOneStyleSheetUpgraded = false;
			try {
				for (int i = 0; i < AppHelper.DownloadItems.Count; i++) {
					DownloadItem di = AppHelper.DownloadItems[i];
					// Only items at exactly 100 percent are upgraded.
					if (di.PercentDownloaded == 100d) {
						WebDoc wd = GetWebDoc(di.WebDocID);
						if (wd != null && wd.DocumentType == WebDocType.Standard) {
							bool res = await UpgradeStylesheet(di.WebDocVersionID);
							atLeastOneStyleSheetUpgraded = res || atLeastOneStyleSheetUpgraded;
						}
					}
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(4, "Problem with TryUpgradeAllStyleSheets", exp, typeof(ManageContent).Name, "TryUpgradeAllStyleSheets");
			}
			return atLeastOneStyleSheetUpgraded;
		}

		public static async Task<IFolder> GetFolder(string subFolderName, bool doCreateIfNotExists) {
			IFolder subFolder = null;
			try {
				IFolder rootFolder = FileSystem.Current.LocalStorage;
				IFolder folder = await rootFolder.GetFolderAsync(AppIO.AppFolder);
				if (await folder.CheckExistsAsync(subFolderName) == ExistenceCheckResult.FolderExists) {
					subFolder = await folder.GetFolderAsync(subFolderName);
				} else {
					if (doCreateIfNotExists) {
						// ReplaceExisting is safe here only because this branch runs when the
						// folder does not exist.
						subFolder = await folder.CreateFolderAsync(subFolderName, CreationCollisionOption.ReplaceExisting);
					}
				}
			}
			catch (Exception exp) {
				ManageErrors.LogError(4, "Problem with GetFolder", exp, typeof(ManageContent).Name, "GetFolder");
			}
			return subFolder;
		}

	}
}
