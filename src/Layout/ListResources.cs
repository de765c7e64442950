/*
 * Full resource list page on DocumentList, starting background handling with only the third,
 * upload-position flag set.
 */
using DataNirvana.DomainModel.Document;
using GarveVia.Code;

namespace GarveVia.Layout
{
    public class ListResources : DocumentList
    {
        public ListResources() : base(WebDocType.Resource, true, true)
        {
            ManageContent.ManageBackgroundUploadsAndDownloads(false, false, true);
        }
    }
}
