using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
    public class DocumentVersionDataService : IDocumentVersionDataService
    {
        private readonly IDatabaseConnectionService _connection;

        public DocumentVersionDataService(IDatabaseConnectionService databaseConnectionService)
        {
            _connection = databaseConnectionService;
        }

        /// <summary>
        /// Returns true only when a stored row with the same MobileID has a MobileID above zero. A
        /// null argument, or a zero MobileID with no positive match, gives false, so that item goes
        /// down the insert path.
        /// </summary>
        private bool CheckDocumentVersionExists(DocumentVersion documentVersion)
        {
            if (documentVersion != null)
            {
                DocumentVersion documentVersionDb = _connection.DbMain.DocumentVersion
                    .FirstOrDefault(e => e.MobileID == documentVersion.MobileID);

                if (documentVersionDb != null && documentVersionDb.MobileID > 0)
                {
                    documentVersion.MobileID = documentVersionDb.MobileID;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The list must not be null. Each item is handled on its own through the insert-or-update
        /// choice below.
        /// </summary>
        public void InsertUpdateDocumentVersions(List<DocumentVersion> documentVersions)
        {
            foreach (var documentVersion in documentVersions)
            {
                InsertUpdateDocumentVersion(documentVersion);
            }
        }

        /// <summary>
        /// Example: a version with MobileID 5 whose row is already stored is updated, while one
        /// with MobileID 0 is inserted as a new row.
        /// </summary>
        public void InsertUpdateDocumentVersion(DocumentVersion documentVersion)
        {
            if (!CheckDocumentVersionExists(documentVersion))
            {
                InsertDocumentVersion(documentVersion);
            }
            else
            {
                UpdateDocumentVersion(documentVersion);
            }
        }

        /// <summary>
        /// Requires DbMain to be initialised, like every method here. The returned MobileID is
        /// whatever the object holds after Insert.
        /// </summary>
        private int InsertDocumentVersion(DocumentVersion documentVersion)
        {
            _connection.DbMain.Insert(documentVersion);
            return documentVersion.MobileID;
        }

        private void UpdateDocumentVersion(DocumentVersion documentVersion)
        {
            _connection.DbMain.Update(documentVersion);
        }
    }
}
