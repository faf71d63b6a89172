/*
 * Declares a contract that records an error from a code, message and body, and reads errors back
 * by mobile ID or as lists.
 */
namespace Meldaro.Services.Database.Interfaces
{
    using System.Collections.Generic;

    using Meldaro.Models.Database;

    public interface IErrorDataService
    {
        Error InsertError(int code, string message, string body);

        Error GetErrorByMobileID(int mobileID);

        List<Error> GetErrors();

        List<Error> GetWarnings();
    }
}
