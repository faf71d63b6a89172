/*
 * Declares a parameterless sync whose success event carries one Organisation, not a list.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IOrganisationApiService
    {
        event EventHandler<Organisation> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync();
    }
}
