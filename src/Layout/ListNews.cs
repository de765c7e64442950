/*
 * Full news list page on DocumentList, starting background handling with only the third,
 * upload-position flag set.
 */
using DataNirvana.DomainModel.Document;
using GarveVia.Code;

namespace GarveVia.Layout
{
    public class ListNews : DocumentList
    {
        public ListNews() : base(WebDocType.News, true, true)
        {
            ManageContent.ManageBackgroundUploadsAndDownloads(false, false, true);
        }
    }
}
