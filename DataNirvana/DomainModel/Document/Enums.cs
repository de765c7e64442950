namespace DataNirvana.DomainModel.Document
{
    /// <summary>
    /// The numbers are the ones the search filters and the content website use.
    /// </summary>
    public enum WebDocType
    {
        Standard = 1,
        Resource = 2,
        News = 3,
        Training = 4,
        Survey = 5,
        Organisation = 6,
        ElectionInfo = 7
    }

    public enum DownloadStatus
    {
        NotLocallyStored,
        Partial,
        CompletlyDownloaded
    }

    public enum ContentStatus
    {
        HasContent,
        InView,
        HomeOrWelcome,
        Document,
        Contents,
        NoDocAccess,
        Mock
    }

    /// <summary>
    /// Severities of the popup builders' failures, between ErrorTypes' warnings and exceptions.
    /// </summary>
    public static class LogItemCategory
    {
        public const int AppErrorPart = 6;
        public const int AppErrorSevere = 8;
    }
}
