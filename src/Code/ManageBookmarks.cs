/*
 * Keeps the user's bookmarks in the shared list AppHelper.BookmarkItems and mirrors every change
 * to a bookmarks file in the app folder. The list is loaded once at start (the file is created
 * empty if missing), and each add, edit or delete then rewrites the whole list.
 * ContentIsBookmarked is the common lookup: it drives the header bookmark icon, whose filled or
 * empty state is cached in a static flag so the SVG is only restyled when the state really
 * changes. Failures are logged through ManageErrors and turned into false or empty results, not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;
using GarveVia.Layout;
using PCLStorage;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace GarveVia.Code
{
  public static class ManageBookmarks
  {
    /// <summary>
    /// Whether the header icon is currently drawn filled; ToggleHeaderIcon compares against it so
    /// the SVG is edited and redrawn only on a real change, and updates it afterwards.
    /// </summary>
    public static bool BookmarkSVGStateIsSelected = false;
    /// <summary>
    /// Hex colour without the leading '#', which ToggleHeaderIcon adds, giving a fill style such as
    /// "#ffffff".
    /// </summary>
    public static string BookmarkSVGFillColour = "ffffff";

    /// <summary>
    /// Must run before the other lookups so the shared list is set; when the file is missing it
    /// creates an empty file and an empty in-memory list, otherwise it loads the file's contents.
    /// </summary>
    public static async Task CreateAndLoadBookmarksFile()
    {
      try
      {
        var folder = await FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
        var fileStatus = (await folder.CheckExistsAsync(PublishedFiles.BookmarksFileName));

        if (fileStatus == ExistenceCheckResult.NotFound)
        {
          await folder.CreateFileAsync(PublishedFiles.BookmarksFileName, CreationCollisionOption.ReplaceExisting);
          AppHelper.BookmarkItems = new List<BookmarkItem>();
        }
        else
        {
          await ReadBookmarkFile();
        }
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(4, "Problem creating the bookmarks file.", ex, typeof(ManageBookmarks).Name, "CreateAndLoadBookmarksFile");
      }
    }

    /// <summary>
    /// Linear scan over the shared list for the first item with this content ID; a null list or any
    /// exception gives false.
    /// </summary>
    public static bool ContentIsBookmarked(int webDocContentID)
    {
      bool isBookmarked = false;
      try
      {
        if (AppHelper.BookmarkItems != null)
        {
          foreach (BookmarkItem item in AppHelper.BookmarkItems)
          {
            if (item.WebDocContentID == webDocContentID)
            {
              isBookmarked = true;
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(4, "problem checking for bookmarked content.", ex, typeof(ManageBookmarks).Name, "ContentIsBookmarked");
      }
      return isBookmarked;
    }

    /// <summary>
    /// Returns the Text of the first bookmark with this content ID, or an empty string when none
    /// matches or the lookup throws.
    /// </summary>
    public static string GetBookmarkDescription(int webDocContentID)
    {
      string strBookmarkDescription = "";
      try
      {
        foreach (BookmarkItem item in AppHelper.BookmarkItems)
        {
          if (item.WebDocContentID == webDocContentID)
          {
            strBookmarkDescription = item.Text;
            break;
          }
        }
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(4, "roblem getting the bookmark content.", ex, typeof(ManageBookmarks).Name, "GetBookmarkDescription");
      }
      return strBookmarkDescription;
    }

    #region Header Bookmark Icon


    /// <summary>
    /// The icon group's fill becomes the bookmark colour or "none", and the canvas found at
    /// Header.Children[0], child 3, is invalidated so it repaints; that path depends on the
    /// header's layout order.
    /// </summary>
    public static async Task ToggleHeaderIcon(int webDocContentID)
    {
      bool isBookmarked = ContentIsBookmarked(webDocContentID);
      if (isBookmarked != BookmarkSVGStateIsSelected)
      {
        string style = isBookmarked ? "#" + BookmarkSVGFillColour : "none";
        await ManageSVG.ChangeElementStyleWrapper("bookmarksvg.svg", "g", "IconGroup", "fill", style);
        SKCanvasView headerIconBookmark = ((Layout.Default.Header.Children[0] as StackLayout).Children[3] as SKCanvasView);
        headerIconBookmark.InvalidateSurface();
        BookmarkSVGStateIsSelected = isBookmarked;
      }
    }

    #endregion Header Bookmark Icon

    #region Add Edit Bookmarks

    /// <summary>
    /// Fire-and-forget entry point for the popup menu: the popup is hidden first, and only a
    /// successful save refreshes the header icon for the currently shown content and reloads the
    /// bookmarks page.
    /// </summary>
    public static async void AddOrEditBookmarkWrapper(int webDocVersionID, int webDocContentID, string description)
    {
      AppHelper.MenuPopUp.Hide();
      bool added = await AddOrEditBookmark(webDocVersionID, webDocContentID, description);
      if (added)
      {
        await ToggleHeaderIcon(AppHelper.CurrentWebDocContentID);
        Bookmarks.LoadContent();
      }
    }

    /// <summary>
    /// Editing an existing bookmark only replaces its Text and leaves its place in the list; a new
    /// bookmark is appended and the list re-sorted. The whole list is then written, and the
    /// returned value is the result of that write, while the in-memory change stays even if the
    /// write fails.
    /// </summary>
    public static async Task<bool> AddOrEditBookmark(int webDocVersionID, int webDocContentID, string description)
    {
      bool addedSuccessfully = false;
      try
      {
        // An empty or null description is stored as "------" so every bookmark has visible text.
        if (string.IsNullOrEmpty(description))
        {
          description = "------";
        }

        if (AppHelper.BookmarkItems == null)
        {
          AppHelper.BookmarkItems = new List<BookmarkItem>();
        }

        // Content ID 0 cannot be bookmarked: a warning popup is shown and false is returned before
        // anything is changed or written.
        if (webDocContentID == 0)
        {
          PopupMenuBuilder.BuildGenericOKMenu(Lang.Warning_Bookmark1, Lang.Warning_Bookmark2);
          AppHelper.MenuPopUp.Show();
          return addedSuccessfully;
        }

        bool bookmarkExists = false;

        for (int i = 0; i < AppHelper.BookmarkItems.Count; i++)
        {
          if (webDocContentID == AppHelper.BookmarkItems[i].WebDocContentID)
          {
            bookmarkExists = true;
            AppHelper.BookmarkItems[i].Text = description;
            break;
          }
        }

        if (!bookmarkExists)
        {
          // Add a new bookmark
          WebDocVersion docVersion = ManageContent.GetWebDocVersion(webDocVersionID);
          WebDoc doc = ManageContent.GetWebDoc(docVersion.DocID);

          // The summary is the version title plus " - " and the text of the matching contents
          // entry; with no match it stays as "Title - ".
          string titleContentSummary = docVersion.Title + " - ";
          foreach (ContentsItem contentItem in AppHelper.CurrentWebDocContents)
          {
            if (webDocContentID == contentItem.ID)
            {
              titleContentSummary += contentItem.Text;
              break;
            }
          }

          AppHelper.BookmarkItems.Add(new BookmarkItem((int)doc.DocumentType, doc.ID, docVersion.ID, webDocContentID, titleContentSummary, description));
          // Sort order is document type, then WebDoc ID, then content ID; for example (type 1, doc
          // 5, content 9) comes before (type 1, doc 5, content 12). Two items whose WebDoc ID is 0
          // compare as equal.
          AppHelper.BookmarkItems.Sort(delegate (BookmarkItem x, BookmarkItem y)
          {
            if (x.WebDocID == 0 && y.WebDocID == 0)
            {
              return 0;
            }

            int docTypeResult = x.DocumentType.CompareTo(y.DocumentType);
            if (docTypeResult == 0)
            {
              // Sort by WebDoc ID
              docTypeResult = x.WebDocID.CompareTo(y.WebDocID);
              if (docTypeResult == 0)
              {
                // Sort by content ID
                docTypeResult = x.WebDocContentID.CompareTo(y.WebDocContentID);
              }
            }
            return docTypeResult;
          });
        }

        addedSuccessfully = await WriteBookmarkFile();
        if (addedSuccessfully)
        {
          // Level 1 entry recording the saved bookmark as "versionID-contentID", for example
          // "12-345".
          ManageErrors.LogError(1, webDocVersionID.ToString() + "-" + webDocContentID.ToString(), null, typeof(ManageBookmarks).Name, "AddOrEditBookmark");
        }
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(4, "Problem adding or editing the bookmarks file.", ex, typeof(ManageBookmarks).Name, "AddOrEditBookmark");
      }

      return addedSuccessfully;
    }

    #endregion Add Edit Bookmarks

    #region Delete Bookmark

    /// <summary>
    /// Blocks the calling thread on the delete task's Result until the file write finishes; the
    /// bookmarks page is reloaded only when something was removed and written.
    /// </summary>
    public static void DeleteBookmarkWrapper(int webDocContentID)
    {
      AppHelper.MenuPopUp.Hide();
      bool deletedSuccessfully = Task.Run(() => DeleteBookmark(webDocContentID)).Result;
      if (deletedSuccessfully)
      {
        Bookmarks.LoadContent();
      }
    }

    /// <summary>
    /// Deletes the bookmark for whatever content is currently shown.
    /// </summary>
    public static void DeleteBookmarkWrapper()
    {
      DeleteBookmarkWrapper(AppHelper.CurrentWebDocContentID);
    }

    /// <summary>
    /// Returns false without writing when the content is not bookmarked; otherwise removes only the
    /// first matching item and returns the result of rewriting the file.
    /// </summary>
    public static async Task<bool> DeleteBookmark(int webDocContentID)
    {
      bool deletedSuccessfully = false;
      try
      {
        // If the bookmark exists, delete it
        if (ContentIsBookmarked(webDocContentID))
        {
          for (int i = 0; i < AppHelper.BookmarkItems.Count; i++)
          {
            if (webDocContentID == AppHelper.BookmarkItems[i].WebDocContentID)
            {
              AppHelper.BookmarkItems.RemoveAt(i);
              break;
            }
          }
          deletedSuccessfully = await WriteBookmarkFile();
        }
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(4, "Problem deleting the bookmarks file.", ex, typeof(ManageBookmarks).Name, "DeleteBookmark");
      }

      return deletedSuccessfully;
    }

    #endregion Delete Bookmark

    #region File Reading and Writing

    /// <summary>
    /// Serialises the whole shared list to the bookmarks file; an exception is logged and reported
    /// as false.
    /// </summary>
    public static async Task<bool> WriteBookmarkFile()
    {
      bool success = false;
      try
      {
        success = await AppIO.WriteFile(PublishedFiles.BookmarksFileName, AppHelper.BookmarkItems);
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(4, "Problem writing the bookmarks file.", ex, typeof(ManageBookmarks).Name, "WriteBookmarkFile");
      }
      return success;
    }

    /// <summary>
    /// Replaces the shared list with the file's contents; if reading throws, the list is left as it
    /// was.
    /// </summary>
    public static async Task ReadBookmarkFile()
    {
      try
      {
        AppHelper.BookmarkItems = await AppIO.ReadFile<List<BookmarkItem>>(null, PublishedFiles.BookmarksFileName);
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(4, "Problem reading the bookmarks file.", ex, typeof(ManageBookmarks).Name, "ReadBookmarkFile");
      }
    }

    #endregion File Reading and Writing
  }
}
