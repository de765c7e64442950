using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;

namespace GarveVia.Code
{
    /// <summary>
    /// The app's files in local storage and its embedded resources. A folder of null is the app
    /// folder itself; any other folder is a sub-folder of it. Objects are stored as JSON.
    /// </summary>
    public static class AppIO
    {
        public static string AppFolder = "GarveVia";
        public static string StylesSubFolder = "styles";

        static readonly object fileLock = new object();

        static string FilePath(string folder, string fileName)
        {
            string appPath = Path.Combine(PCLStorage.FileSystem.Current.LocalStorage.Path, AppFolder);
            return Path.Combine(String.IsNullOrEmpty(folder) ? appPath : Path.Combine(appPath, folder), fileName);
        }

        /// <summary>
        /// The file's text, or null when it does not exist.
        /// </summary>
        public static Task<string> ReadFile(string folder, string fileName)
        {
            string path = FilePath(folder, fileName);
            lock (fileLock)
            {
                return Task.FromResult(File.Exists(path) ? File.ReadAllText(path) : null);
            }
        }

        /// <summary>
        /// The object stored in the file, or the type's default when the file is missing or empty.
        /// </summary>
        public static async Task<T> ReadFile<T>(string folder, string fileName)
        {
            string json = await ReadFile(folder, fileName);
            return String.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        public static Task<bool> WriteFile(string folder, string fileName, string content)
        {
            return WriteFile(folder, fileName, Encoding.UTF8.GetBytes(content));
        }

        /// <summary>
        /// Writes the file, creating the folders its path needs.
        /// </summary>
        public static Task<bool> WriteFile(string folder, string fileName, byte[] content)
        {
            string path = FilePath(folder, fileName);
            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, content);
            }
            return Task.FromResult(true);
        }

        public static Task<bool> WriteFile<T>(string fileName, T content)
        {
            return WriteFile(null, fileName, JsonConvert.SerializeObject(content));
        }

        public static Task<bool> FileExists(string folder, string fileName)
        {
            return Task.FromResult(File.Exists(FilePath(folder, fileName)));
        }

        static Assembly ResourceAssembly => typeof(AppIO).GetTypeInfo().Assembly;

        /// <summary>
        /// The manifest names of the embedded resources under the given resource sub-folder.
        /// </summary>
        public static List<string> ListResources(string subFolder)
        {
            string prefix = PublishedFiles.PCLResourcePrefix + subFolder;
            return ResourceAssembly.GetManifestResourceNames().Where(n => n.StartsWith(prefix, StringComparison.Ordinal)).ToList();
        }

        public static string FileNameFromEmbeddedResource(string prefix, string resourceNameOrFileName)
        {
            return resourceNameOrFileName.StartsWith(prefix, StringComparison.Ordinal) ? resourceNameOrFileName.Substring(prefix.Length) : resourceNameOrFileName;
        }

        /// <summary>
        /// The bytes of an embedded resource, or null when there is none of that name.
        /// </summary>
        public static byte[] ReadResourceFile(string subFolder, string fileName)
        {
            using (Stream stream = ResourceAssembly.GetManifestResourceStream(PublishedFiles.PCLResourcePrefix + (subFolder ?? "") + fileName))
            {
                if (stream == null)
                {
                    return null;
                }
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        /// <summary>
        /// A page of the app folder (About, Welcome, Terms) with the given stylesheet of the
        /// styles folder; the stylesheet version makes the web view load a changed stylesheet.
        /// </summary>
        public static async Task<HtmlWebViewSource> GetHTMLFileSource(string htmlFileName, string stylesheetFileName)
        {
            string body = await ReadFile(null, htmlFileName) ?? "";
            string style = String.IsNullOrEmpty(AppHelper.StyleSheetDefaultContents)
                ? "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + StylesSubFolder + "/" + stylesheetFileName + "?v=" + AppHelper.StyleSheetVersion + "\" />"
                : "<style>" + AppHelper.StyleSheetDefaultContents + "</style>";
            string direction = LangHelper.LanguageIsRightToLeft(Lang.Culture.Name) ? " dir=\"rtl\"" : "";
            return new HtmlWebViewSource
            {
                BaseUrl = FilePath(null, ""),
                Html = "<!DOCTYPE html><html lang=\"" + Lang.Culture.Name + "\"" + direction + "><head><meta charset=\"utf-8\" />" + style + "</head><body>" + body + "</body></html>"
            };
        }
    }
}
