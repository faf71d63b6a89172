/*
 * Replaces standards in the local database and reads them by server ID. Each standard's stored row
 * is deleted by ID and the standard reinserted, then its units are handed to the unit data service
 * under the standard's MobileID, which in turn saves their elements.
 */
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
    public class StandardDataService : IStandardDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IUnitDataService _unitDataService;

        TableQuery<Standard> Standard => _connection.DbMain.Standard;

        public StandardDataService(
            IDatabaseConnectionService databaseConnectionService,
            IUnitDataService unitDataService)
        {
            _connection = databaseConnectionService;
            _unitDataService = unitDataService;
        }

        /// <summary>
        /// The list must not be null; standards are processed in list order.
        /// </summary>
        public void InsertStandards(IList<Standard> standards)
        {
            foreach (var standard in standards)
            {
                InsertStandard(standard);
            }
        }

        private void InsertStandard(Standard standard)
        {            
            Standard.Delete(s => s.ID == standard.ID);
                 
            _connection.DbMain.Insert(standard);
            // Units are saved under standard.MobileID as it stands after the Insert.
            _unitDataService.InsertUnits(standard.Units, standard.MobileID);
        }

        public List<Standard> GetAllCompleteStandards()
        {
            return null;
        }

        public Standard GetStandardById(int id)
        {
            return Standard.FirstOrDefault(s => s.ID == id);            
        }
    }
}
