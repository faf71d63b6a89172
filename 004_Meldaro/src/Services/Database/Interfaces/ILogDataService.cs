/*
 * Declares a contract for writing log entries and reading the database creation time.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System;

    using Meldaro.Models.Database;

    public interface ILogDataService
    {
        void Insert(Log log);

        void InsertLog(string text);

        DateTime GetDatabaseCreated();
    }
}
