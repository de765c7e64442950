/*
 * Gathers the constants the app uses to name files, find embedded resources, build document pages
 * and reach the content website, plus one helper that names a document type in the current
 * language. The website addresses are computed once, when the type initialises.
 */
using System;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel.Document;

namespace DataNirvana.DomainModel
{
    /// <summary>
    /// The names of the files the app stores and downloads, its embedded resource paths, the
    /// pieces of the document pages and the content website's addresses.
    /// </summary>
    public static class PublishedFiles
    {
        /// <summary>
        /// The one setting for the content website: the environment variable GARVEVIA_SERVER_URL,
        /// by default a server on this machine. Every URL below starts with it.
        /// </summary>
        public static readonly string ServerURL = (Environment.GetEnvironmentVariable("GARVEVIA_SERVER_URL") ?? "http://127.0.0.1:5080").TrimEnd('/');

        /// <summary>
        /// Static initialisers run in the order they are written, so these must stay below
        /// ServerURL. Placed above it, they would read it as null.
        /// </summary>
        public static readonly string RENRELIAWebsiteURL = ServerURL;
        public static readonly string RENRELIAAdminWebsiteURL = ServerURL;
        public static string DirectoryWebFileName = ServerURL + "/directory.json";
        public static readonly string DirectoryWebFileNameDEBUG = ServerURL + "/directory.json?debug=1";
        public const string DropboxURLStubLegacy = "?dl=0";
        public const string DropboxURLStub = "?dl=1";

        public const string RENRELIAAcronym = "RENRELIA";
        public const int RENRELIAOrganisationID = 100;

        public const string VersionFileName = "Version.txt";
        public const string GuidFileName = "Guid.txt";
        public const string DirectoryFileName = "Directory.json";
        public const string DownloadFileName = "Downloads.json";
        public const string ErrorFileName = "Errors.json";
        public const string FeedbackFileName = "Feedback.json";
        public const string BookmarksFileName = "Bookmarks.json";

        public const string ContentsFileSuffix = "_contents.json";
        public const string TagXRefFileSuffix = "_tagxrefs.json";
        public const string SearchFileSuffix = "_search.json";
        public const string ImageSuffix = "_image.png";
        public const int SearchResultsMaxNum = 50;

        /// <summary>
        /// Resource names join these with dots, as prefix, folder, then file. The default
        /// stylesheet is therefore read as GarveVia.Resources.Styles.site.min.css, the name AppIO's
        /// resource readers look for.
        /// </summary>
        public const string PCLResourcePrefix = "GarveVia.Resources.";
        public const string PCLResourceImagesDir = "Images.";
        public const string PCLResourceStyleDefaultDir = "Styles.";
        public const string PCLResourceStyleAlternativeDir = "Styles_HC.";
        public const string StylesheetDefault = "site.min.css";

        public const string InteractiveSvgFolder = "InteractiveSvg";
        public const string InteractiveSvgJs1 = "svg_query.js";
        public const string InteractiveSvgJs2 = "svg_layers.js";
        public const string InteractiveSvgJs3 = "svg_tooltips.js";
        public const string InteractiveSvgJs4 = "svg_interactive.js";

        public const string HTMLBlank = "<html><head><title>Blank page</title></head><body></body></html>";
        /// <summary>
        /// Text placed between these two becomes the page's lang attribute, because the first ends
        /// inside the opening quote and the second begins by closing it.
        /// </summary>
        public const string HtmlPrefix1a = "<!DOCTYPE html><html lang=\"";
        public const string HtmlPrefix1b = "\"><head><meta charset=\"utf-8\" />";
        public const string HtmlViewPort = "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\" />";
        public const string HtmlPrefix2b = "<link rel=\"stylesheet\" type=\"text/css\" href=\"styles/site_XXX.min.css\" />";
        /// <summary>
        /// A rightward swipe opens the history address. Touchstart keeps the finger's x position,
        /// and touchend navigates when the finger ends more than 100 pixels further right, as from
        /// 20 to 150 (130). This is readonly rather than const because it joins ServerURL.
        /// </summary>
        public static readonly string HtmlJavaScriptForSwiping = "<script type='text/javascript'>var sx=0;document.addEventListener('touchstart',function(e){sx=e.touches[0].clientX;});"
            + "document.addEventListener('touchend',function(e){if(e.changedTouches[0].clientX-sx>100){window.location.href='" + ServerURL + "/NavigationHistory';}});</script>";
        public const string HtmlPrefix3 = "</head><body><div class=\"content\"><p>";
        public const string HtmlSuffix2 = "</body></html>";

        /// <summary>
        /// The type's name as the lists title it, in lower case when it goes inside a sentence.
        /// </summary>
        public static string LocalisedWebDocTypeName(WebDocType type, bool inSentence)
        {
            // Only Resource, News and Training have names of their own; Standard, Survey,
            // Organisation, ElectionInfo and any other value read as Standards. ToLower follows
            // the current culture, so News inside a sentence becomes news.
            string name;
            switch (type)
            {
                case WebDocType.Resource: name = Lang.Txt_Resources; break;
                case WebDocType.News: name = Lang.Txt_News; break;
                case WebDocType.Training: name = Lang.Txt_Training; break;
                default: name = Lang.Txt_Standards; break;
            }
            return inSentence ? name.ToLower() : name;
        }
    }
}
