/*
 * Declares the visit store contract: lookups by ID or mobile ID, existence and uniqueness checks,
 * saving and deleting, per-user listings and next visit, and a text label for a VisitType value.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;
    using Meldaro.Enums;

    public interface IVisitDataService
    {
        Visit GetVisitByID(int id);

        Visit GetVisitByMobileID(int mobileId);

        List<Visit> GetAllVisits();

        Visit CheckExistingVisits(Visit visit);

        bool CheckVisitExists(Visit visit);

        void InsertUpdateVisits(List<Visit> visits);

        void InsertUpdateVisit(Visit visit);

        void Delete(Visit visit);

        string GetVisitTypeString(VisitType index);

        List<Visit> GetAllExistingVisitsForUserId(int userId);

        bool IsVisitUnique(int visitMobileId);

        Visit GetNextVisitForUserId(User user);
    }
}
