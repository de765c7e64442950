using System;
using System.Collections.Generic;

namespace DataNirvana.DomainModel.Document
{
    /// <summary>
    /// A document of the directory listing, with its published versions.
    /// </summary>
    public class WebDoc
    {
        public WebDoc()
        {
        }

        public WebDoc(int id, WebDocType documentType, string name, int parentID, string image, DateTime dateCreated, DateTime dateUpdated, int numVersions, int organisationID)
        {
            ID = id;
            DocumentType = documentType;
            Name = name;
            Image = image;
            OrganisationID = organisationID;
        }

        public int ID { get; set; }
        public WebDocType DocumentType { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The organisation's image, such as "acme_favicon.png": its acronym is the part before "_".
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// The organisation's icon in the search filters.
        /// </summary>
        public string Image2 { get; set; }

        public int OrganisationID { get; set; }
        public List<WebDocVersion> DocumentVersions { get; set; }
    }
}
