/*
 * Declares storage of an Organisation with its settings and terminology through three Insert
 * overloads plus InsertOrganisation, and reads of an organisation or one named setting.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using Meldaro.Models.Database;

    public interface IOrganisationDataService
    {
        void Insert(Organisation organisation);

        void Insert(OrganisationSetting organisationSetting);

        void Insert(OrganisationTerminology organisationTerminology);

        void InsertOrganisation(Organisation organisation);

        Organisation Get(int organisationId);

        OrganisationSetting GetSetting(string name, int OrganisationId);
    }
}
