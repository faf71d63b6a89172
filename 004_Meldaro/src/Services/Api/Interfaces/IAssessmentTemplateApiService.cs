/*
 * Declares a parameterless sync whose result arrives as a list of assessment templates through
 * OnSyncSuccess, or as a failure through OnSyncError.
 */
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    public interface IAssessmentTemplateApiService
    {
        event EventHandler<List<AssessmentTemplate>> OnSyncSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncError;

        void Sync();
    }
}
