using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using System;
using System.Collections.Generic;

namespace Meldaro.Services.Api.Interfaces
{
    /// <summary>
    /// Downloads written question forms and reports the result through events.
    /// </summary>
    public interface IWrittenQuestionFormApiService
    {
        event EventHandler<List<WrittenQuestionForm>> OnSyncWrittenQuestionFormSuccess;
        event ErrorHandler<ErrorEventArgs> OnSyncWrittenQuestionFormError;

        void Sync();
    }
}
