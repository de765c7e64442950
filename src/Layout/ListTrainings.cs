/*
 * Full training list page on DocumentList, starting background handling with only the third,
 * upload-position flag set.
 */
using DataNirvana.DomainModel.Document;
using GarveVia.Code;

namespace GarveVia.Layout
{
    public class ListTrainings : DocumentList
    {
        public ListTrainings() : base(WebDocType.Training, true, true)
        {
            ManageContent.ManageBackgroundUploadsAndDownloads(false, false, true);
        }
    }
}
