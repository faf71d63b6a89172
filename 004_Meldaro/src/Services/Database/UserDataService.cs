/*
 * Reads and writes user records, parent–child user links and user-to-form assignments in the main
 * SQLite database that the connection service exposes. The upserts choose between insert and
 * update by first looking for a stored row: users by server ID, links by their child and parent
 * mobile ID pair. Saving a user also rewrites that user's assigned-form rows. Learner lists for a
 * related user start from the link table, are then filtered by classroom and a sync-date window
 * read from the shared app state, and each learner is flagged as archived from its link to its
 * default assessor.
 */
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using System;
using System.Collections.Generic;
using SQLite;
using System.Linq;
using Meldaro.Models.Models.Interfaces;

namespace Meldaro.Services.Database
{
    public class UserDataService : IUserDataService
    {
        private readonly IAppStateHolder _appStateHolder;
        private readonly IDatabaseConnectionService _connection;

        /// <summary>
        /// These shortcuts re-read DbMain on every access rather than caching a table, so they
        /// follow whatever connection the service currently holds.
        /// </summary>
        TableQuery<User> User => _connection.DbMain.User;
        TableQuery<UserParent> UserParent => _connection.DbMain.UserParent;
        TableQuery<UserCustomForms> UserCustomForms => _connection.DbMain.UserCustomForms;

        public UserDataService(IDatabaseConnectionService databaseConnectionService, IAppStateHolder appStateHolder)
        {
            _connection = databaseConnectionService;
            _appStateHolder = appStateHolder;
        }

        /// <summary>
        /// GetUserById returns null for an unknown id or an unavailable database, and this method
        /// (like GetLastName) has no guard for that case, so the property access would throw.
        /// </summary>
        public string GetFirstName(int userId)
        {
            return GetUserById(userId).FirstName;
        }

        public string GetLastName(int userId)
        {
            return GetUserById(userId).LastName;
        }

        /// <summary>
        /// Ids of zero or below return null without querying. For a stored user "Ann" "Lee" the
        /// result is "Ann Lee", with a single space between the names.
        /// </summary>
        public string GetFullName(int userId)
        {
            if (userId > 0)
            {
                var user = GetUserById(userId);

                if (user != null)
                {
                    return $"{user.FirstName} {user.LastName}";
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty array, not null, when no user matches. A matching user whose
        /// ProfileImageBytes is null still yields null. DbMain is used here without the null checks
        /// that GetUserById makes.
        /// </summary>
        public byte[] GetProfileImage(int authorId)
        {
            var user = _connection.DbMain.User.FirstOrDefault(u => u.ID == authorId);
            if (user != null)
            {
                return user.ProfileImageBytes;
            }

            return new byte[0];
        }

        /// <summary>
        /// Yields null when DbMain or its User table is unavailable, or when no row has that server
        /// ID.
        /// </summary>
        public User GetUserById(int id)
        {
            if (_connection.DbMain != null && _connection.DbMain.User != null)
            {
                return _connection.DbMain.User.FirstOrDefault(u => u.ID == id);
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetUserById, but it matches the locally assigned MobileID instead of the
        /// server ID.
        /// </summary>
        public User GetUserByMobileId(int mobileId)
        {
            if (_connection.DbMain != null && _connection.DbMain.User != null)
            {
                return _connection.DbMain.User.FirstOrDefault(u => u.MobileID == mobileId);
            }

            return null;
        }

        /// <summary>
        /// Besides answering the question, it copies the stored MobileID onto the incoming user, so
        /// the record rewritten by UpdateUser keeps the mobile ID already held locally.
        /// </summary>
        private bool CheckUserExists(User user)
        {
            if (_connection.DbMain != null && _connection.DbMain.User != null)
            {
                User existingUser = _connection.DbMain.User.FirstOrDefault(u => u.ID == user.ID);
                if (existingUser != null)
                {
                    user.MobileID = existingUser.MobileID;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Existence is decided by server ID only. Both branches then go on to rewrite the user's
        /// form assignments.
        /// </summary>
        public void InsertUpdateUser(User user)
        {
            if (CheckUserExists(user))
            {
                UpdateUser(user);
            }
            else
            {
                InsertUser(user);
            }
        }

        private void InsertUser(User user)
        {
            _connection.DbMain.Insert(user);
            UpdateAssignedForms(user);
        }

        void UpdateUser(User user)
        {
            _connection.DbMain.Update(user);
            UpdateAssignedForms(user);
        }

        /// <summary>
        /// Skipped when AssignedForms is null, so the existing rows stay untouched. An empty list
        /// deletes all of the user's rows and inserts none. With AssignedForms [3, 7], the old rows
        /// are removed and exactly the rows (ID, 3) and (ID, 7) remain.
        /// </summary>
        private void UpdateAssignedForms(User user)
        {
            if (user != null && user.AssignedForms != null)
            {
                List<int> assigned = user.AssignedForms;
                // The old assignments are deleted before the inserts, so the stored rows always
                // mirror the list instead of accumulating.
                UserCustomForms.Delete(f => f.UserID == user.ID);
                foreach (int f in assigned)
                {
                    var customForm = new UserCustomForms
                    {
                        UserID = user.ID,
                        CustomFormID = f
                    };
                    _connection.DbMain.Insert(customForm);
                }
            }
        }

        /// <summary>
        /// Requires an existing user id, because the result of GetUserById is dereferenced
        /// directly. The save goes through the upsert, which also rewrites the form assignments
        /// when AssignedForms is set.
        /// </summary>
        public void UpdateUsersSyncDate(int userId)
        {
            var user = GetUserById(userId);
            user.LastSynced = DateTime.UtcNow;
            InsertUpdateUser(user);
        }

        /// <summary>
        /// The child and parent mobile ID pair identifies a link. No separate key is compared.
        /// </summary>
        private UserParent GetRelatedUserByParent(UserParent userParent)
        {
            if (_connection.DbMain != null && _connection.DbMain.UserParent != null)
            {
                return _connection.DbMain.UserParent.FirstOrDefault(u => u.ChildMobileID == userParent.ChildMobileID && u.ParentMobileID == userParent.ParentMobileID);
            }
            return null;
        }

        /// <summary>
        /// A found link whose ParentMobileID is 0 or less counts as missing, so a new row is
        /// inserted alongside it.
        /// </summary>
        public void InsertUpdateRelatedUser(UserParent userParent)
        {
            UserParent existing = GetRelatedUserByParent(userParent);
            if (existing != null && existing.ParentMobileID > 0)
            {
                UpdateRelatedUser(userParent);
            }
            else
            {
                InsertRelatedUser(userParent);
            }
        }

        private void InsertRelatedUser(UserParent userParent)
        {
            _connection.DbMain.Insert(userParent);
        }

        /// <summary>
        /// Replaces the link rather than updating it in place: every row with the same child/parent
        /// pair is deleted and then one new row is inserted, so duplicates of that pair collapse to
        /// a single row.
        /// </summary>
        void UpdateRelatedUser(UserParent userParent)
        {
            UserParent.Delete(u => u.ChildMobileID == userParent.ChildMobileID && u.ParentMobileID == userParent.ParentMobileID);
            _connection.DbMain.Insert(userParent);
        }

        /// <summary>
        /// Compares ParentMobileID with the value passed in. GetLearners passes a user's mobile ID
        /// here, not a server ID.
        /// </summary>
        private List<UserParent> GetLearnerIdsForRelated(int id)
        {
            return _connection.DbMain.UserParent.Where(up => up.ParentMobileID == id).ToList();
        }

        /// <summary>
        /// Turns the related user's server ID into a mobile ID, collects the child mobile IDs from
        /// the link table, and loads those users with the app-state filters applied. The method
        /// dereferences the user, so an unknown id cannot be used.
        /// </summary>
        private List<User> GetLearners(int id)
        {
            var user = GetUserById(id);
            var mobileId = user.MobileID;
            var childList = GetLearnerIdsForRelated(mobileId).Select(t => t.ChildMobileID).ToList();
            // The parsed constant serves two purposes: it is the default lower bound of the sync
            // window, and it is the cutoff for the never-synced filter.
            var earliestDate = DateTime.Parse(Constants.StringConstants.EARLIEST_DATE);
            var syncPeriod = earliestDate;
            var classroomID = _appStateHolder.FilterByClassID;

            // The flags are applied with a fixed precedence: month, then week, then today, then
            // the earliest date. If both SyncToday and SyncLastWeek are set, the window becomes
            // the last 7 days, because the later assignment wins.
            if (_appStateHolder.SyncToday)
                syncPeriod = DateTime.UtcNow.AddDays(-1);
            if (_appStateHolder.SyncLastMonth)
                syncPeriod = DateTime.UtcNow.AddMonths(-1);
            else if (_appStateHolder.SyncLastWeek)
                syncPeriod = DateTime.UtcNow.AddDays(-7);

            List<User> users;

            // The classroom filter applies only when FilterByClassID is positive. ShowAll ignores
            // dates, SyncNever keeps users synced at or before the earliest date, and any other
            // case keeps users synced within the window. Every branch sorts the most recently
            // synced first and breaks ties by last name.
            if (_appStateHolder.FilterByClassID > 0)
            {
                if (_appStateHolder.ShowAll)
                {
                    users = User.Where(u => childList.Contains(u.MobileID))
                        .Where(u => u.ClassroomID == classroomID)
                        .OrderByDescending(o => o.LastSynced)
                        .ThenBy(o => o.LastName)
                        .ToList();
                }
                else if (_appStateHolder.SyncNever)
                {
                    users = User.Where(u => childList.Contains(u.MobileID))
                        .Where(u => u.ClassroomID == classroomID)
                        .Where(u => u.LastSynced <= earliestDate)
                        .OrderByDescending(o => o.LastSynced)
                        .ThenBy(o => o.LastName)
                        .ToList();
                }
                else
                {
                    users = User.Where(u => childList.Contains(u.MobileID))
                        .Where(u => u.ClassroomID == classroomID)
                        .Where(u => u.LastSynced >= syncPeriod)
                        .OrderByDescending(o => o.LastSynced)
                        .ThenBy(o => o.LastName)
                        .ToList();
                }
            }
            else
            {
                if (_appStateHolder.ShowAll)
                {
                    users = User.Where(u => childList.Contains(u.MobileID))
                        .OrderByDescending(o => o.LastSynced)
                        .ThenBy(o => o.LastName)
                        .ToList();
                }
                else if (_appStateHolder.SyncNever)
                {
                    users = User.Where(u => childList.Contains(u.MobileID))
                        .Where(u => u.LastSynced <= earliestDate)
                        .OrderByDescending(o => o.LastSynced)
                        .ThenBy(o => o.LastName)
                        .ToList();
                }
                else
                {
                    users = User.Where(u => childList.Contains(u.MobileID))
                        .Where(u => u.LastSynced >= syncPeriod)
                        .OrderByDescending(o => o.LastSynced)
                        .ThenBy(o => o.LastName)
                        .ToList();
                }
            }

            return users;
        }

        /// <summary>
        /// Finds the link between the learner and the learner's default assessor, matched on mobile
        /// IDs. Returns null when the default assessor is not a stored user or when no such link
        /// exists.
        /// </summary>
        private UserParent GetUserParent(User user)
        {
            var defaultAssessorMobileId = GetUserById(user.DefaultAssessorID)?.MobileID;

            if (defaultAssessorMobileId != null)
            {
                var parentMobileId = defaultAssessorMobileId;

                return UserParent.Where(u => u.ChildMobileID == user.MobileID && u.ParentMobileID == parentMobileId).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// The archive flags come from the Deprecated value of the assessor link. Learners with no
        /// such link are marked not archived. The flags are set only on the returned objects and
        /// are not saved.
        /// </summary>
        public List<User> GetLearnersByRelated(int id)
        {
            var learners = GetLearners(id);
            var users = new List<User>();
            foreach (var learner in learners)
            {
                UserParent userParent = GetUserParent(learner);

                if (userParent != null)
                {
                    learner.ArchivedStatus = userParent.Deprecated ? "Learner Archived" : "";
                    learner.Archived = userParent.Deprecated;
                }
                else
                {
                    learner.ArchivedStatus = "";
                    learner.Archived = false;
                }
                users.Add(learner);
            }

            return users;
        }

        /// <summary>
        /// Filters by a case-insensitive substring match on first or last name. For example, the
        /// search "an" matches "Dana". Archive flags are then set exactly as in
        /// GetLearnersByRelated.
        /// </summary>
        public List<User> GetLearnersByRelatedUsingSearch(int id, string search)
        {
            var learners = GetLearners(id);
            var users = new List<User>();
            foreach (var learner in learners)
            {
                UserParent userParent = GetUserParent(learner);

                if (learner.FirstName.ToUpper().Contains(search.ToUpper()) || learner.LastName.ToUpper().Contains(search.ToUpper()))
                {
                    if (userParent != null)
                    {
                        learner.ArchivedStatus = userParent.Deprecated ? "Learner Archived" : "";
                        learner.Archived = userParent.Deprecated;
                    }
                    else
                    {
                        learner.ArchivedStatus = "";
                        learner.Archived = false;
                    }
                    users.Add(learner);
                }
            }

            return users;
        }


        /// <summary>
        /// Projects the user's assignment rows to their CustomFormID values. Returns an empty list
        /// when the user has no rows.
        /// </summary>
        public List<int> GetAssignedFormsForUser(User user)
        {
            var forms = UserCustomForms.Where(f => f.UserID == user.ID).ToList();
            var assigned = new List<int>();
            foreach (var form in forms)
            {
                assigned.Add(form.CustomFormID);
            }
            return assigned;
        }
    }
}
