/*
 * Builds a search page for web documents, with a query box, a row of organisation filter icons, a
 * row of five content-type filter buttons and a list of results. A query goes to a server endpoint
 * when a connection check succeeds; otherwise it is scored against search files stored locally for
 * each downloaded document version. DoSearch gathers settings, gets a result list either way and
 * passes it to BuildSearchResults, which draws highlighted cells and hides the loading indicator.
 * The filter methods change the shared ManageSettings.SearchType and SearchOrgs values and
 * recolour the controls. They return whether anything changed so that callers can run the search
 * again. Controls and the last search are held in static fields so a new page instance can redraw
 * them. CreatePage must run before the filter methods, because they address buttonsRow and
 * buttonsRow2 children by index.
 */
using DataNirvana;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;
using GarveVia.Code;
using Newtonsoft.Json;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GarveVia.Layout
{
	public class Search : BaseView
	{
		/// <summary>
		/// Static and created once in the constructor, so the same list and its swipe handlers
		/// carry over from one page instance to the next.
		/// </summary>
		static SwipeableStackLayout searchResults = null; //list of main webdoc search results
		static StackLayout buttonsRow = new StackLayout(); //row of filter by content buttons
		static StackLayout buttonsRow2 = new StackLayout(); //row of filter by org buttons
		/// <summary>
		/// Shown when the list is empty or has just been cleared, and hidden while results are
		/// listed.
		/// </summary>
		static SwipeableStackLayout swipePadding = null;
		static double opacityOn = 1.0; //for filter button opacity
		static double opacityOff = 0.3; //for filter button opacity
		static int searchHeight = 35; //default height of search box and search button on android
		/// <summary>
		/// Replaced on every CreatePage; the static methods read the current instance's text as the
		/// query.
		/// </summary>
		static EntryExtended searchBox = null;
		static Label SearchTitle = null;

		/// <summary>
		/// Written only when BuildSearchResults renders a non-empty list, so an empty or failed
		/// search leaves the previous values in place for ReapplySearchResults.
		/// </summary>
		public static List<WebDocSearchResult> LastSearchResults = null;
		public static bool LastSearchIsOnline = true;
		public static string LastSearchToken = null;

		public Search()
		{
			// With no documents loaded, the constructor sets the flag and returns before any
			// control is created or any page content is set.
			if (AppHelper.AllWebDocuments == null || AppHelper.AllWebDocuments.Count == 0)
			{
				//something is amiss, home page has not been requested yet so we do it
				Default.ErrorEncounteredHomePageRequested = true;
				return;
			}

			// Created lazily on first use and then reused by later page instances.
			if (swipePadding == null)
			{
				swipePadding = AppHelper.GetSwipeablePadding();
			}

			if (searchResults == null)
			{
				searchResults = new SwipeableStackLayout(); //list of main webdoc search results
				// Attached only when the list is first created, so later instances do not attach
				// the swipe handlers a second time.
				searchResults.GoLeft += (s, e) => Default.GoBack();
				searchResults.GoRight += (s, e) => Default.GoForwards();
			}

			if (SearchTitle == null)
			{
				SearchTitle = new Label { Text = DataNirvana.AppHelper.Lang.Search_Results };
			}

			// Runs before CreatePage because BuildOrganisationFilterButtons reads each
			// organisation's filter state to set icon opacity.
			ManageSettings.SetDefaultSearchOrganisationSettings();

			// The page is built first so that ReapplySearchResults can fill the new search box and
			// re-sync both filter rows.
			SetPage(CreatePage());
			ReapplySearchResults();
		}

		public StackLayout CreatePage()
		{
			// The list is shared across instances, so old cells are removed here; the intro label
			// added below stands until the first results replace it.
			searchResults.Children.Clear();

			StackLayout sl = new StackLayout { Style = GlobalAppStyles.AllStyles["PageWrapperForms"], Spacing = 0 };
			StackLayout wrapper = new StackLayout
			{
				Style = GlobalAppStyles.AllStyles["SearchBarWrapper"],
				Orientation = StackOrientation.Horizontal
			};
			//add search box to form
			searchBox = new EntryExtended
			{
				Placeholder = DataNirvana.AppHelper.Lang.Search_Txt,
				Style = GlobalAppStyles.AllStyles["SearchBar"],
				WidthRequest = (AppHelper.ScreenWidth - 50),
				HeightRequest = (searchHeight - 15)
			};
			// Android uses the full searchHeight plus side margins; other platforms keep 35 - 15 =
			// 20.
			if (Device.RuntimePlatform == "Android")
			{
				searchBox.Margin = new Thickness(5, 0, 5, 0);
				searchBox.HeightRequest = searchHeight;
			}
			// Pressing the keyboard's completion key and tapping the search icon both run the same
			// DoSearch.
			searchBox.Completed += async (s, e) => await DoSearch();
			wrapper.Children.Add(searchBox);
			//add search button to form
			SKCanvasView imgSearch = new SKCanvasView
			{
				Style = GlobalAppStyles.AllStyles["SearchBarImage"],
				WidthRequest = (searchHeight),
				HeightRequest = (searchHeight)
			};
			// A setting value of exactly 1 selects the first icon; any other value selects the
			// second.
			string img = ManageSettings.GetSettingValue(Settings.GreenClockLogo).SettingValue == 1 ? "searchsvg.svg" : "searchsvg2.svg";
			ManageSVG.DrawSVGIcon(imgSearch, PublishedFiles.PCLResourceImagesDir, img);
			TapGestureRecognizer tgr3 = new TapGestureRecognizer();
			tgr3.Tapped += async (s, e) => await DoSearch();
			imgSearch.GestureRecognizers.Add(tgr3);
			wrapper.Children.Add(imgSearch);
			//finished
			sl.Children.Add(wrapper);

			sl.Children.Add(new BoxView { Style = GlobalAppStyles.AllStyles["FormLine"] });
			// The underline's index is taken while it is the last child. The focus handlers look
			// it up by this index, so inserting a child before it would make them recolour a
			// different element.
			int childIndex = sl.Children.Count - 1;

			searchBox.Focused += (s, e) => (sl.Children[childIndex] as BoxView).BackgroundColor = GlobalAppStyles.Turquoise;
			searchBox.Unfocused += (s, e) => (sl.Children[childIndex] as BoxView).BackgroundColor = GlobalAppStyles.SandDark;

			// ++ Organisation titles bar
			sl.Children.Add(new BoxView { Style = GlobalAppStyles.AllStyles["HorizontalLine"], Margin = new Thickness(0, 6, 0, 0) });
			// The organisation row comes before the content-type row; each builder also stores its
			// row in a static field for the filter methods.
			sl.Children.Add(BuildOrganisationFilterButtons());
			// -- Organisation titles bar

			sl.Children.Add(BuildContentFilterButtons());
			sl.Children.Add(new BoxView { Style = GlobalAppStyles.AllStyles["HorizontalLine"], Margin = new Thickness(0, 5, 0, 4) });

			SearchTitle.Style = GlobalAppStyles.AllStyles["Heading3"];
			SearchTitle.WidthRequest = AppHelper.ScreenWidth - 20;
			SearchTitle.Text = DataNirvana.AppHelper.Lang.Search_Results;
			sl.Children.Add(SearchTitle);
			// Shown until ClearSearchResults empties the list before the first rendered results.
			searchResults.Children.Add(new Label { Text = DataNirvana.AppHelper.Lang.Search_Intro, Style = GlobalAppStyles.AllStyles["SearchResultsIntro"] });
			sl.Children.Add(searchResults);
			sl.Children.Add(swipePadding);
			return sl;
		}

		public void SetPage(StackLayout sl)
		{
			// The whole page scrolls as one unit; the result list is not a separate scrolling
			// view.
			ScrollView scrollView = new ScrollView { Style = GlobalAppStyles.AllStyles["DocumentScrollView"], Content = sl };
			Content = scrollView;
		}

		/// <summary>
		/// Fire-and-forget: it waits 100 ms on a background task, then moves to the UI thread to
		/// focus the box, but only if the box exists and is still empty.
		/// </summary>
		public static async void FocusSearchBox()
		{
			await Task.Run(async () =>
			{
				await System.Threading.Tasks.Task.Delay(100);
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (searchBox != null && (searchBox.Text == null || searchBox.Text.Length == 0))
					{
						searchBox.Focus();
					}
				});
			});
		}

		public static async Task DoSearch()
		{
			try
			{
				// An empty query returns before the loading indicator is shown, so nothing needs
				// hiding.
				if (string.IsNullOrEmpty(searchBox.Text))
				{
					return;
				}

				// The loading indicator is hidden in BuildSearchResults' finally block, so a
				// normal search always ends up there; a failed one hides it in the catch.
				AppHelper.LoadingShow();

				// Each query is logged at Activity level before any network or file work begins.
				ManageErrors.LogError((int)ErrorLevel.Activity, "Search: " + searchBox.Text, null,
					typeof(Search).Name, "DoSearch");

				string languageCode = ManageSettings.GetLanguageCode();
				int showResources = ManageSettings.GetSettingValue(Settings.ShowResources).SettingValue;
				int showNews = ManageSettings.GetSettingValue(Settings.ShowMotivationalContent).SettingValue;
				int showTraining = ManageSettings.GetSettingValue(Settings.ShowTrainingContent).SettingValue;

				List<WebDocSearchResult> wdsrList = null;

				// The connection check decides the path, and its result travels to
				// BuildSearchResults to choose the online or offline heading.
				bool isOnline = await AppHelper.CheckInternetConnection(3);
				if (isOnline)
				{
					//hospital filter
					StringBuilder sb = new StringBuilder();
					// Builds a comma list of the keys of selected organisations (value 1). For
					// example, {5:1, 7:0, 9:1} gives "5,9", and with none selected ShowOrgList is
					// empty.
					foreach (KeyValuePair<int, int> item in ManageSettings.SearchOrgs)
					{
						if (item.Value == 1)
						{
							if (sb.Length > 0)
							{
								sb.Append(",");
							}
							sb.Append(item.Key);
						}
					}
					//call the search engine
					string url = PublishedFiles.RENRELIAWebsiteURL + "/Code/SearchWebDocHtml?searchStr=" + Uri.EscapeDataString(searchBox.Text)
						+ "&documentType=" + ManageSettings.SearchType.ToString() + "&Lang=" + languageCode
						+ "&ShowResources=" + showResources.ToString()
						+ "&ShowNews=" + showNews.ToString() + "&ShowTraining=" + showTraining.ToString() + "&ShowOrgList=" + sb.ToString();

					using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
					{
						// ResponseHeadersRead returns once the headers arrive.
						// EnsureSuccessStatusCode throws on a non-success status, which lands in
						// the catch below with the old results still on screen.
						var response = await client.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
						response.EnsureSuccessStatusCode();
						wdsrList = JsonConvert.DeserializeObject<List<WebDocSearchResult>>(await response.Content.ReadAsStringAsync());
					}
				}
				else
				{
					//DISCONNECTED
					wdsrList = await DoSearchOffline(searchBox.Text, languageCode, showResources, showNews, showTraining);
				}

				BuildSearchResults(wdsrList, isOnline);
			}
			catch (Exception ex)
			{
				ManageErrors.LogError((int)ErrorLevel.Severe, "Problem when running a search.",
					ex, typeof(Search).Name, "DoSearch");
				AppHelper.LoadingHide();
			}
		}

		/// <summary>
		// this method searches the downloaded webdocversions for a searchstring and takes 
		// into consideration the document type shown.
		/// </summary>
		public static async Task<List<WebDocSearchResult>> DoSearchOffline(string searchText, string languageCode, int showResources, int showNews, int showTraining)
		{
			// Returned empty for an empty query or when there are no download items. After an
			// exception it is returned as collected so far, unsorted.
			var topResults = new List<WebDocSearchResult>(); //viewmodel object to transfer data

			try
			{
				if (string.IsNullOrEmpty(searchText))
				{
					return topResults;
				}

				//Exact phrase
				Regex exactPhrase = new Regex("(" + Regex.Escape(searchText.ToLower()) + ")");

				//All tokens
				string stemmedString = SearchHelper.StemSearchString(searchText, "+", true, true, true).ToLower();
				// Matches the whole stemmed string as one literal sequence, lowercased.
				Regex allTokens = new Regex("(" + Regex.Escape(stemmedString) + ")");

				//Any of the tokens
				Regex anyOfTokens = new Regex("(" + Regex.Escape(stemmedString).Replace("\\ ", "|") + ")");

				// If there are no download items, nothing is scored and the sort below is skipped.
				if (AppHelper.DownloadItems != null)
				{
					foreach (var di in AppHelper.DownloadItems)
					{
						// Each downloaded version has its own search file, found by its version
						// ID; sf can be null, in which case only the document-level weight is
						// computed and no section is added.
						var sf = await AppIO.ReadFile<List<WebDocSearchResult>>(di.WebDocVersionID.ToString(), di.WebDocVersionID.ToString() + PublishedFiles.SearchFileSuffix);
						var docWeight = 0.0; //initial value for doc weight
						var wdv = ManageContent.GetWebDocVersion(di.WebDocVersionID);
						var wd = ManageContent.GetWebDoc(di.WebDocID);

						//We only want to include it if all types are searched or it is of the correct type.
						var isActive = ManageSettings.SearchType == 0;
						if (!isActive)
						{
							isActive = ManageSettings.SearchType == (int)wd.DocumentType;
						}
						isActive = isActive && ManageSettings.CheckOrganisationSearchFilterState(wd.OrganisationID);
						if (isActive)
						{
							//we gaan kycken of die dokumente in die versions of hulle sections, sy titles het 
							//'n antwoord vir die soektog
							if (exactPhrase.IsMatch(wdv.Title.ToLower()) || exactPhrase.IsMatch(wdv.Description.ToLower()))
							{
								docWeight = SearchHelper.SearchExactPhraseBonus;
							}
							else if (allTokens.IsMatch(wdv.Title.ToLower()) || allTokens.IsMatch(wdv.Description.ToLower()))
							{
								docWeight = SearchHelper.SearchAllTokensBonus;
							}
							else if (anyOfTokens.IsMatch(wdv.Title.ToLower()) || anyOfTokens.IsMatch(wdv.Description.ToLower()))
							{
								docWeight = 10;
							}

							if (sf != null)
							{
								for (int i = 0; i < sf.Count; i++)
								{
									// Each section starts from the document weight. So any section
									// of a document whose title or description matched gets a
									// weight above zero and is kept, even if its own text does not
									// match.
									var sectionWeight = docWeight;
									var sr = sf[i];
									// Deduplicated before the title is matched and shown, so a
									// repeated title is matched once.
									sr.SectionTitle = DeduplicateSectionTitle(sr.SectionTitle);
									//Eerste prioriteit is snippet soek
									if (exactPhrase.IsMatch(sr.TextSnippet.ToLower()))
									{
										sectionWeight += sr.Weight + SearchHelper.SearchExactPhraseBonus;
										if (searchText.Contains(" "))
										{
											sectionWeight = sectionWeight * 2;
										}
									}
									else if (allTokens.IsMatch(sr.TextSnippet.ToLower()))
									{
										sectionWeight += sr.Weight;
									}
									else if (anyOfTokens.IsMatch(sr.TextSnippet.ToLower()))
									{
										sectionWeight += sr.Weight;
									}

									//Tweede prioriteit is die section
									if (exactPhrase.IsMatch(sr.SectionTitle.ToLower()))
									{
										sectionWeight += SearchHelper.SearchExactPhraseBonus;
										if (searchText.Contains(" "))
										{
											sectionWeight = sectionWeight * 2;
										}
									}
									else if (allTokens.IsMatch(sr.SectionTitle.ToLower()))
									{
										sectionWeight += SearchHelper.SearchAllTokensBonus;
									}
									else if (anyOfTokens.IsMatch(sr.SectionTitle.ToLower()))
									{
										sectionWeight += 2;
									}

									// Sections that scored nothing are dropped.
									if (sectionWeight > 0)
									{
										sr.DocTitle = wdv.Title;
										sr.DocDesc = wdv.Description;
										// Overwrites the stored weight, so the comparisons below
										// and the final sort use the computed score.
										sr.Weight = (int)Math.Round(sectionWeight);
										sr.TextSnippet = SearchHelper.ExtractTextSnippet(sr.TextSnippet, searchText,
											allTokens);
										// One pass finds two things: the lowest-weight entry,
										// tracked only while the list holds more than
										// SearchResultsMaxNum, and an entry with the same
										// ContentID, where the last match wins.
										var found = int.MaxValue;
										var fixIndex = -1;
										var r = int.MaxValue;
										var fixIndexDup = -1;
										var idx = 0;
										foreach (var se in topResults)
										{
											if (topResults.Count > PublishedFiles.SearchResultsMaxNum &&
												se.Weight < found)
											{
												found = se.Weight;
												fixIndex = idx;
											}

											if (se.ContentID == sr.ContentID)
											{
												r = se.Weight;
												fixIndexDup = idx;
											}
											idx++;
										}

										// A section whose ContentID is already listed replaces
										// that entry only when it scores higher; otherwise it is
										// discarded, so each ContentID appears once.
										if (fixIndexDup > -1)
										{
											//Ryk hier uit Remove es die weight hoer is as die vorigene weight maar ook add sal nie duplicate dry
											//if die resultaat beter is
											if (r < sr.Weight)
											{
												topResults.RemoveAt(fixIndexDup);
												topResults.Add(sr);
											}
										}
										else
										{
											// found stays int.MaxValue until the list exceeds the
											// maximum. So a new entry replaces the weakest one
											// only in a full list, and appends only while the
											// count is at most the maximum, which lets the list
											// reach SearchResultsMaxNum + 1 entries.
											if (found < sr.Weight)
											{
												topResults.RemoveAt(fixIndex);
												topResults.Add(sr);
											}
											else
											{
												if (topResults.Count <= PublishedFiles.SearchResultsMaxNum)
												{
													topResults.Add(sr);
												}
											}
										}
									}
								}
							}
						}
					}
					// Sorts by weight, highest first; two zero weights compare equal.
					topResults.Sort((x, y) =>
					{
						if (x.Weight == 0 && y.Weight == 0)
						{
							return 0;
						}
						else
						{
							return y.Weight.CompareTo(x.Weight);
						}
					});
				}
			}
			catch (Exception ex)
			{
				// The query text is part of the logged message; whatever was collected before the
				// failure is still returned.
				ManageErrors.LogError((int)ErrorLevel.Severe, "Problem searching for this text OFFLINE '" + searchText + "': ",
					ex, typeof(Search).Name, "DoSearchOffline");
			}

			return topResults;
		}

		/// <summary>
		/// Collapses a title made of two equal halves around a single hyphen, e.g. "Intro - intro"
		/// becomes "Intro". Titles with no hyphen, two or more hyphens, or different halves come
		/// back unchanged and untrimmed.
		/// </summary>
		public static string DeduplicateSectionTitle(string sectionTitle)
		{
			if (!string.IsNullOrEmpty(sectionTitle) && sectionTitle.Contains("-"))
			{
				string[] arr = sectionTitle.Split(new string[]{ "-"}, StringSplitOptions.None);
				if (arr.Length == 2)
				{
					arr[0] = arr[0].Trim();
					arr[1] = arr[1].Trim();
					if (arr[0].Equals(arr[1], StringComparison.OrdinalIgnoreCase))
					{
						sectionTitle = arr[0];
					}
				}
			}
			return sectionTitle;
		}

		public static void BuildSearchResults(List<WebDocSearchResult> results, bool isOnline)
		{
			try
			{
				// Old cells are removed before drawing, so rendering the same list twice does not
				// duplicate it.
				ClearSearchResults();

				int viewWidth = AppHelper.GetViewWidth(0);
				if (isOnline)
				{
					// The heading shows which path produced the list.
					SearchTitle.Text = DataNirvana.AppHelper.Lang.Search_Online;
				}
				else
				{
					SearchTitle.Text = DataNirvana.AppHelper.Lang.Search_Offline;
				}

				// Null and empty lists both show the none-found message and bring back the
				// padding.
				if (results == null || results.Count == 0)
				{
					searchResults.Children.Add(new Label
					{
						Style = GlobalAppStyles.AllStyles["SearchResultsItem2"],
						Text = DataNirvana.AppHelper.Lang.Search_None,//"No search results found",
						WidthRequest = viewWidth,
						HorizontalTextAlignment = GlobalAppStyles.TextAligned
					});
					swipePadding.IsVisible = true;
				}
				else
				{
					swipePadding.IsVisible = false;
					foreach (var wdsr in results)
					{
						SwipeableStackLayout cell = new SwipeableStackLayout { Spacing = 1 };

						//match highlights from search
						FormattedString formattedString = new FormattedString();
						// The highlight works on the document title and snippet together, so a
						// match in the title is highlighted too.
						string resultText = wdsr.DocTitle + ": \"" + wdsr.TextSnippet + "\"";
						// Splitting the lowercased text on the lowercased query gives one piece
						// per gap between matches. Each gap gets a highlighted span of the query
						// as typed; the pieces are shown from the text as written.
						int pos = 0;
						// Splitting on the lowercased query yields one more piece than there are
						// matches.
						string[] arrStr = resultText.ToLower().Split(new string[]{ searchBox.Text.ToLower()}, StringSplitOptions.None);

						// No match, so the text goes in as a single plain span.
						if (arrStr.Length == 1)
						{
							formattedString.Spans.Add(new Span { Text = resultText });
						}
						else
						{
							// For resultText `Hand: "wash hands"` and query "hand", the pieces are
							// "", `: "wash ` and `s"`. pos moves 0, 4, 16, so the original text is
							// sliced at those offsets with a highlighted "hand" between the
							// pieces.
							for (int i = 0; i < arrStr.Length; i++)
							{
								string str = resultText.Substring(pos, arrStr[i].Length);
								pos += str.Length + searchBox.Text.Length;
								formattedString.Spans.Add(new Span { Text = str });
								if (i < (arrStr.Length - 1))
								{
									formattedString.Spans.Add(new Span
									{
										Text = searchBox.Text,
										ForegroundColor = GlobalAppStyles.Aubergine,
										FontAttributes = FontAttributes.Bold,
										FontSize = GlobalAppStyles.SearchResultFontSize
									});//Bold and aubergine
								}
							}
						}

						//black
						if (ManageContent.IsWebDocVersionDownloaded(wdsr.VersionID) == DownloadStatus.CompletlyDownloaded)
						{
							// For a completely downloaded version, the title label uses the first
							// item style and a tap opens that content in DocumentViewer.
							cell.Children.Add(new Label { Style = GlobalAppStyles.AllStyles["SearchResultsItem1"], Text = wdsr.SectionTitle, WidthRequest = viewWidth });
							cell.Children.Add(new Label
							{
								Style = GlobalAppStyles.AllStyles["SearchResultsItem2"],
								FormattedText = formattedString,
								WidthRequest = viewWidth
							});
							cell.Children.Add(new BoxView { Style = GlobalAppStyles.AllStyles["HorizontalLine"], Margin = new Thickness(0, 2, 0, 0) });

							// The handler reads wdsr, and C# foreach gives each iteration its own
							// variable, so each cell opens its own result.
							cell.OnTap += (s, e) => { OnSearchItemTap(wdsr.VersionID, wdsr.ContentID); };
							cell.GoLeft += (s, e) => Default.GoBack();
							cell.GoRight += (s, e) => Default.GoForwards();
						}
						//grey
						else
						{
							// For a version not fully downloaded, both labels use the plain item
							// style and a tap goes to DocumentList.DoDrillDown for that document
							// and version.
							cell.Children.Add(new Label
							{
								Style = GlobalAppStyles.AllStyles["SearchResultsItem2"],
								Text = wdsr.SectionTitle,
								WidthRequest = viewWidth
							});
							cell.Children.Add(new Label
							{
								Style = GlobalAppStyles.AllStyles["SearchResultsItem2"],
								FormattedText = formattedString,
								WidthRequest = viewWidth
							});

							cell.OnTap += (s, e) => { DocumentList.DoDrillDown(wdsr.DocID, wdsr.VersionID); };
							cell.GoLeft += (s, e) => Default.GoBack();
							cell.GoRight += (s, e) => Default.GoForwards();

							cell.Children.Add(new BoxView { Style = GlobalAppStyles.AllStyles["HorizontalLine"], Margin = new Thickness(0, 2, 0, 0) });
						}

						searchResults.Children.Add(cell);
					}
					// The token stored is the box's text at render time, which
					// ReapplySearchResults writes back into the new page's box.
					LastSearchToken = searchBox.Text;
					LastSearchResults = results;
					LastSearchIsOnline = isOnline;
				}
			}
			catch (Exception ex)
			{
				ManageErrors.LogError((int)ErrorLevel.Severe, "Problem with BuildSearchResults.",
					ex, typeof(Search).Name, "BuildSearchResults");
			}
			finally
			{
				// Runs on every exit, including early ones, so each DoSearch that reaches this
				// method has its indicator hidden here.
				AppHelper.LoadingHide();
			}
		}

		public static void ClearSearchResults()
		{
			// The padding is switched back on only when there was something to clear.
			if (searchResults.Children != null && searchResults.Children.Count > 0)
			{
				searchResults.Children.Clear();
				swipePadding.IsVisible = true;
			}
		}

		protected StackLayout BuildContentFilterButtons()
		{
			// Fits five buttons in the screen width less 20. With width 540, buttonWidth 95 and no
			// margin, the free space is 45, giving a gap of 45 / 4 = 11 (integer division, at most
			// 30). With width 400 the space is -95, so each button shrinks by 95 / 5 = 19 to 76.
			int buttonWidth = AppHelper.ButtonWidth; //default button width 95
			int iMargin = Device.RuntimePlatform == Device.iOS ? 2 : 0;
			int padding = AppHelper.ScreenWidth - 20 - (buttonWidth * 5) - (iMargin * 4);
			int mLeft = 0;
			if (padding > 0)
			{
				mLeft = (int)System.Math.Floor((double)(padding / 4));
				if (mLeft > 30)
				{
					mLeft = 30;
				}
			}
			else
			{
				buttonWidth = (int)System.Math.Floor((double)(buttonWidth + (padding / 5)));
			}

			buttonsRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = iMargin, Padding = 0, Margin = new Thickness(0, 5, 0, 0) };
			// Font size follows the free space: 7 if it is negative, 10 if under 20, else 12.
			// Android is then capped at 9.
			int fontLevel = 12;
			if (padding < 0)
			{
				fontLevel = 7;
			}
			else if (padding < 20)
			{
				fontLevel = 10;
			}
			if (Device.RuntimePlatform == Device.Android)
			{
				if (fontLevel > 9)
				{
					fontLevel = 9;
				}
			}
			// Button order matters: index 0 All, 1 Standards, 2 Resources, 3 News, 4 Learning. The
			// index is the SearchType value that ApplyFilter sets and compares.
			buttonsRow.Children.Add(new Button
			{
				Style = GlobalAppStyles.AllStyles["SearchFilterButton"],
				Text = DataNirvana.AppHelper.Lang.Search_All,//"ALL",
				HorizontalOptions = LayoutOptions.Start,
				WidthRequest = buttonWidth,
				FontSize = fontLevel,
				Margin = new Thickness(0, 0, mLeft, 0)
			});
			buttonsRow.Children.Add(new Button
			{
				Style = GlobalAppStyles.AllStyles["SearchFilterButton"],
				Text = DataNirvana.AppHelper.Lang.Txt_Standards,//"Standards",
				HorizontalOptions = LayoutOptions.Start,
				WidthRequest = buttonWidth,
				FontSize = fontLevel,
				Margin = new Thickness(0, 0, mLeft, 0)
			});
			buttonsRow.Children.Add(new Button
			{
				Style = GlobalAppStyles.AllStyles["SearchFilterButton"],
				Text = DataNirvana.AppHelper.Lang.Txt_Resources2,//"Resources",
				HorizontalOptions = LayoutOptions.Start,
				WidthRequest = buttonWidth,
				FontSize = fontLevel,
				Margin = new Thickness(0, 0, mLeft, 0)
			});
			buttonsRow.Children.Add(new Button
			{
				Style = GlobalAppStyles.AllStyles["SearchFilterButton"],
				Text = DataNirvana.AppHelper.Lang.Txt_News2,//"News",
				HorizontalOptions = LayoutOptions.Start,
				WidthRequest = buttonWidth,
				FontSize = fontLevel,
				Margin = new Thickness(0, 0, mLeft, 0)
			});
			buttonsRow.Children.Add(new Button
			{
				Style = GlobalAppStyles.AllStyles["SearchFilterButton"],
				Text = DataNirvana.AppHelper.Lang.Txt_Training2,//"Learning",
				HorizontalOptions = LayoutOptions.Start,
				WidthRequest = buttonWidth,
				FontSize = fontLevel,
				Margin = new Thickness(0, 0, 0, 0)
			});

			(buttonsRow.Children[0] as Button).Clicked += async (s, e) =>
			{
				// All also switches every organisation back on, and searches again if either
				// filter changed.
				bool orgChangesDetected = ApplyOrgFilter(0, true);
				bool filterChangesDetected = ApplyFilter(0);
				if (orgChangesDetected || filterChangesDetected) { await DoSearch(); }
			};
			(buttonsRow.Children[1] as Button).Clicked += async (s, e) => { if (ApplyFilter(1)) { await DoSearch(); } };
			(buttonsRow.Children[2] as Button).Clicked += async (s, e) => { if (ApplyFilter(2)) { await DoSearch(); } };
			(buttonsRow.Children[3] as Button).Clicked += async (s, e) => { if (ApplyFilter(3)) { await DoSearch(); } };
			(buttonsRow.Children[4] as Button).Clicked += async (s, e) => { if (ApplyFilter(4)) { await DoSearch(); } };

			// Content types switched off in settings start greyed. ApplyFilter keeps them grey and
			// will not select them.
			if (ManageSettings.GetSettingValue(Settings.ShowResources).SettingValue == 0)
			{
				(buttonsRow.Children[2] as Button).BackgroundColor = GlobalAppStyles.GreyLight;
			}
			if (ManageSettings.GetSettingValue(Settings.ShowMotivationalContent).SettingValue == 0)
			{
				(buttonsRow.Children[3] as Button).BackgroundColor = GlobalAppStyles.GreyLight;
			}
			if (ManageSettings.GetSettingValue(Settings.ShowTrainingContent).SettingValue == 0)
			{
				(buttonsRow.Children[4] as Button).BackgroundColor = GlobalAppStyles.GreyLight;
			}
			return buttonsRow;
		}

		protected StackLayout BuildOrganisationFilterButtons()
		{
			// Icon size and gap are set so that every organisation icon fits after the 75-wide
			// label.
			int iMargin = Device.RuntimePlatform == Device.iOS ? 2 : 0;
			int reqWidth = 75;

			buttonsRow2 = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = iMargin, Padding = 0, Margin = new Thickness(0, 5, 0, 0) };

			// Counts organisation documents, because the count is used as an integer divisor in
			// the spacing formula, so at least one must exist.
			int targetChildCounter = 0;
			foreach (var wd in AppHelper.AllWebDocuments)
			{
				if (wd.DocumentType == WebDocType.Organisation)
				{
					targetChildCounter += 1;
				}
			}
			int buttonWidth = 40;
			// For example, width 400, six organisations and no margin give (400 - 20 - 240 - 75) /
			// 6 = 10. A negative result shrinks each icon by its size plus 2 and fixes the gap at
			// 2.
			int mLeft = (int)System.Math.Floor((double)((AppHelper.ScreenWidth - 20 - (buttonWidth * targetChildCounter) - (iMargin * (targetChildCounter - 1)) - reqWidth) / targetChildCounter));
			if (mLeft > 50)
			{
				mLeft = 50;
			}
			else if (mLeft < 0)
			{
				buttonWidth = buttonWidth + mLeft - 2;
				mLeft = 2;
			}

			Label filterLabel = new Label
			{
				Text = DataNirvana.AppHelper.Lang.Search_Filters,
				WidthRequest = reqWidth,
				TextColor = GlobalAppStyles.ColourAccent3,
				Margin = new Thickness(0, 0, 0, 0),
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = ManageSettings.GetSettingValue(Settings.CaptionFontLevel).SettingValue
			};

			// The label is child 0, which is why ApplyOrgFilter addresses an organisation's icon
			// at its index plus one.
			buttonsRow2.Children.Add(filterLabel);

			foreach (var wd in AppHelper.AllWebDocuments)
			{
				if (wd.DocumentType == WebDocType.Organisation)
				{
					SKCanvasView sKCanvasView = new SKCanvasView
					{
						Style = GlobalAppStyles.AllStyles["SearchBarImage2"],//grey
						WidthRequest = (buttonWidth),
						HeightRequest = (buttonWidth)
					};
					new ManageImages().LoadImageFromResource(sKCanvasView, PublishedFiles.PCLResourceImagesDir, wd.Image2);
					sKCanvasView.Margin = new Thickness(mLeft, 0, 0, 0);
					TapGestureRecognizer tgr = new TapGestureRecognizer();
					// The return value is not used here; for a non-zero ID, ApplyOrgFilter starts
					// its own search.
					tgr.Tapped += (s, e) => ApplyOrgFilter(wd.OrganisationID, true);
					sKCanvasView.GestureRecognizers.Add(tgr);
					// Dimmed icons mark organisations currently excluded from the search.
					sKCanvasView.Opacity = ManageSettings.CheckOrganisationSearchFilterState(wd.OrganisationID) ? opacityOn : opacityOff;
					buttonsRow2.Children.Add(sKCanvasView);
				}
			}
			return buttonsRow2;
		}

		public static bool ApplyFilter(int filterToApply)
		{
			bool changesDetected = false;//assume no changes
			try
			{
				Color colourAccent1 = GlobalAppStyles.GreyDark;
				Color colourAccent2 = GlobalAppStyles.Sand1;
				Color colourGrey1 = GlobalAppStyles.GreyDark;
				Color colourGrey3 = GlobalAppStyles.GreyLight;

				// Kept to tell whether this call changed the search type, which is all the return
				// value reports.
				int storeSearch = ManageSettings.SearchType;

				Setting r = ManageSettings.GetSettingValue(Settings.ShowResources);
				Setting r2 = ManageSettings.GetSettingValue(Settings.ShowMotivationalContent);
				Setting r3 = ManageSettings.GetSettingValue(Settings.ShowTrainingContent);

				//Resources(2), News(3) and Learning(4) filters will not be set if the Setting = 0
				if (filterToApply == 2 && r.SettingValue == 1)
				{
					ManageSettings.SearchType = filterToApply;
				}
				else if (filterToApply == 3 && r2.SettingValue == 1)
				{

					ManageSettings.SearchType = filterToApply;
				}
				else if (filterToApply == 4 && r3.SettingValue == 1)
				{
					ManageSettings.SearchType = filterToApply;
				}
				else
				{
					ManageSettings.SearchType = filterToApply;
				}
				//reset to 0 if any "on" filters(2,3,4) is already 0
				if ((filterToApply == 2 && r.SettingValue == 0) || (filterToApply == 3 && r2.SettingValue == 0) || (filterToApply == 4 && r3.SettingValue == 0))
				{
					ManageSettings.SearchType = 0;
				}

				// With one type selected, only its button is highlighted; with 0, all five are
				// highlighted. Both text colours are GreyDark, so only the backgrounds differ.
				if (ManageSettings.SearchType != 0)
				{
					for (int i = 0; i < 5; i++)
					{
						(buttonsRow.Children[i] as Button).BackgroundColor = ManageSettings.SearchType == i ? colourAccent2 : colourGrey3;
						(buttonsRow.Children[i] as Button).TextColor = ManageSettings.SearchType == i ? colourAccent1 : colourGrey1;
					}
				}
				else
				{
					for (int i = 0; i < 5; i++)
					{
						(buttonsRow.Children[i] as Button).BackgroundColor = colourAccent2;
						(buttonsRow.Children[i] as Button).TextColor = colourAccent1;
					}
				}
				// Applied last, so content types that are switched off in settings stay grey
				// whatever was selected.
				if (r.SettingValue == 0)
				{	//(In each case, "Turn off" the buttons only if setting says so)
					(buttonsRow.Children[2] as Button).BackgroundColor = colourGrey3;
					(buttonsRow.Children[2] as Button).TextColor = colourGrey1;
				}
				if (r2.SettingValue == 0)
				{
					(buttonsRow.Children[3] as Button).BackgroundColor = colourGrey3;
					(buttonsRow.Children[3] as Button).TextColor = colourGrey1;
				}
				if (r3.SettingValue == 0)
				{
					(buttonsRow.Children[4] as Button).BackgroundColor = colourGrey3;
					(buttonsRow.Children[4] as Button).TextColor = colourGrey1;
				}

				// Only a change of SearchType counts; recolouring alone returns false. So
				// ReapplySearchResults calling this with the current type reports no change unless
				// the type was reset to 0.
				changesDetected = storeSearch != ManageSettings.SearchType;
			}
			catch (Exception ex)
			{
				ManageErrors.LogError((int)ErrorLevel.Severe, "Problem with ApplyFilter: " + filterToApply.ToString(),
					ex, typeof(Search).Name, "ApplyFilter");
			}
			return changesDetected;
		}

		public static bool ApplyOrgFilter(int orgID, bool doToggle)
		{
			bool changesDetected = false;//assume no changes
			try
			{
				// ID 0 means all organisations. With doToggle, every one is switched on and a
				// change is reported if any was off; without it, the icons are only repainted from
				// the stored state.
				if (orgID == 0) //turn all on
				{
					for (var i = 0; i < ManageSettings.SearchOrgs.Count; i++)
					{
						if (doToggle)
						{
							if (ManageSettings.SearchOrgs[i].Value == 0)
							{
								changesDetected = true;
							}
							ManageSettings.SearchOrgs[i] = new KeyValuePair<int, int>(ManageSettings.SearchOrgs[i].Key, 1);
						}
						double opacity = ManageSettings.SearchOrgs[i].Value == 1 ? opacityOn : opacityOff;
						(buttonsRow2.Children[i + 1] as SKCanvasView).Opacity = opacity;
					}
				}
				else
				{
					var currentState = ManageSettings.CheckOrganisationSearchFilterState(orgID) ? 1 : 0;
					var isOn = ManageSettings.CheckIfAnyOrganisationSearchFiltering();

					// Tapping an organisation that is off, or on while the any-filtering check is
					// false, selects that organisation alone and switches all others off.
					if ((currentState == 1 && !isOn) || currentState == 0)
					{
						for (var i = 0; i < ManageSettings.SearchOrgs.Count; i++)
						{
							var key = ManageSettings.SearchOrgs[i].Key;
							var savedValue = key == orgID ? 1 : 0;
							double opacity = savedValue == 1 ? opacityOn : opacityOff;

							ManageSettings.SetOrganisationSearchFilterState(key, savedValue);
							(buttonsRow2.Children[ManageSettings.IndexOfOrganisationSearchFilter(key) + 1] as SKCanvasView).Opacity = opacity;
						}
						changesDetected = true;
					}
					else if (currentState == 1)
					{
						//turn All on
						if (isOn)
						{
							// Tapping an organisation that is already on while the any-filtering
							// check is true switches every organisation back on.
							for (var i = 0; i < ManageSettings.SearchOrgs.Count; i++)
							{
								var key = ManageSettings.SearchOrgs[i].Key;

								ManageSettings.SetOrganisationSearchFilterState(key, 1);
								(buttonsRow2.Children[ManageSettings.IndexOfOrganisationSearchFilter(key) + 1] as SKCanvasView).Opacity = opacityOn;
							}
							changesDetected = true;
						}
					}
					// For any non-zero ID, a search is started without awaiting it, whether or not
					// anything changed; for ID 0 the caller decides.
					DoSearch();
				}
			}
			catch (Exception ex)
			{
				ManageErrors.LogError((int)ErrorLevel.Severe, "Problem with ApplyOrgFilter for orgID: " + orgID.ToString(),
					ex, typeof(Search).Name, "ApplyOrgFilter");
			}
			return changesDetected;
		}

		protected static void OnSearchItemTap(int versionID, int contentID)
		{
			// The page title is taken from the version, and the viewer opens at the tapped
			// content.
			AppHelper.PageTitle.Text = ManageContent.GetWebDocVersion(versionID).Title;
			Default.MainContent.Content = new DocumentViewer(versionID, contentID);
		}

		/// <summary>
		/// Fire-and-forget: it redraws the last search without querying, then searches again only
		/// if the connection state or a filter has changed since.
		/// </summary>
		public static async void ReapplySearchResults()
		{
			bool onlineStateChanged = false;
			if (!string.IsNullOrEmpty(LastSearchToken) && LastSearchResults != null)
			{
				searchBox.Text = LastSearchToken;
				// Redraws from the stored list; the stored values are reassigned to themselves.
				BuildSearchResults(LastSearchResults, LastSearchIsOnline);
				SearchTitle.Text = LastSearchIsOnline ? DataNirvana.AppHelper.Lang.Search_Online : DataNirvana.AppHelper.Lang.Search_Offline;
				bool wasOnline = LastSearchIsOnline;
				// The connection is checked again because a list built online should be replaced
				// when the device is now offline, and the other way round.
				bool isOnline = await AppHelper.CheckInternetConnection(5);

				onlineStateChanged = wasOnline != isOnline;
			}
			// Passing false only repaints the icons, so this returns false; the content filter can
			// still report a change if its type is reset to 0.
			var changesDetectedOrgFilter = ApplyOrgFilter(0, false);
			var changesDetectedFilter = ApplyFilter(ManageSettings.SearchType);
			if (onlineStateChanged || changesDetectedOrgFilter || changesDetectedFilter)
			{
				await DoSearch();
			}
		}
	}
}
