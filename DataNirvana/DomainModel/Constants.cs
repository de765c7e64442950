namespace DataNirvana.DomainModel
{
    // The severities passed to ManageErrors.LogError run from 1 (usage tracking) to 10 (critical).

    public static class NotificationLevel
    {
        public const int Minor = 2;
        public const int Standard = 5;
        public const int Error = 8;
    }

    public static class ErrorTypes
    {
        public const int Milestone = 1;
        public const int Information = 2;
        public const int Warning = 5;
        public const int Error = 7;
        public const int Exception = 8;
        public const int Failure = 9;
    }

    public enum ErrorLevel
    {
        Activity = 1,
        Severe = 8
    }

    /// <summary>
    /// Setting IDs, as ManageSettings.CreateDefaultSettings numbers them.
    /// </summary>
    public static class SettingType
    {
        public const int NightMode = 3;
    }

    public enum SettingKey
    {
        News = 5,
        Training = 6
    }

    public enum SettingName
    {
        StyleSheetVersion = 3,
        AutoDownloadBlog = 5,
        AutoDownloadMedia = 6
    }

    public enum StyleSheetVersionSelection
    {
        Default = 0,
        Alternative = 1
    }

    public enum AutomaticBlogDocumentDownloads
    {
        Download = 1
    }

    public enum AutomaticMediaDocumentDownloads
    {
        Download = 1
    }

    public enum ViewSize
    {
        ThumbnailWidth = 40
    }

    /// <summary>
    /// The first screen after the splash. The welcome page is also where a failed setup lands.
    /// </summary>
    public enum StartupViewType
    {
        Unknown,
        DefaultPage,
        Welcome,
        TermsAndConditions = Welcome,
        Search
    }
}
