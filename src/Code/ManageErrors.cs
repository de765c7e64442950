/*
 * Records app errors and sends them to an admin web endpoint. LogError builds an AppError with its
 * text fields encoded and passes it to SaveErrors, which appends errors to an error file at most
 * once every 10 seconds and holds the rest in the TempErrors queue. UploadAllSavedErrors later
 * merges file and queue, posts each error, and writes back those that failed but carry a device
 * Guid. A separate locked counter tracks background runs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using Xamarin.Forms;


namespace GarveVia.Code
{
  public static class ManageErrors
  {
    public static string ErrorUrl = PublishedFiles.RENRELIAAdminWebsiteURL + "/Code/LoadError";
    /// <summary>
    /// Calls in these files pass plain integers from 1 to 9 as severity instead of these values.
    /// </summary>
    public enum LogLevel { App = 5, Error = 7, Critical = 10 }

    /// <summary>
    /// Errors not yet in the error file, either because the 10-second window had not passed or
    /// because a write failed.
    /// </summary>
    public static List<AppError> TempErrors = new List<AppError>();

    /// <summary>
    /// Holds at most one value, the run count, and also serves as the lock object; an empty list
    /// means zero runs.
    /// </summary>
    static List<int> NumBackgroundRuns = new List<int>(); 

    public static int BackgroundRuns
    {
      get
      {
        int backgroundRuns = 0;
        lock (NumBackgroundRuns)
        {
          if (NumBackgroundRuns != null && NumBackgroundRuns.Count > 0)
          {
            backgroundRuns = NumBackgroundRuns[0];
          }
        }
        return backgroundRuns;
      }
    }

    /// <summary>
    /// Success only when the response body is exactly "1". A failure is logged through LogError,
    /// which only saves to the file and never uploads.
    /// </summary>
    public static async Task<bool> UploadError(AppError aErr)
    {
      bool success = false;
      try
      {
        FormUrlEncodedContent content = AppError.BuildParamsForURL(aErr);
        using (HttpClient client = new HttpClient())
        {
          HttpResponseMessage response = await client.PostAsync(ErrorUrl, content);
          var responseString = await response.Content.ReadAsStringAsync();
          success = responseString.Equals("1");
        }

      }
      catch (Exception ex)
      {
        LogError(9, "Problem posting the app error content", ex, typeof(ManageErrors).Name, "UploadError");
      }
      return success;
    }

    /// <summary>
    /// With a null argument this just flushes queued errors when due. Example: an error at t=0 is
    /// written; one at t=4 is queued and true is returned; a call at t=12 reads the file, appends
    /// the queued error and the new one, and writes them together.
    /// </summary>
    public static async Task<bool> SaveErrors(AppError aErr)
    {
      bool success = false;
      try
      {
        List<AppError> errors = new List<AppError>(); // Will hold saved and temp errors

        if (aErr != null || (TempErrors != null && TempErrors.Count != 0))
        {
          // ManageContent.LastUpload is the shared timestamp for this window and is moved forward
          // before the write, so a failed write still starts a new 10-second window.
          if (DateTime.Now.Subtract(ManageContent.LastUpload).TotalSeconds > 10)
          {
            // If it has been 10 seconds since the errors were last saved, add them to the error file
            ManageContent.LastUpload = DateTime.Now;
            errors = await AppIO.ReadFile<List<AppError>>(null, PublishedFiles.ErrorFileName);
            if (errors == null)
            {
              errors = new List<AppError>();
            }
            // Snapshot of the queue taken before the write, so only these entries are removed
            // afterwards.
            List<AppError> queued = new List<AppError>(TempErrors);
            if (TempErrors != null && TempErrors.Count > 0)
            {
              errors.AddRange(queued);
            }
            if (aErr != null)
            {
              errors.Add(aErr);
            }
            success = await AppIO.WriteFile(PublishedFiles.ErrorFileName, errors);
            if (success)
            {
              // Only the queued errors that were written leave TempErrors, so a failed write, or
              // an error queued while the file was written, keeps them for the next attempt.
              TempErrors.RemoveAll(queued.Contains);
            }
            else if (aErr != null)
            {
              TempErrors.Add(aErr);
            }
          }
          else
          {
            if (aErr != null)
            {
              TempErrors.Add(aErr);
            }
            success = true;
          }
        }
      }
      catch (Exception ex)
      {
        // On an exception the error is queued so it is not lost; the nested LogError goes through
        // this same method.
        if (aErr != null) TempErrors.Add(aErr);
        LogError(9, "SaveError - problem saving the error to a file", ex, typeof(ManageErrors).Name, "SaveError");
      }
      return success;
    }

    /// <summary>
    /// Runs only when online and the error file can be read as a list. The returned value is the
    /// result of the final file write, whatever the uploads returned.
    /// </summary>
    public static async Task<bool> UploadAllSavedErrors()
    {
      bool success = false;
      try
      {
        bool connectivity = await AppHelper.CheckInternetConnection();
        if (connectivity)
        {
          List<AppError> errors = await AppIO.ReadFile<List<AppError>>(null, PublishedFiles.ErrorFileName);
          if (errors != null)
          {
            success = true;
            int numErrorsUploaded = 0;


            List<AppError> queued = new List<AppError>(TempErrors);
            if (TempErrors.Count > 0)
            {
              errors.AddRange(queued);
            }
            // After a removal, i-- followed by the i++ leaves the index on the next item, which
            // has shifted into the slot.
            for (int i = 0; i < errors.Count;)
            {
              var aErr = errors[i];
              bool uploaded = await UploadError(aErr);
              success &= uploaded;
              if (uploaded)
              {
                errors.RemoveAt(i--);
                numErrorsUploaded++;
              }
              else if (string.IsNullOrEmpty(aErr.Guid))
              {
                errors.RemoveAt(i--);
              }
              i++;
            }
            if (success)
            {
              errors.Clear();
            }
            // Temp errors merged into the list above leave the queue, so they are not saved twice;
            // errors queued during the uploads stay queued.
            TempErrors.RemoveAll(queued.Contains);
            success = await AppIO.WriteFile(PublishedFiles.ErrorFileName, errors);
          }
        }
      }
      catch (Exception ex)
      {
        LogError(9, "UploadAllSavedErrors - problem uploading or retrieving the errors from the file.", ex, typeof(ManageErrors).Name, "UploadAllSavedErrors");
      }
      return success;
    }

    /// <summary>
    /// async void, so callers continue at once and cannot observe whether the error was saved.
    /// </summary>
    public static async void LogError(int severityLevel, string description, Exception ex, string className, string methodName)
    {
      AppError ae = GetError(severityLevel, description, ex, className, methodName);
      await SaveErrors(ae);
    }

    /// <summary>
    /// The class, method, description and exception text are each encoded with
    /// StringStuff.StringToBase64Html; a null exception is recorded as "Not provided".
    /// </summary>
    public static AppError GetError( int severityLevel, string description, Exception ex, string className, string methodName)
    {
      string exceptionString = ex != null ? ex.ToString() : "Not provided";
      StringBuilder cName = StringStuff.StringToBase64Html(new StringBuilder(className));
      StringBuilder mName = StringStuff.StringToBase64Html(new StringBuilder(methodName));
      StringBuilder aDescript = StringStuff.StringToBase64Html(new StringBuilder(description));
      StringBuilder exString = StringStuff.StringToBase64Html(new StringBuilder(exceptionString));
      string guid = AppHelper.DeviceGuid;

      if (string.IsNullOrEmpty(guid))
      {
        guid = "NO_GUID";
      }
      string os = Device.RuntimePlatform;
      AppError ae = new AppError(guid, DateTime.Now, severityLevel, cName.ToString(), mName.ToString(), aDescript.ToString(), exString.ToString(), os);
      return ae;
    }

    /// <summary>
    /// The first call stores the addition as the count; later calls add to it. The lock is what
    /// keeps the update atomic, since Interlocked.Add works on a local copy.
    /// </summary>
    public static void IncrementNumBackgroundRuns(int addition)
    {
      lock (NumBackgroundRuns)
      {
        if (NumBackgroundRuns.Count == 0)
        {
          NumBackgroundRuns.Add(addition);
        }
        else
        {
          int val = NumBackgroundRuns[0];
          NumBackgroundRuns[0] = Interlocked.Add(ref val, addition);
        }
      }
    }

    /// <summary>
    /// BackgroundRuns reads 0 after this.
    /// </summary>
    public static void ResetNumBackgroundRuns()
    {
      lock (NumBackgroundRuns)
      {
        // The list is emptied in place, so every thread keeps locking the same object.
        NumBackgroundRuns.Clear();
      }
    }
  }
}
