/*
 * Lists the stored visits of the learner selected in the app state and refreshes them from the
 * server when the page appears. OnAppearing shows what is stored, then the session renewal leads
 * to PerformSync, which hooks the visit service's events and syncs for the selected learner's ID.
 * The success callback does not use the visits it is handed; it reloads from storage, filtered
 * again by learner. The error callback shows the message instead. Both unhook both handlers first
 * and change bindable state only on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ninject;
using JalraTo.Models;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// The selected learner's visits, opened from Settings: the stored ones are listed, then the
    /// learner's visits are downloaded and the list is shown again.
    /// </summary>
    public class VisitsViewModel : BaseViewModel
    {
        private readonly IVisitUtilService _visitUtilService = App.Container.Get<IVisitUtilService>();
        private readonly IVisitDataService _visitDataService = App.Container.Get<IVisitDataService>();

        private string _errorMessage = "";

        public ObservableCollection<VisitUI> Visits { get; } = new ObservableCollection<VisitUI>();

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public VisitsViewModel()
        {
            Title = "Visits";
        }

        public void OnAppearing()
        {
            ShowVisits();
            // The download runs once the session is renewed, in PerformSync.
            RenewSessionTokenFirst();
        }

        public void OnDisappearing()
        {
        }

        public override void PerformSync()
        {
            ErrorMessage = "Downloading visits";
            _visitUtilService.OnUtilSyncSuccess += OnSyncSuccessCallback;
            _visitUtilService.OnUtilSyncError += OnSyncErrorCallback;
            // SelectedLearner must be set before the page appears, because both this call and
            // ShowVisits read its ID.
            _visitUtilService.Sync(_appStateHolder.SelectedLearner.ID);
        }

        private void OnSyncSuccessCallback(object sender, List<Visit> visits)
        {
            // Unhooking both handlers here means a later sync, started by another appearance, does
            // not run this page's callbacks twice.
            _visitUtilService.OnUtilSyncSuccess -= OnSyncSuccessCallback;
            _visitUtilService.OnUtilSyncError -= OnSyncErrorCallback;
            // Must Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                ErrorMessage = "";
                ShowVisits();
            });
        }

        private void OnSyncErrorCallback(object sender, ErrorEventArgs e)
        {
            _visitUtilService.OnUtilSyncSuccess -= OnSyncSuccessCallback;
            _visitUtilService.OnUtilSyncError -= OnSyncErrorCallback;
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                ErrorMessage = e.Message;
            });
        }

        private void ShowVisits()
        {
            Visits.Clear();
            // Every stored visit is read and then filtered here, so visits of other learners stay
            // in storage but are not listed.
            foreach (var visit in _visitDataService.GetAllVisits().Where(v => v.LearnerID == _appStateHolder.SelectedLearner.ID))
            {
                // Missing dates become DateTime.MinValue: a visit with DateFrom null and DateTo
                // set shows its real end and the minimum date as its start. ID takes VisitTypeID,
                // and Type is that same ID turned into text by the data service.
                Visits.Add(new VisitUI
                {
                    DateFrom = visit.DateFrom ?? DateTime.MinValue,
                    DateTo = visit.DateTo ?? DateTime.MinValue,
                    Location = visit.Location,
                    Type = _visitDataService.GetVisitTypeString(visit.VisitTypeID),
                    ID = visit.VisitTypeID,
                    Visit = visit
                });
            }
        }
    }
}
