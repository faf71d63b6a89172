/*
 * Declares a contract for storing DocumentVersion records, either one at a time or as a whole
 * list.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IDocumentVersionDataService
    {
        void InsertUpdateDocumentVersions(List<DocumentVersion> documentVersions);

        void InsertUpdateDocumentVersion(DocumentVersion documentVersion);
    }
}
