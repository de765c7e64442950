using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using GarveVia;
using GarveVia.Code;
using PCLStorage;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;

namespace GarveVia.Layout
{
	public class DocumentContents : ContentView
	{
		private StackLayout sl;

		public DocumentContents(int webDocVersionID, int webDocContentID)
		{
			// The header is reset only when switching into contents from another status.
			if (AppHelper.CurrentContentStatus != ContentStatus.Contents)
			{
				//clear the header info
				AppHelper.ResetHeader(true);
				AppHelper.CurrentContentStatus = ContentStatus.Contents;
			}

			sl = new StackLayout
			{
				Spacing = 0,
				Padding = 0,
				Margin = 0,
				WidthRequest = AppHelper.ScreenWidth
			};
			var scv = new ScrollView
			{
				Style = GlobalAppStyles.AllStyles["DocumentView"],
				Content = sl
			};
			scv.IsClippedToBounds = true;
			Content = scv;

			//manage the page
			ManageView(webDocVersionID, webDocContentID);
		}

		#region Routines

		public async Task ManageView(int webDocVersionID, int webDocContentID)
		{
			try
			{
				if (AppHelper.CurrentWebDocVersionID == webDocVersionID &&
					AppHelper.CurrentWebDocContents != null)
				{
					string currentWebDocContentsFolder = AppHelper.CurrentWebDocVersionID.ToString();
					IFolder folder = await FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
					IFolder cwdsFolder = await folder.GetFolderAsync(currentWebDocContentsFolder);
					//add the navigation buttons
					var navigationButtons = BuildNavigationButtons();
					sl.Children.Add(navigationButtons);
					//add the contents
					foreach (var ci in AppHelper.CurrentWebDocContents)
					{
						var newLabel = await ManageAddMenuItem(ci);
						// An item whose label could not be built is left out, and the rest follow.
						if (newLabel == null) continue;
						if (ci.IsChapter)
						{
							sl.Children.Add(new BoxView
							{
								Style = GlobalAppStyles.AllStyles["HorizontalLine"]
							});
							// The chapter margin replaces the (5, 2, 0, 2) margin set in
							// AddMenuItem, so chapter labels have no left indent.
							newLabel.Margin = new Thickness(0, 2, 0, 2);
						}
						sl.Children.Add(newLabel);
					}
				}
				else
				{
					ManageErrors.LogError(2, "The current contents is null or relates to a different webDocVersion", null, this.GetType().Name, "ManageView");
				}
			}
			catch (Exception ex)
			{
				ManageErrors.LogError(9, "Problem getting the contents page for webDocVersion " + webDocVersionID, ex, this.GetType().Name, "ManageView");
			}
		}

		public async Task<Label> ManageAddMenuItem(ContentsItem ci)
		{
			// AddMenuItem runs on a worker thread, and it returns null if building the label
			// fails.
			return await Task.Run(() => AddMenuItem(ci));
		}

		public Label AddMenuItem(ContentsItem ci)
		{
			Label newLabel = null;
			try
			{
				var baseStyle = (ci.IsChapter) ? "DocListChapter" : "DocListItem";
				//if this is the last item we viewed, style it accordingly
				if (ci.ID == AppHelper.CurrentWebDocContentID)
				{
					baseStyle = "DocListSelected";
				}
				var tocText = ci.Text;
				// Long entries are cut to 100 characters and an ellipsis is added. For example,
				// 130 characters become 100 characters plus "...".
				if (tocText.Length > 100)
				{
					tocText = tocText.Substring(0, 100) + "...";
				}
				newLabel = new Label
				{
					Style = GlobalAppStyles.AllStyles[baseStyle],
					Text = tocText,

					WidthRequest = AppHelper.ScreenWidth - 10
				};

				newLabel.Margin = new Thickness(5, 2, 0, 2);

				TapGestureRecognizer tgr = new TapGestureRecognizer();
				tgr.Tapped += (s, e) => OnContentsDrilldown(ci.ID, s, e);

				newLabel.GestureRecognizers.Add(tgr);
			}
			catch (Exception ex)
			{
				ManageErrors.LogError(4, "Problem adding the given content item to the contents page menu " + ci.ID, ex, this.GetType().Name, "ManageView");
			}

			return newLabel;
		}

		protected StackLayout BuildNavigationButtons()
		{
			StackLayout navigationStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			//chapter back (« == &laquo;)
			var chapterBack = new Button
			{
				Text = "«",
				HorizontalOptions = LayoutOptions.Start,
				Style = GlobalAppStyles.AllStyles["DocListButton"],
			};
			navigationStack.Children.Add(chapterBack);

			//page back (‹ == &lsaquo;)
			var pageBack = new Button
			{
				Text = "‹",
				HorizontalOptions = LayoutOptions.Start,
				Style = GlobalAppStyles.AllStyles["DocListButton"],
			};
			navigationStack.Children.Add(pageBack);

			//refresh current
			navigationStack.Children.Add(new Button
			{
				Text = "↺",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Style = GlobalAppStyles.AllStyles["DocListButton"],
			});

			//page forward (› == &rsaquo;)
			navigationStack.Children.Add(new Button
			{
				Text = "›",
				HorizontalOptions = LayoutOptions.End,
				Style = GlobalAppStyles.AllStyles["DocListButton"],
			});

			//chapter forward (» == &raquo;)
			navigationStack.Children.Add(new Button
			{
				Text = "»",
				HorizontalOptions = LayoutOptions.End,
				Style = GlobalAppStyles.AllStyles["DocListButton"],
			});

			//work out what content ID we should pass to drill down
			int prevChapterID = 0;
			int prevSectionID = 0;
			int nextSectionID = 0;
			int nextChapterID = 0;
			// The IDs are worked out once, when the buttons are built, and the lambdas below
			// capture them. They do not follow later changes to the current item, but the refresh
			// button reads the current ID at click time.
			GetRelativeContentIDs(out prevChapterID, out prevSectionID, out nextSectionID, out nextChapterID);

			//hook up the buttons
			(navigationStack.Children[0] as Button).Clicked += (s, e) => OnContentsDrilldown(prevChapterID, s, e); //previous chapter
			(navigationStack.Children[1] as Button).Clicked += (s, e) => OnContentsDrilldown(prevSectionID, s, e); //previous section
			(navigationStack.Children[2] as Button).Clicked += (s, e) => OnContentsDrilldown(AppHelper.CurrentWebDocContentID, s, e); //refresh current
			(navigationStack.Children[3] as Button).Clicked += (s, e) => OnContentsDrilldown(nextSectionID, s, e); //forward one
			(navigationStack.Children[4] as Button).Clicked += (s, e) => OnContentsDrilldown(nextChapterID, s, e); //forward to the next chapter

			//disable buttons as necessary
			if (prevChapterID == 0)
			{
				(navigationStack.Children[0] as Button).BackgroundColor = GlobalAppStyles.GreyLight;
			}
			if (prevSectionID == 0)
			{
				(navigationStack.Children[1] as Button).BackgroundColor = GlobalAppStyles.GreyLight;
			}
			if (nextSectionID == 0)
			{
				(navigationStack.Children[3] as Button).BackgroundColor = GlobalAppStyles.GreyLight;
			}
			if (nextChapterID == 0)
			{
				(navigationStack.Children[4] as Button).BackgroundColor = GlobalAppStyles.GreyLight;
			}

			return navigationStack;
		}

		/// <summary>
		/// Finds the neighbours of the current item by one pass over the contents in list order.
		/// Every out value starts at 0, and 0 means "no such item", which the navigation buttons
		/// rely on. If the current ID is not in the list, the previous values end up as the last
		/// item and last chapter, and both next values stay 0.
		/// </summary>
		public static void GetRelativeContentIDs(out int prevChapterID, out int prevSectionID, out int nextSectionID, out int nextChapterID)
		{
			//get the contents list to work out relative chapter-wise and section-wise neighbors
			prevChapterID = 0;
			prevSectionID = 0;
			nextSectionID = 0;
			nextChapterID = 0;

			bool hasId = false;
			foreach (var ci in AppHelper.CurrentWebDocContents)
			{
				if (hasId == false)
				{
					hasId = (ci.ID == AppHelper.CurrentWebDocContentID);
					if (!hasId)
					{
						//current item hasn't been hit within the loop yet, so this is the most recent potential value for previous
						if (ci.IsChapter)
						{
							prevChapterID = ci.ID;
						}
						//current item hasn't been hit within the loop yet, so this is the most recent potential value for previous
						prevSectionID = ci.ID;
					}
				}
				else
				{
					//if the next value is set, then this is past the first item; a chapter ends the search
					nextSectionID = (nextSectionID == 0) ? ci.ID : nextSectionID;
					if (ci.IsChapter)
					{
						nextChapterID = ci.ID;
						// Leaving at the first chapter after the current item keeps the next
						// chapter as the nearest one. Without the return, a later chapter would
						// overwrite it.
						return;
					}
				}
			}
		}

		public static void OnContentsDrilldown(int webDocContentID, object sender, EventArgs e)
		{
			// 0 is the "no neighbour" value from GetRelativeContentIDs, so a click on a greyed
			// button does nothing.
			if (webDocContentID != 0)
			{
				AppHelper.CurrentWebDocContentID = webDocContentID;
				Default.MainContent.Content = new DocumentViewer(AppHelper.CurrentWebDocVersionID, AppHelper.CurrentWebDocContentID);
			}
		}

		#endregion
	}
}
