/*
 * Reads and writes Visit rows in the main database, and several of the lookups are limited to the
 * organisation held in app state. A visit is identified either by its server ID or by its local
 * MobileID. The upsert chooses update or insert through CheckVisitExists, which also copies a
 * stored MobileID onto visits that arrive with only a server ID. Other queries find upcoming
 * visits for a learner that no plan, review or assessment references yet, and look for a stored
 * visit with the same dates and participants.
 */
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Services.Database
{
    public class VisitDataService : IVisitDataService
    {
        private readonly IAppStateHolder _appStateHolder;
        private readonly IDatabaseConnectionService _connection;

        public VisitDataService(IAppStateHolder appStateHolder, IDatabaseConnectionService connection)
        {
            _appStateHolder = appStateHolder;
            _connection = connection;
        }

        public Visit GetVisitByID(int id)
        {
            // A non-positive id returns null without querying. Unlike the MobileID lookup, this
            // one is limited to the current organisation.
            return id <= 0 ? null : _connection.DbMain.Visit.FirstOrDefault(v => v.ID == id && v.OrganisationID == _appStateHolder.OrganisationID);
        }

        public Visit GetVisitByMobileID(int mobileId)
        {
            return mobileId <= 0 ? null : _connection.DbMain.Visit.FirstOrDefault(v => v.MobileID == mobileId);
        }

        /// <summary>
        /// Counts plan, review and assessment links that point to the given visit. Plans and
        /// reviews link by visit MobileID, assessments by visit server ID.
        /// </summary>
        public bool IsVisitUnique(int visitMobileId)
        {
            // An unknown mobile ID gives visitId 0, and the VisitID > 0 condition below then
            // matches no assessments.
            int visitId = GetVisitByMobileID(visitMobileId)?.ID ?? 0;
            var planVisits = _connection.DbMain.Plan.Where(v => v.VisitMobileID > 0 && v.VisitMobileID == visitMobileId).ToList();
            var reviewVisits = _connection.DbMain.Review.Where(v => v.VisitMobileID > 0 && v.VisitMobileID == visitMobileId).ToList();
            var assessmentVisits = _connection.DbMain.Assessment.Where(v => v.VisitID > 0 && v.VisitID == visitId).ToList();

            // True when the visit has at most one link in total. One plan plus one review pointing
            // at it gives 2, which returns false.
            return (planVisits.Count + reviewVisits.Count + assessmentVisits.Count <= 1);
        }

        /// <summary>
        /// Returns upcoming visits for the learner in the current organisation, where both dates
        /// are at or after local now and no plan, review or assessment of that learner already
        /// points at the visit. The earliest visit comes first. A non-positive userId returns null
        /// rather than an empty list.
        /// </summary>
        public List<Visit> GetAllExistingVisitsForUserId(int userId)
        {
            if (userId > 0)
            {
                var planVisits = _connection.DbMain.Plan.Where(v => (v.LearnerID == userId) && (v.VisitMobileID > 0)).ToList();
                var reviewVisits = _connection.DbMain.Review.Where(v => (v.LearnerID == userId) && (v.VisitMobileID > 0)).ToList();
                var assessmentVisits = _connection.DbMain.Assessment.Where(v => (v.LearnerID == userId) && (v.VisitID > 0)).ToList();

                return _connection.DbMain.Visit
                    .Where(v => v.LearnerID == userId && v.DateFrom >= DateTime.Now && v.DateTo >= DateTime.Now && v.OrganisationID == _appStateHolder.OrganisationID)
                    .Where(v => !planVisits.Any(p1 => p1.VisitMobileID == v.MobileID))
                    .Where(v => !reviewVisits.Any(p1 => p1.VisitMobileID == v.MobileID))
                    .Where(v => !assessmentVisits.Any(p1 => p1.VisitID == v.ID))
                    .OrderBy(d => d.DateFrom)
                    .ToList();
            }
            return null;
        }

        public List<Visit> GetAllVisits()
        {
            return _connection.DbMain.Visit.Where(v => v.MobileID > 0).OrderBy(d => d.DateFrom).ToList();
        }

        /// <summary>
        /// Matches on identical dates, learner, assessor, employer and visit type. Location is
        /// logged but not compared. When several rows match, the one with the highest MobileID is
        /// returned.
        /// </summary>
        public Visit CheckExistingVisits(Visit visit)
        {
            if (visit != null)
            {
                Console.WriteLine("CheckExistingVisit:");
                Console.WriteLine($"DateFrom: {visit.DateFrom}, DateTo: {visit.DateTo}, AssessorID: {visit.AssessorID}, LearnerID: {visit.LearnerID}, Location: {visit.Location}");

                // A missing date is compared as DateTime.MinValue rather than null, so it matches
                // only rows stored with that value.
                DateTime dateFrom = visit.DateFrom == null ? DateTime.MinValue : visit.DateFrom.Value;
                DateTime dateTo = visit.DateTo == null ? DateTime.MinValue : visit.DateTo.Value;

                Console.WriteLine($"      - dateFrom: {dateFrom}, dateTo: {dateTo}");

                Visit existingVisit = _connection.DbMain.Visit
                    .Where(v => v.DateFrom == dateFrom && v.DateTo == dateTo && v.LearnerID == visit.LearnerID &&
                        v.AssessorID == visit.AssessorID && v.EmployerID == visit.EmployerID && v.VisitTypeID == visit.VisitTypeID)
                    .OrderByDescending(o => o.MobileID)
                    .FirstOrDefault();

                Console.WriteLine($"CheckExistingVisit: {existingVisit?.MobileID}");

                return existingVisit;
            }
            return null;
        }


        /// <summary>
        /// A visit with a positive MobileID exists only if a row with that MobileID is stored.
        /// Otherwise the visit is matched by server ID, and the stored MobileID is copied onto it
        /// so the later Update carries the local mobile ID.
        /// </summary>
        public bool CheckVisitExists(Visit visit)
        {
            if (visit != null)
            {
                if (visit.MobileID > 0)
                {
                    Visit existingVisit = _connection.DbMain.Visit
                        .FirstOrDefault(v => v.MobileID == visit.MobileID);

                    return existingVisit != null && existingVisit.MobileID > 0;
                }
                else
                {
                    // Now we know it must be a new visit coming from the Backend database or another source.
                    Visit existingVisit = _connection.DbMain.Visit
                        .FirstOrDefault(v => v.ID == visit.ID);

                    if (existingVisit != null && existingVisit.ID > 0)
                    {
                        visit.MobileID = existingVisit.MobileID;
                        return true;
                    }
                }
            }
            return false;
        }
        public void InsertUpdateVisits(List<Visit> visits)
        {
            foreach (Visit v in visits)
            {
                InsertUpdateVisit(v);
            }
        }

        /// <summary>
        /// An OrganisationID of 0 counts as unset and is filled from app state before the existence
        /// check, which may also set MobileID.
        /// </summary>
        public void InsertUpdateVisit(Visit visit)
        {
            if (visit.OrganisationID == 0)
            {
                visit.OrganisationID = _appStateHolder.OrganisationID;
            }

            if (CheckVisitExists(visit))
                _connection.DbMain.Update(visit);
            else
                _connection.DbMain.Insert(visit);
        }

        public void Delete(Visit visit)
        {
            _connection.DbMain.Delete(visit);
        }

        /// <summary>
        /// NOT_SPECIFIED, the value 0 and any value not listed all map to "Not Specified".
        /// </summary>
        public string GetVisitTypeString(VisitType index)
        {
            if (index == VisitType.NOT_SPECIFIED || (int)index == 0) return "Not Specified";
            if (index == VisitType.REMOTE) return "Remote";
            if (index == VisitType.FACE_TO_FACE) return "Face to Face";

            return "Not Specified";
        }
        /// <summary>
        /// To be used to show the user the next available visit from the backend in the dashboard etc
        /// </summary>
        /// <returns></returns>
        public Visit GetNextVisitForUserId(User user)
        {
            // Only visits with the user's default assessor in the current organisation qualify,
            // with both dates not yet past, and the earliest DateFrom wins. A null user or a
            // non-positive ID returns null.
            return user != null && user.ID > 0 ? _connection.DbMain.Visit.Where(v => (v.LearnerID == user.ID) && (v.AssessorID == user.DefaultAssessorID) &&
                v.DateFrom >= DateTime.Now && v.DateTo >= DateTime.Now && v.OrganisationID == _appStateHolder.OrganisationID).OrderBy(d => d.DateFrom).ToList().FirstOrDefault() : null;
        }
    }
}
