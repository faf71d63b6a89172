/*
 * Declares error handling and message collection. Messages are grouped into general, assessment,
 * review, plan and CDF sets, and each set has its own clear, add and did-error calls. DisplayAlert
 * and DisplayCDFAlert take a Xamarin.Forms Page to show the alert on. Log takes a raw Exception
 * rather than error event args.
 */
using System;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Models.Models;
using Xamarin.Forms;

namespace Meldaro.Services.Util.Interfaces
{
    using Api = Meldaro.Api;
	public interface IErrorUtilService
	{
		void Handle(object sender, ErrorHandler<Api.Responses.ErrorEventArgs> handler, Api.Responses.ErrorEventArgs e);
		void Log(Exception e);
		Meldaro.Models.Models.DialogInfo GetDialogMessage(Meldaro.Enums.DialogCategory concerning, Api.Responses.ErrorEventArgs e);

		void ClearErrorMessages();
		void AddErrorMessage(string message, string body);
		void AddFeedbackErrorMessage(string message, string body);
		/// <summary>
		/// Every add call that takes error args also takes the sender and a gaString.
		/// </summary>
		void AddErrorMessage(object sender, Api.Responses.ErrorEventArgs e, string gaString);
		bool DidError();

		void ClearAssessmentErrorMessages();
		void AddAssessmentErrorMessage(object sender, Api.Responses.ErrorEventArgs e, string gaString);
		bool AssessmentDidError();

		void ClearReviewErrorMessages();
		void AddReviewErrorMessage(object sender, Api.Responses.ErrorEventArgs e, string gaString);
		bool ReviewDidError();

		void ClearPlanErrorMessages();
		void AddPlanErrorMessage(object sender, Api.Responses.ErrorEventArgs e, string gaString);
		bool PlanDidError();

		void ClearCDFErrorMessages();
		void AddCDFErrorMessage(object sender, Api.Responses.ErrorEventArgs e, string gaString);
		bool CDFDidError();
		void ShowCDFInConsole();

		void DisplayAlert(Page page);
		void DisplayCDFAlert(Page page);

		/// <summary>
		/// Stores a message against a user id rather than against the in-memory sets above.
		/// </summary>
		void AddMessageToDb(object sender, int userId, string Message);
	}
}
