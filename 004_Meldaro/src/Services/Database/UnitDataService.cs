/*
 * Replaces and reads units for a standard, together with the UnitStandard link rows that join
 * units to standards by MobileID. InsertUnits deletes the units linked to the standard, rewrites
 * each incoming unit while keeping the MobileID of a stored row with the same ID, adds a link row,
 * and passes the unit's elements to the element data service. Reads load a unit by ID or MobileID
 * and attach its elements.
 */
using System.Collections.Generic;
using System.Linq;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using SQLite;

namespace Meldaro.Services.Database
{
    public class UnitDataService : IUnitDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IElementDataService _elementDataService;

        TableQuery<Unit> Unit => _connection.DbMain.Unit;
        TableQuery<UnitStandard> UnitStandard => _connection.DbMain.UnitStandard;

        public UnitDataService(
            IDatabaseConnectionService databaseConnectionService,
            IElementDataService elementDataService)
        {
            _connection = databaseConnectionService;
            _elementDataService = elementDataService;
        }

        /// <summary>
        /// Order matters: the previous row is read before its delete so its MobileID can be reused,
        /// and the link row and elements are written afterwards with the final unit.MobileID.
        /// </summary>
        public void InsertUnits(IList<Unit> units, int standardMobileID)
        {
            // first remove previous records
            var unitMobileIds = GetUnitMobileIdByStandardMobileId(standardMobileID);
            if (unitMobileIds != null)
            {
                foreach (var unitMobileId in unitMobileIds)
                {
                    Unit.Delete(u => u.MobileID == unitMobileId.UnitMobileID);
                }
            }

            // now insert the new information
            if (units != null)
            {
                foreach (var unit in units)
                {
                    // keep the MobileID of a previous record so links from other standards stay valid
                    var previousUnit = Unit.FirstOrDefault(u => u.ID == unit.ID);

                    // first try deleting previous record
                    Unit.Delete(u => u.ID == unit.ID);

                    // insert new record
                    if (previousUnit != null)
                    {
                        unit.MobileID = previousUnit.MobileID;
                        // InsertOrReplace on the underlying connection writes the unit with the
                        // MobileID copied from the previous row.
                        _connection.DbMain.GetConnection().InsertOrReplace(unit);
                    }
                    else
                    {
                        _connection.DbMain.Insert(unit);
                    }
                    InsertUnitLinks(standardMobileID, unit.MobileID);

                    _elementDataService.InsertElements(unit.Elements, unit.MobileID);
                }
            }
        }

        /// <summary>
        /// Updates each unit in place without touching its elements, and adds a link row for each
        /// unit on every call; a null list does nothing.
        /// </summary>
        public void UpdateUnits(IList<Unit> units, int standardMobileID)
        {
            if (units != null)
            {
                foreach (var unit in units)
                {
                    _connection.DbMain.Update(unit);
                    InsertUnitLinks(standardMobileID, unit.MobileID);
                }
            }
        }

        /// <summary>
        /// Inserts a new link row without checking for an existing pair.
        /// </summary>
        public void InsertUnitLinks(int standardMobileID, int unitMobileID)
        {
            var unitStandard = new UnitStandard { StandardMobileID = standardMobileID, UnitMobileID = unitMobileID };

            _connection.DbMain.Insert(unitStandard);
        }

        /// <summary>
        /// Returns null when no unit has this ID; otherwise Elements is filled from the element
        /// data service by the unit's MobileID.
        /// </summary>
        public Unit GetUnitById(string unitID)
        {
            var unit = Unit.FirstOrDefault(u => u.ID == unitID);

            if(unit != null)
            {
                unit.Elements = _elementDataService.GetElementsByUnitMobileID(unit.MobileID);
            }

            return unit;
        }

        public Unit GetUnitByUnitMobileId(int unitMobileID)
        {
            var unit = Unit.FirstOrDefault(u => u.MobileID == unitMobileID);

            if(unit != null)
            {
                unit.Elements = _elementDataService.GetElementsByUnitMobileID(unit.MobileID);
            }
            return unit;
        }

        /// <summary>
        /// Returns the link rows rather than bare IDs; the caller reads UnitMobileID from each.
        /// </summary>
        private List<UnitStandard> GetUnitMobileIdByStandardMobileId(int standardMobileId)
        {
            return UnitStandard.Where(u => u.StandardMobileID == standardMobileId).ToList();
        }
    }
}
