/*
 * Builds the bookmarks page: a heading, then one swipeable row per saved bookmark read from the
 * bookmarks file, or a "none" message if there are none. The page's StackLayout is held in a
 * static field, so the static LoadContent can rebuild it in place after a change without a new
 * page instance. Tapping a row opens that bookmark in the document viewer. Swiping a row moves
 * back or forwards. The delete button hands the bookmark's content ID to a confirmation popup.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DataNirvana.DomainModel.Document;
using DataNirvana.DomainModel;
using GarveVia.Code;
using DataNirvana.AppHelper;
using System.Threading.Tasks;

namespace GarveVia.Layout
{
	public class Bookmarks:BaseView
	{

		/// <summary>
		/// Shared by CreatePage and LoadContent; LoadContent clears and refills whichever layout
		/// was created last.
		/// </summary>
		static StackLayout sl;
		private static Style sList1;
		private static Style sList2;
		private static Style sButton;
		private static Style sLine;


		public Bookmarks()
		{
		
			// LoadContent reads these style fields, and only the constructor assigns them.
			sList1 = GlobalAppStyles.GetStyle("SearchResultsItem1");
			sList2 = GlobalAppStyles.GetStyle("SearchResultsItem2");
			sButton = GlobalAppStyles.GetStyle("SearchFilterButton");
			sLine = GlobalAppStyles.GetStyle("HorizontalLine");

 			SetPage(CreatePage());
		}

		public static StackLayout CreatePage()
		{
		
			// Assigns the static field as well as returning it, so later LoadContent calls refill
			// this same layout.
			return sl = new StackLayout()
			{
				Style = GlobalAppStyles.AllStyles["PageWrapperForms"]
			};
		}

		public void SetPage(StackLayout sl)
		{


			Content = new ScrollView
			{
				Style = GlobalAppStyles.AllStyles["DocumentScrollView"],
				Content = sl
			};
	
			LoadContent();


		}



		public static void LoadContent()
		{

			try
			{

				// If LoadContent runs before any page was built, a detached layout is created so
				// the rebuild below still has a target.
				if (sl == null)
				{
					CreatePage();            
				}

				sl.Children.Clear();

			sl.Children.Add(new Label { Text = Lang.Bookmarks, Style = GlobalAppStyles.AllStyles["Heading3"] });


				// Blocks on the file read until the list is returned; a missing or empty list
				// falls into the "none" branch below.
				List<BookmarkItem> bl = Task.Run(() => AppIO.ReadFile<List<BookmarkItem>>(null, PublishedFiles.BookmarksFileName)).Result;

				var itemWidth = AppHelper.GetViewWidth(AppHelper.ButtonWidth);



				if (bl == null || bl.Count == 0)
				{

					sl.Children.Add(new Label { Style = sList2, Text = Lang.Bookmarks_None, WidthRequest = itemWidth});

				}
				else
				{

					foreach (BookmarkItem bi in bl)
					{



						sl.Children.Add(new BoxView() { Style = sLine});


						StackLayout slInner = new StackLayout() { Orientation = StackOrientation.Horizontal, Margin = new Thickness(0, 5, 0, 2) };
						SwipeableStackLayout ssl = new SwipeableStackLayout() { HorizontalOptions = LayoutOptions.Start, WidthRequest = itemWidth };
						// Each handler captures the loop's own bookmark, so every row opens and
						// deletes its own item rather than the last one.
						ssl.OnTap += (s, e) =>
						{

							OnTap(bi);

						};

						ssl.GoLeft += (s, e) =>
						{
							Default.GoBack();
						};

						ssl.GoRight += (s, e) =>
						{
							Default.GoForwards();
						};


						ssl.Children.Add(new Label { Style = sList1, WidthRequest = itemWidth, Text = bi.Title });
						ssl.Children.Add(new Label { Style = sList2, WidthRequest = itemWidth, Text = bi.Text });

						Button bdel = new Button { Style = sButton, Text = Lang.Bookmarks_Delete, HorizontalOptions = LayoutOptions.EndAndExpand };
						bdel.Clicked += (s, e) =>
						{

							// The popup reads the target through AppHelper.CurrentWebDocContentID,
							// so the ID must be set before the confirmation is built and shown.
							AppHelper.CurrentWebDocContentID = bi.WebDocContentID;
							PopupMenuBuilder.BuildBookmarkDeleteConfirmation();
							AppHelper.MenuPopUp.Show();

						};


						slInner.Children.Add(ssl);
						slInner.Children.Add(bdel);


						sl.Children.Add(slInner);


					}

				}

				sl.Children.Add(AppHelper.GetSwipeablePadding());

			}
			catch (Exception ex)
			{

				// Any failure is only logged, and the page keeps whatever rows were added before
				// the exception.
				ManageErrors.LogError(4, "Problem when loading the bookmarks", ex, typeof(Bookmarks).Name, "LoadContent");
			}



		}

		protected static void OnTap(BookmarkItem bi)
		{
			// Title, IDs and viewer come from the same bookmark; the viewer sets the current
			// version itself, so that a bookmark of another document loads that one's contents.
			AppHelper.PageTitle.Text = ManageContent.GetWebDocVersion(bi.WebDocVersionID).Title;
			AppHelper.CurrentWebDocContentID = bi.WebDocContentID;

			Default.MainContent.Content = new DocumentViewer(bi.WebDocVersionID, AppHelper.CurrentWebDocContentID);

		}
	}
}
