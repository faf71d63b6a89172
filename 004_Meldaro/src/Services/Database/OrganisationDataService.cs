/*
 * Stores organisations with their settings and terminology rows in the main SQLite database
 * reached through the injected connection service, and looks up an organisation's row for a named
 * setting. The three TableQuery properties fetch their table from that connection each time they
 * are read. InsertOrganisation inserts the organisation, then replaces its settings and
 * terminology rows, stamping each child with the parent's ID.
 */
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using SQLiteNetExtensions.Extensions;
using System.Linq;

namespace Meldaro.Services.Database
{
	public class OrganisationDataService : IOrganisationDataService
	{
		readonly IDatabaseConnectionService _connection;
		TableQuery<Organisation> Organisation
		{
			get
			{
				return _connection.DbMain.Organisation;
			}
		}

		TableQuery<OrganisationSetting> OrganisationSetting
		{
			get
			{
				return _connection.DbMain.OrganisationSetting;
			}
		}
		TableQuery<OrganisationTerminology> OrganisationTerminology
		{
			get
			{
				return _connection.DbMain.OrganisationTerminology;
			}
		}

		public OrganisationDataService(IDatabaseConnectionService databaseConnectionService)
		{
			_connection = databaseConnectionService;
		}

		public Organisation Get(int organisationId)
		{
			return Organisation.FirstOrDefault(o => o.ID == organisationId);
		}

		public void Insert(Organisation organisation)
		{
			_connection.DbMain.Insert(organisation);
		}

		public void Insert(OrganisationSetting organisationSetting)
		{
			_connection.DbMain.Insert(organisationSetting);
		}
		public void Insert(OrganisationTerminology organisationTerminology)
		{
			_connection.DbMain.Insert(organisationTerminology);
		}

		public void Delete(Organisation organisation)
		{
			var setting = _connection.DbMain.OrganisationSetting.Where(s => s.OrganisationID == organisation.ID).ToList();
		}

		public void InsertOrganisation(Organisation organisation)
		{
			Delete(organisation);

			Insert(organisation);

			// Clearing the organisation's stored settings before re-adding them makes the stored
			// set match organisation.Settings; null entries in the list are skipped.
			OrganisationSetting.Delete(os => os.OrganisationID == organisation.ID);

			if (organisation != null && organisation.Settings != null)
			{
				foreach (var item in organisation.Settings)
				{
					if (item != null)
					{
						// The parent's ID links the child row to it, and it is read only after the
						// organisation's own Insert call has run.
						item.OrganisationID = organisation.ID;
						Insert(item);
					}
				}
			}

			OrganisationTerminology.Delete(os => os.OrganisationID == organisation.ID);

			if (organisation != null && organisation.Terminology != null)
			{
				foreach (var item in organisation.Terminology)
				{
					if (item != null)
					{
						item.OrganisationID = organisation.ID;
						Insert(item);
					}
				}
			}

		}

		/// <summary>
		/// Finds the setting by name in the Setting table, then returns the row for that setting ID
		/// and organisation. Returns null if the name is unknown or the organisation has no row for
		/// it, and does not fall back to the setting's default value.
		/// </summary>
		public OrganisationSetting GetSetting(string name, int OrganisationId)
		{
			var setting = _connection.DbMain.Setting.FirstOrDefault(s => s.Name == name);

			if (setting != null)
			{
				var defaultSettingValue = setting.DefaultValue;

				var organisationSetting = _connection.DbMain.OrganisationSetting.FirstOrDefault(o => o.SettingID == setting.ID && o.OrganisationID == OrganisationId);
				if (organisationSetting != null)
					return organisationSetting;
			}
			return null;

		}
	}
}
