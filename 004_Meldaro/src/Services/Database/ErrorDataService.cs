/*
 * Writes error records to the separate error database and reads them back. Each record is stamped
 * with the current user, the selected server and the local time from app state. GetErrors takes
 * codes of zero or above and GetWarnings takes only code -1, so codes below -1 appear in neither
 * list.
 */
using Meldaro.Models.Database;
using Meldaro.Models.Models.Interfaces;
using Meldaro.Services.Database.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Meldaro.Services.Database
{
    public class ErrorDataService : IErrorDataService
    {
        private readonly IDatabaseConnectionService _connection;
        private readonly IAppStateHolder _appStateHolder;
        private SQLite.TableQuery<Error> Error { get { return _connection.DbError.Error; } }


        public ErrorDataService(IDatabaseConnectionService databaseConnectionService, IAppStateHolder appStateHolder)
        {
            _connection = databaseConnectionService;
            _appStateHolder = appStateHolder;
        }



        public Error InsertError(int code, string message, string body)
        {
            var error = new Error()
            {
                UserID = _appStateHolder.UserID,
                ServerID = _appStateHolder.SelectedServer,
                CreatedOn = DateTime.Now,
                Message = message,
                Body = body,
                Code = code
            };

            // The same object is returned after Insert, so the caller gets the record as it stands
            // after saving.
            _connection.DbError.Insert(error);
            return error;
        }

        public Error GetErrorByMobileID(int mobileID)
        {
            return Error.FirstOrDefault(e => e.MobileID == mobileID);
        }

        public List<Error> GetErrors()
        {
            // Skips records with a MobileID of zero or less, and sorts newest first, with ServerID
            // descending breaking ties.
            return Error.Where(e => e.MobileID > 0 && e.Code >= 0).OrderByDescending(o => o.CreatedOn).ThenByDescending(o => o.ServerID).ToList();
        }

        public List<Error> GetWarnings()
        {
            return Error.Where(e => e.MobileID > 0 && e.Code == -1).OrderByDescending(o => o.CreatedOn).ThenByDescending(o => o.ServerID).ToList();
        }
    }
}
