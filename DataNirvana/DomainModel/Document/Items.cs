/*
 * Plain data carriers for documents: contents entries, cross-references, search hits, bookmarks,
 * downloads, download progress and feedback. Only FeedbackItem has behaviour: it turns itself into
 * form-encoded fields for an HTTP post, in the same way as AppError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;

namespace DataNirvana.DomainModel.Document
{
    /// <summary>
    /// An entry of a version's contents list: a chapter or a section.
    /// </summary>
    public class ContentsItem
    {
        public int ID { get; set; }
        public bool IsChapter { get; set; }
        /// <summary>
        /// Starts as an empty string, so a reader that never sets it still gets no null text.
        /// </summary>
        public string Text { get; set; } = "";
        public bool ContainsInteractiveSVG { get; set; }
    }

    /// <summary>
    /// A see-also link from a section to a section of another version.
    /// </summary>
    public class WebDocTagXRef
    {
        /// <summary>
        /// The section this link starts from; the three properties below name the target version,
        /// its section and that section's title.
        /// </summary>
        public int DocContentID1 { get; set; }
        public int DocVersionID2 { get; set; }
        public int DocContentID2 { get; set; }
        public string DocContentTitle2 { get; set; }
    }

    public class WebDocSearchResult
    {
        public int DocID { get; set; }
        public int VersionID { get; set; }
        public int ContentID { get; set; }
        public string DocTitle { get; set; }
        public string DocDesc { get; set; }
        public string SectionTitle { get; set; }
        public string TextSnippet { get; set; }
        public int Weight { get; set; }
    }

    public class BookmarkItem
    {
        public BookmarkItem(int documentType, int webDocID, int webDocVersionID, int webDocContentID, string title, string text)
        {
            DocumentType = documentType;
            WebDocID = webDocID;
            WebDocVersionID = webDocVersionID;
            WebDocContentID = webDocContentID;
            Title = title;
            Text = text;
        }

        /// <summary>
        /// A plain int, not the WebDocType enum, so any number is accepted here.
        /// </summary>
        public int DocumentType { get; set; }
        public int WebDocID { get; set; }
        public int WebDocVersionID { get; set; }
        public int WebDocContentID { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A version kept on the device. An empty DropboxFileVersion marks an unfinished download.
    /// </summary>
    public class DownloadItem
    {
        public DownloadItem(int webDocID, int webDocVersionID, string dropboxFileVersion)
        {
            WebDocID = webDocID;
            WebDocVersionID = webDocVersionID;
            DropboxFileVersion = dropboxFileVersion;
        }

        public int WebDocID { get; set; }
        public int WebDocVersionID { get; set; }
        public string DropboxFileVersion { get; set; }
        /// <summary>
        /// The constructor leaves this at 0, so a new item reports nothing downloaded until it is
        /// set.
        /// </summary>
        public double PercentDownloaded { get; set; }
    }

    public class ProgressDownload
    {
        public ProgressDownload(int webDocVersionID)
        {
            WebDocVersionID = webDocVersionID;
        }

        /// <summary>
        /// Fixed at construction, so one object tracks one version; only the completed fraction
        /// changes afterwards.
        /// </summary>
        public int WebDocVersionID { get; }

        /// <summary>
        /// From 0 to 1.
        /// </summary>
        public double PercentComplete { get; set; }
    }

    public class FeedbackItem
    {
        /// <summary>
        /// Takes every field at once; DateUtc is stored as given, with no conversion to UTC here.
        /// </summary>
        public FeedbackItem(string deviceGuid, int feedbackType, string email, string subject, string description, DateTime dateUtc)
        {
            DeviceGuid = deviceGuid;
            FeedbackType = feedbackType;
            Email = email;
            Subject = subject;
            Description = description;
            DateUtc = dateUtc;
        }

        public string DeviceGuid { get; set; }
        public int FeedbackType { get; set; }
        public string Email { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public DateTime DateUtc { get; set; }

        /// <summary>
        /// The type number and the date are written with the invariant culture, and the date uses
        /// the round-trip "o" format, which ends in Z when DateUtc's Kind is Utc. The other four
        /// strings go as they are, under the keys shown.
        /// </summary>
        public static FormUrlEncodedContent BuildParamsForURL(FeedbackItem item)
        {
            return new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "DeviceGuid", item.DeviceGuid },
                { "FeedbackType", item.FeedbackType.ToString(CultureInfo.InvariantCulture) },
                { "Email", item.Email },
                { "Subject", item.Subject },
                { "Description", item.Description },
                { "DateUtc", item.DateUtc.ToString("o", CultureInfo.InvariantCulture) }
            });
        }
    }
}
