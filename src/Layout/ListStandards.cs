/*
 * Full standards list page on DocumentList, starting background handling with only the third,
 * upload-position flag set.
 */
using DataNirvana.DomainModel.Document;
using GarveVia.Code;

namespace GarveVia.Layout
{
    public class ListStandards : DocumentList
    {
        public ListStandards() : base(WebDocType.Standard, true, true)
        {
            ManageContent.ManageBackgroundUploadsAndDownloads(false, false, true);
        }
    }
}
