/*
 * Sends user feedback to an admin web endpoint, with a local file as the backlog. SaveFeedback
 * appends an item to the file, and UploadAllSavedFeedback, when online, posts every saved item and
 * rewrites the file with those that failed plus any saved meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;

namespace GarveVia.Code
{
	public static class ManageFeedback
	{
    public static string FeedbackUrl = PublishedFiles.RENRELIAAdminWebsiteURL + "/Code/LoadFeedback";

    /// <summary>
    /// Success only when the response body is exactly "1"; each success also writes a level 1 entry
    /// through ManageErrors.
    /// </summary>
    public static async Task<bool> UploadFeedback(FeedbackItem fi)
    {
      bool success = false;
      try
      {
        FormUrlEncodedContent content = FeedbackItem.BuildParamsForURL(fi);
        using (HttpClient client = new HttpClient())
        {
          HttpResponseMessage response = await client.PostAsync(FeedbackUrl, content);
          var responseString = await response.Content.ReadAsStringAsync();
          success = responseString.Equals("1");
          if (success)
          {
            ManageErrors.LogError(1, "Feedback submitted", null, typeof(ManageFeedback).Name, "UploadFeedback");
          }
        }

      }
      catch (Exception ex)
      {
        ManageErrors.LogError(9, "Problem posting the feedback content.", ex, typeof(ManageFeedback).Name, "UploadFeedback");
      }
      return success;
    }

    /// <summary>
    /// Reads the whole feedback list, appends the item and rewrites the file; a missing file starts
    /// a new list.
    /// </summary>
    public static async Task<bool> SaveFeedback(FeedbackItem fi)
    {
      bool success = false;
      try
      {
        List<FeedbackItem> feedbackList = new List<FeedbackItem>();

        feedbackList = await AppIO.ReadFile<List<FeedbackItem>>(null, PublishedFiles.FeedbackFileName);

        if (feedbackList == null)
        {
          feedbackList = new List<FeedbackItem>();
        }
        feedbackList.Add(fi);
        success = await AppIO.WriteFile(PublishedFiles.FeedbackFileName, feedbackList);
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(3, "SaveFeedback - problem saving the feedback to a file.", ex, typeof(ManageFeedback).Name, "SaveFeedback");
      }
      return success;
    }

    /// <summary>
    /// Returns false when offline, true when there is no feedback file, and otherwise true only if
    /// every upload and the final write succeed.
    /// </summary>
    public static async Task<bool> UploadAllSavedFeedback()
    {
      bool success = false;
      try
      {
        bool connectivity = await AppHelper.CheckInternetConnection();
        if (connectivity)
        {
          List<FeedbackItem> feedback = await AppIO.ReadFile<List<FeedbackItem>>(null, PublishedFiles.FeedbackFileName);
          if (feedback != null)
          {
            success = true;
            List<FeedbackItem> failed = new List<FeedbackItem>();
            foreach (FeedbackItem fi in feedback)
            {
              // Every item is sent even after a failure; only the failed ones are kept for next
              // time.
              bool uploaded = await UploadFeedback(fi);
              success = success && uploaded;
              if (!uploaded) failed.Add(fi);
            }
            // Feedback saved while the uploads ran was appended after the items read above, so
            // it is kept too.
            List<FeedbackItem> saved = await AppIO.ReadFile<List<FeedbackItem>>(null, PublishedFiles.FeedbackFileName);
            // Example: 3 items were read and uploaded, and the file now holds 5; GetRange(3, 2)
            // keeps the two new ones after the failures.
            failed.AddRange(saved.GetRange(feedback.Count, saved.Count - feedback.Count));
            bool written = await AppIO.WriteFile(PublishedFiles.FeedbackFileName, failed);
            success = success && written;
          }
          else
          {
            success = true;
          }
        }
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(3, "UploadAllSavedFeedback - problem uploading or retrieving the feedback from the file.", ex, typeof(ManageFeedback).Name, "UploadAllSavedFeedback");
      }
      return success;
    }
  }
}
