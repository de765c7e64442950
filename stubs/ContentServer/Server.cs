// The content website's stand-in: serves the directory listing, each version's zip, the online
// search, the connectivity check and the error and feedback uploads, all computed from its
// content folder; the uploads are kept in its store folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DataNirvana.DomainModel.Document;
using Newtonsoft.Json;

namespace GarveVia.ContentServer
{
    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly string contentFolder;
        readonly string storeFolder;
        readonly object storeLock = new object();

        public string Url { get; }

        public Server(int port, string contentFolder, string storeFolder)
        {
            this.contentFolder = contentFolder;
            this.storeFolder = storeFolder;
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
        }

        public void Start()
        {
            Directory.CreateDirectory(storeFolder);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        public void Stop() => listener.Close();

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            byte[] body;
            string type = "application/json";
            int status = 200;
            try
            {
                if (path == "/directory.json") body = Json(Listing());
                else if (path.StartsWith("/files/") && path.EndsWith(".zip"))
                {
                    int versionID = int.Parse(path.Substring(7, path.Length - 11).Split('_')[1]);
                    WebDoc doc = Documents().First(d => d.DocumentVersions.Any(v => v.ID == versionID));
                    body = Zip(ZipEntries(doc, doc.DocumentVersions.First(v => v.ID == versionID)));
                    type = "application/zip";
                }
                else if (path == "/Code/CheckConnectivity") { body = Encoding.UTF8.GetBytes("1"); type = "text/plain"; }
                else if (path == "/Code/SearchWebDocHtml") body = Json(Search(request.QueryString));
                else if ((path == "/Code/LoadError" || path == "/Code/LoadFeedback") && request.HttpMethod == "POST")
                {
                    Store(path == "/Code/LoadError" ? "errors.jsonl" : "feedback.jsonl", request);
                    body = Encoding.UTF8.GetBytes("1");
                    type = "text/plain";
                }
                else { status = 404; body = Encoding.UTF8.GetBytes("not found"); type = "text/plain"; }
            }
            catch (Exception ex)
            {
                status = 500;
                body = Encoding.UTF8.GetBytes(ex.Message);
                type = "text/plain";
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static byte[] Json(object value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

        string VersionFolder(int versionID) => Path.Combine(contentFolder, "versions", versionID.ToString());

        /// <summary>
        /// The documents of documents.json, each version stamped with its zip's address, number of
        /// files, size and a hash of its files.
        /// </summary>
        public List<WebDoc> Listing()
        {
            List<WebDoc> docs = Documents();
            foreach (WebDoc doc in docs)
            {
                foreach (WebDocVersion version in doc.DocumentVersions)
                {
                    List<(string name, byte[] data)> files = ZipEntries(doc, version);
                    byte[] zip = Zip(files);
                    version.PublishedURL = Url + "/files/" + doc.ID + "_" + version.ID + ".zip";
                    version.PublishedCount = files.Count;
                    version.PublishedSize = zip.Length;
                    using (SHA1 sha = SHA1.Create())
                    {
                        byte[] all = files.SelectMany(f => Encoding.UTF8.GetBytes(f.name).Concat(f.data)).ToArray();
                        version.PublishedVersion = BitConverter.ToString(sha.ComputeHash(all)).Replace("-", "").Substring(0, 11).ToLowerInvariant();
                    }
                }
            }
            return docs;
        }

        List<WebDoc> Documents() => JsonConvert.DeserializeObject<List<WebDoc>>(File.ReadAllText(Path.Combine(contentFolder, "documents.json")));

        /// <summary>
        /// The files the app reads from a version's zip: its sections, contents list, see-also
        /// cross references, search index, preview image and its organisation's stylesheets.
        /// </summary>
        List<(string name, byte[] data)> ZipEntries(WebDoc doc, WebDocVersion version)
        {
            string folder = VersionFolder(version.ID);
            List<(string, byte[])> files = new List<(string, byte[])>();
            foreach (ContentsItem item in Contents(version.ID))
            {
                files.Add((item.ID + ".html", File.ReadAllBytes(Path.Combine(folder, item.ID + ".html"))));
            }
            files.Add((version.ID + "_contents.json", File.ReadAllBytes(Path.Combine(folder, "contents.json"))));
            files.Add((version.ID + "_tagxrefs.json", File.ReadAllBytes(Path.Combine(folder, "xrefs.json"))));
            files.Add((version.ID + "_search.json", Json(SearchIndex(doc, version))));
            if (File.Exists(Path.Combine(folder, "preview.png")))
            {
                files.Add((version.ID + "_image.png", File.ReadAllBytes(Path.Combine(folder, "preview.png"))));
            }
            string acronym = doc.Image.Split('_')[0];
            foreach (string styleSet in new[] { "Styles", "Styles_HC" })
            {
                string css = Path.Combine(contentFolder, "styles", styleSet, "site_" + acronym + ".min.css");
                if (File.Exists(css)) files.Add((styleSet + ".site_" + acronym + ".min.css", File.ReadAllBytes(css)));
            }
            return files;
        }

        static byte[] Zip(List<(string name, byte[] data)> files)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    foreach ((string name, byte[] data) in files)
                    {
                        ZipArchiveEntry entry = archive.CreateEntry(name, CompressionLevel.Optimal);
                        entry.LastWriteTime = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        using (Stream stream = entry.Open()) stream.Write(data, 0, data.Length);
                    }
                }
                return memory.ToArray();
            }
        }

        List<ContentsItem> Contents(int versionID) =>
            JsonConvert.DeserializeObject<List<ContentsItem>>(File.ReadAllText(Path.Combine(VersionFolder(versionID), "contents.json")));

        static string PlainText(string html) => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]+>", " "), @"\s+", " ")).Trim();

        /// <summary>
        /// One search entry a section: its title and text, weighted 1, as the offline search wants.
        /// </summary>
        List<WebDocSearchResult> SearchIndex(WebDoc doc, WebDocVersion version)
        {
            return Contents(version.ID).Select(item => new WebDocSearchResult
            {
                DocID = doc.ID,
                VersionID = version.ID,
                ContentID = item.ID,
                DocTitle = version.Title,
                DocDesc = version.Description,
                SectionTitle = item.Text,
                TextSnippet = PlainText(File.ReadAllText(Path.Combine(VersionFolder(version.ID), item.ID + ".html"))),
                Weight = 1
            }).ToList();
        }

        /// <summary>
        /// The sections in the asked language holding the search text, of the asked document type
        /// (0 for any), without the types switched off, of the listed organisations; heaviest first.
        /// </summary>
        public List<WebDocSearchResult> Search(System.Collections.Specialized.NameValueCollection query)
        {
            string text = (query["searchStr"] ?? "").Trim();
            int documentType = int.Parse(query["documentType"] ?? "0");
            string language = query["Lang"] ?? "en";
            Dictionary<WebDocType, bool> shown = new Dictionary<WebDocType, bool>
            {
                { WebDocType.Standard, true },
                { WebDocType.Resource, query["ShowResources"] != "0" },
                { WebDocType.News, query["ShowNews"] != "0" },
                { WebDocType.Training, query["ShowTraining"] != "0" }
            };
            string orgList = query["ShowOrgList"] ?? "";
            HashSet<int> orgs = new HashSet<int>(orgList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
            List<WebDocSearchResult> results = new List<WebDocSearchResult>();
            if (text.Length == 0) return results;
            foreach (WebDoc doc in Documents())
            {
                if (!shown.ContainsKey(doc.DocumentType) || !shown[doc.DocumentType]) continue;
                if (documentType != 0 && (int)doc.DocumentType != documentType) continue;
                if (orgs.Count > 0 && !orgs.Contains(doc.OrganisationID)) continue;
                foreach (WebDocVersion version in doc.DocumentVersions.Where(v => v.Language.Equals(language, StringComparison.OrdinalIgnoreCase)))
                {
                    foreach (WebDocSearchResult section in SearchIndex(doc, version))
                    {
                        int hits = Regex.Matches(section.TextSnippet, Regex.Escape(text), RegexOptions.IgnoreCase).Count
                            + 2 * Regex.Matches(section.SectionTitle, Regex.Escape(text), RegexOptions.IgnoreCase).Count;
                        if (hits == 0) continue;
                        int at = section.TextSnippet.IndexOf(text, StringComparison.OrdinalIgnoreCase);
                        int start = Math.Max(0, at - 60);
                        section.TextSnippet = section.TextSnippet.Substring(start, Math.Min(200, section.TextSnippet.Length - start));
                        section.Weight = 10 * hits;
                        results.Add(section);
                    }
                }
            }
            return results.OrderByDescending(r => r.Weight).Take(50).ToList();
        }

        void Store(string fileName, HttpListenerRequest request)
        {
            string form;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) form = reader.ReadToEnd();
            Dictionary<string, string> fields = form.Split('&').Where(p => p.Length > 0).Select(p => p.Split('='))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : ""));
            lock (storeLock)
            {
                File.AppendAllText(Path.Combine(storeFolder, fileName), JsonConvert.SerializeObject(fields) + "\n");
            }
        }
    }
}
