using System;

namespace DataNirvana.DomainModel.Document
{
    /// <summary>
    /// One language version of a document, as published in a zip file.
    /// </summary>
    public class WebDocVersion
    {
        public WebDocVersion()
        {
        }

        public WebDocVersion(int id, int docID, int versionNumber, string title, string description, string externalLink, string language, DateTime publishedDate, DateTime createdDate, DateTime updateDate)
        {
            ID = id;
            DocID = docID;
            Title = title;
            Description = description;
            ExternalLink = externalLink;
            Language = language;
            UpdateDate = updateDate;
        }

        public int ID { get; set; }
        public int DocID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Language { get; set; }
        public string ExternalLink { get; set; }
        public DateTime UpdateDate { get; set; }

        /// <summary>
        /// The zip file's URL, its number of files, its size in bytes, and a stamp that changes
        /// whenever its content changes.
        /// </summary>
        public string PublishedURL { get; set; }
        public int PublishedCount { get; set; }
        public int PublishedSize { get; set; }
        public string PublishedVersion { get; set; }
    }
}
