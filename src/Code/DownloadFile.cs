using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using PCLStorage;
using DataNirvana.DomainModel.Document;

namespace GarveVia.Code
{
    public static class DownloadFile
    {
        public static string FileURLToDownload { get; set; }

        /// <summary>
        /// Saves the body found at the URL as the named file of the app folder; any failure
        /// reaches the caller.
        /// </summary>
        public static async Task DownloadFileAsync(string url, string appFolder, string fileName, IProgress<ProgressDownload> progress)
        {
            using (HttpClient client = new HttpClient())
            {
                byte[] content = await client.GetByteArrayAsync(url);
                IFolder folder = await FileSystem.Current.LocalStorage.CreateFolderAsync(appFolder, CreationCollisionOption.OpenIfExists);
                File.WriteAllBytes(Path.Combine(folder.Path, fileName), content);
            }
        }
    }
}
