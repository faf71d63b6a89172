/*
 * Downloads data for the assessor's organisation and for the chosen learners as a chain of
 * callbacks rather than a loop. Each step hands one util service's sync to Once, which waits for
 * that service's success or error event and then calls the next step on the main thread. The Sync
 * button checks the selection and the ranges, then renews the session token. PerformSync then
 * starts the 15 organisation syncs if the assessor row is ticked, followed by the 7 learner syncs
 * for each ticked learner. Progress, the cancel flag and the global assessment range are shared by
 * every step; Finish restores the range and opens the Continue button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using JalraTo.Models;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Ninject;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Syncs the learners chosen on the learner list (AppStateHolder.SelectedUsers); its page is
    /// AssessorLearnersSyncView. The organisation's data comes down first, then each learner's,
    /// one util sync at a time; a learner whose sync fails is marked failed and the next one goes on.
    /// </summary>
    public class AssessorLearnersSyncViewModel : BaseViewModel
    {
        #region External Bindings
        public ICommand SyncButtonCommand => new Command(OnSyncButtonCommand);
        public ICommand ContinueButtonCommand => new Command(OnContinueButtonCommand);
        public ICommand CancelButtonCommand => new Command(OnCancelButtonCommand);
        #endregion

        /// <summary>
        /// _userDataService lists the learners when the organisation phase finds no rows; each of
        /// the other services backs one or more steps in the sync lists built in the constructor.
        /// </summary>
        readonly IUserDataService _userDataService = App.Container.Get<IUserDataService>();
        readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        readonly ISettingUtilService _settingUtilService = App.Container.Get<ISettingUtilService>();
        readonly IClassroomUtilService _classroomUtilService = App.Container.Get<IClassroomUtilService>();
        readonly IMethodUtilService _methodUtilService = App.Container.Get<IMethodUtilService>();
        readonly ITermUtilService _termUtilService = App.Container.Get<ITermUtilService>();
        readonly IOutcomeUtilService _outcomeUtilService = App.Container.Get<IOutcomeUtilService>();
        readonly ILearnerStatusUtilService _learnerStatusUtilService = App.Container.Get<ILearnerStatusUtilService>();
        readonly IAssessmentTemplateUtilService _assessmentTemplateUtilService = App.Container.Get<IAssessmentTemplateUtilService>();
        readonly IWrittenQuestionFormUtilService _writtenQuestionFormUtilService = App.Container.Get<IWrittenQuestionFormUtilService>();
        readonly IPlanTemplateUtilService _planTemplateUtilService = App.Container.Get<IPlanTemplateUtilService>();
        readonly IPlanTemplateTaskUtilService _planTemplateTaskUtilService = App.Container.Get<IPlanTemplateTaskUtilService>();
        readonly ITaskUtilService _taskUtilService = App.Container.Get<ITaskUtilService>();
        readonly ICustomFormDataUtilService _customFormDataUtilService = App.Container.Get<ICustomFormDataUtilService>();
        /// <summary>
        /// _reviewUtilService backs two steps through separate events: review types in the
        /// organisation list and reviews in the learner list. So one step's handlers never hear the
        /// other step's outcome.
        /// </summary>
        readonly IReviewUtilService _reviewUtilService = App.Container.Get<IReviewUtilService>();
        readonly IStandardUtilService _standardUtilService = App.Container.Get<IStandardUtilService>();
        readonly ILearningAimUtilService _learningAimUtilService = App.Container.Get<ILearningAimUtilService>();
        readonly IVisitUtilService _visitUtilService = App.Container.Get<IVisitUtilService>();
        readonly IAssessmentUtilService _assessmentUtilService = App.Container.Get<IAssessmentUtilService>();
        readonly IPlanTaskUtilService _planTaskUtilService = App.Container.Get<IPlanTaskUtilService>();
        readonly IPlanUtilService _planUtilService = App.Container.Get<IPlanUtilService>();

        /// <summary>
        /// The single assessor row; its IsSelected decides whether the organisation phase runs, and
        /// its SetRanges result decides whether the sync may start.
        /// </summary>
        private readonly SyncAssessorDisplayItem _assessor;
        /// <summary>
        /// Each entry starts one organisation-wide sync and calls the callback it is given with
        /// true on success or false on error.
        /// </summary>
        private readonly List<Action<Action<bool>>> _organisationSyncs;
        /// <summary>
        /// Like the organisation list, but each entry also takes the ID of the learner to sync.
        /// </summary>
        private readonly List<Action<int, Action<bool>>> _learnerSyncs;
        /// <summary>
        /// The global AssessmentRange as PerformSync found it; it is the fallback for a learner
        /// whose range does not parse and the value Finish puts back.
        /// </summary>
        private int _assessmentDays;
        /// <summary>
        /// The number of steps finished, whether they succeeded or failed; Done turns it into
        /// ProgressValue.
        /// </summary>
        private int _syncsDone;
        /// <summary>
        /// Set by Cancel and cleared by the Sync button; the chain reads it only between steps.
        /// </summary>
        private bool _cancelled;

        #region Bindable Properties
        private bool _selectAll = true;
        public bool SelectAll
        {
            get => _selectAll;
            set => SetProperty(ref _selectAll, value);
        }

        /// <summary>
        /// Holds exactly the one assessor row, so the assessor shows in a list like the learners.
        /// </summary>
        public ObservableCollection<SyncAssessorDisplayItem> SyncAssessorDisplayItemsUI { get; }
        public ObservableCollection<SyncLearnerDisplayItem> SyncLearnerDisplayItemsUI { get; }

        private string _learnerBeingSynced;
        public string LearnerBeingSynced
        {
            get => _learnerBeingSynced;
            set => SetProperty(ref _learnerBeingSynced, value);
        }

        private double _progressValue;
        public double ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }

        /// <summary>
        /// Sync starts enabled, and Continue starts disabled and hidden; Finish flips all three,
        /// and nothing here turns Sync back on.
        /// </summary>
        private bool _syncButtonEnabled = true;
        public bool SyncButtonEnabled
        {
            get => _syncButtonEnabled;
            set => SetProperty(ref _syncButtonEnabled, value);
        }

        private bool _continueButtonEnabled;
        public bool ContinueButtonEnabled
        {
            get => _continueButtonEnabled;
            set => SetProperty(ref _continueButtonEnabled, value);
        }

        private bool _continueButtonVisible;
        public bool ContinueButtonVisible
        {
            get => _continueButtonVisible;
            set => SetProperty(ref _continueButtonVisible, value);
        }

        // The page shows the assessor's ranges twice, in the assessor's row and below the
        // learners; both edit the one row.
        public string AssessmentRange { get => _assessor.AssessmentRange; set => _assessor.AssessmentRange = value; }
        /// <summary>
        /// These setters write to the row without raising a change here; the page learns of a
        /// change through the row's PropertyChanged, which the constructor forwards.
        /// </summary>
        public string ReviewFromRange { get => _assessor.ReviewFromRange; set => _assessor.ReviewFromRange = value; }
        public string ReviewToRange { get => _assessor.ReviewToRange; set => _assessor.ReviewToRange = value; }
        public string ReviewVisitDefaultPeriod { get => _assessor.ReviewVisitDefaultPeriod; set => _assessor.ReviewVisitDefaultPeriod = value; }
        public string PlanFromRange { get => _assessor.PlanFromRange; set => _assessor.PlanFromRange = value; }
        public string PlanToRange { get => _assessor.PlanToRange; set => _assessor.PlanToRange = value; }
        #endregion

        public AssessorLearnersSyncViewModel()
        {
            _assessor = new SyncAssessorDisplayItem(_appStateHolder)
            {
                ElementName = _appStateHolder.LoggedInUser?.FullName
            };
            // Re-raises each change on the row under the same property name, which is what
            // refreshes the pass-through range properties bound below the learners.
            _assessor.PropertyChanged += (sender, e) => OnPropertyChanged(e.PropertyName);
            SyncAssessorDisplayItemsUI = new ObservableCollection<SyncAssessorDisplayItem> { _assessor };
            // A copy: the list page clears its selection, the same list, when it shows again.
            SyncLearnerDisplayItemsUI = new ObservableCollection<SyncLearnerDisplayItem>(
                (_appStateHolder.SelectedUsers ?? new List<object>()).OfType<User>().Select(LearnerItem));

            // The organisation syncs run in list order. Each entry removes its handlers when its
            // outcome arrives, so the same service can take part again in a later run.
            _organisationSyncs = new List<Action<Action<bool>>>
            {
                done => Once<EventArgs>(h => _organisationUtilService.OnUtilSyncSuccess += h, h => _organisationUtilService.OnUtilSyncSuccess -= h,
                    h => _organisationUtilService.OnUtilSyncError += h, h => _organisationUtilService.OnUtilSyncError -= h, _organisationUtilService.Sync, done),
                done => Once<EventArgs>(h => _settingUtilService.OnUtilSyncSuccess += h, h => _settingUtilService.OnUtilSyncSuccess -= h,
                    h => _settingUtilService.OnUtilSyncError += h, h => _settingUtilService.OnUtilSyncError -= h, _settingUtilService.Sync, done),
                done => Once<EventArgs>(h => _classroomUtilService.OnUtilSyncSuccess += h, h => _classroomUtilService.OnUtilSyncSuccess -= h,
                    h => _classroomUtilService.OnUtilSyncError += h, h => _classroomUtilService.OnUtilSyncError -= h, _classroomUtilService.Sync, done),
                done => Once<EventArgs>(h => _methodUtilService.OnUtilSyncSuccess += h, h => _methodUtilService.OnUtilSyncSuccess -= h,
                    h => _methodUtilService.OnUtilSyncError += h, h => _methodUtilService.OnUtilSyncError -= h, _methodUtilService.Sync, done),
                done => Once<EventArgs>(h => _termUtilService.OnUtilSyncSuccess += h, h => _termUtilService.OnUtilSyncSuccess -= h,
                    h => _termUtilService.OnUtilSyncError += h, h => _termUtilService.OnUtilSyncError -= h, _termUtilService.Sync, done),
                done => Once<List<Outcome>>(h => _outcomeUtilService.OnUtilSyncSuccess += h, h => _outcomeUtilService.OnUtilSyncSuccess -= h,
                    h => _outcomeUtilService.OnUtilSyncError += h, h => _outcomeUtilService.OnUtilSyncError -= h, _outcomeUtilService.Sync, done),
                done => Once<List<LearnerStatus>>(h => _learnerStatusUtilService.OnSyncLearnerStatusesSuccess += h, h => _learnerStatusUtilService.OnSyncLearnerStatusesSuccess -= h,
                    h => _learnerStatusUtilService.OnSyncLearnerStatusesError += h, h => _learnerStatusUtilService.OnSyncLearnerStatusesError -= h, _learnerStatusUtilService.SyncLearnerStatuses, done),
                done => Once<EventArgs>(h => _userUtilService.OnUtilSyncSuccess += h, h => _userUtilService.OnUtilSyncSuccess -= h,
                    h => _userUtilService.OnUtilSyncError += h, h => _userUtilService.OnUtilSyncError -= h, _userUtilService.SyncUsers, done),
                done => Once<EventArgs>(h => _assessmentTemplateUtilService.OnUtilSyncSuccess += h, h => _assessmentTemplateUtilService.OnUtilSyncSuccess -= h,
                    h => _assessmentTemplateUtilService.OnUtilSyncError += h, h => _assessmentTemplateUtilService.OnUtilSyncError -= h, _assessmentTemplateUtilService.Sync, done),
                done => Once<EventArgs>(h => _writtenQuestionFormUtilService.OnUtilSyncSuccess += h, h => _writtenQuestionFormUtilService.OnUtilSyncSuccess -= h,
                    h => _writtenQuestionFormUtilService.OnUtilSyncError += h, h => _writtenQuestionFormUtilService.OnUtilSyncError -= h, _writtenQuestionFormUtilService.Sync, done),
                done => Once<EventArgs>(h => _planTemplateUtilService.OnUtilSyncSuccess += h, h => _planTemplateUtilService.OnUtilSyncSuccess -= h,
                    h => _planTemplateUtilService.OnUtilSyncError += h, h => _planTemplateUtilService.OnUtilSyncError -= h, _planTemplateUtilService.Sync, done),
                done => Once<EventArgs>(h => _planTemplateTaskUtilService.OnUtilSyncSuccess += h, h => _planTemplateTaskUtilService.OnUtilSyncSuccess -= h,
                    h => _planTemplateTaskUtilService.OnUtilSyncError += h, h => _planTemplateTaskUtilService.OnUtilSyncError -= h, _planTemplateTaskUtilService.SyncPlanTemplateTasksDown, done),
                done => Once<EventArgs>(h => _taskUtilService.OnUtilSyncSuccess += h, h => _taskUtilService.OnUtilSyncSuccess -= h,
                    h => _taskUtilService.OnUtilSyncError += h, h => _taskUtilService.OnUtilSyncError -= h, _taskUtilService.SyncTasksDown, done),
                done => Once<EventArgs>(h => _customFormDataUtilService.OnSyncCustomFormUtilSuccess += h, h => _customFormDataUtilService.OnSyncCustomFormUtilSuccess -= h,
                    h => _customFormDataUtilService.OnSyncCustomFormUtilError += h, h => _customFormDataUtilService.OnSyncCustomFormUtilError -= h, _customFormDataUtilService.Sync, done),
                done => Once<EventArgs>(h => _reviewUtilService.OnUtilSyncReviewTypesSuccess += h, h => _reviewUtilService.OnUtilSyncReviewTypesSuccess -= h,
                    h => _reviewUtilService.OnUtilSyncReviewTypesError += h, h => _reviewUtilService.OnUtilSyncReviewTypesError -= h, _reviewUtilService.SyncReviewTypesDown, done)
            };

            // Visits come before the reviews and plans that link to them, and plan tasks before
            // the plans that list them.
            _learnerSyncs = new List<Action<int, Action<bool>>>
            {
                (id, done) => Once<EventArgs>(h => _standardUtilService.OnUtilSyncSuccess += h, h => _standardUtilService.OnUtilSyncSuccess -= h,
                    h => _standardUtilService.OnUtilSyncError += h, h => _standardUtilService.OnUtilSyncError -= h, () => _standardUtilService.Sync(id), done),
                (id, done) => Once<EventArgs>(h => _learningAimUtilService.OnUtilSyncSuccess += h, h => _learningAimUtilService.OnUtilSyncSuccess -= h,
                    h => _learningAimUtilService.OnUtilSyncError += h, h => _learningAimUtilService.OnUtilSyncError -= h, () => _learningAimUtilService.Sync(id), done),
                (id, done) => Once<List<Visit>>(h => _visitUtilService.OnUtilSyncSuccess += h, h => _visitUtilService.OnUtilSyncSuccess -= h,
                    h => _visitUtilService.OnUtilSyncError += h, h => _visitUtilService.OnUtilSyncError -= h, () => _visitUtilService.Sync(id), done),
                (id, done) => Once<EventArgs>(h => _assessmentUtilService.OnUtilSyncSuccess += h, h => _assessmentUtilService.OnUtilSyncSuccess -= h,
                    h => _assessmentUtilService.OnUtilSyncError += h, h => _assessmentUtilService.OnUtilSyncError -= h, () => _assessmentUtilService.SyncAssessmentsDown(id), done),
                (id, done) => Once<EventArgs>(h => _reviewUtilService.OnUtilSyncSuccess += h, h => _reviewUtilService.OnUtilSyncSuccess -= h,
                    h => _reviewUtilService.OnUtilSyncError += h, h => _reviewUtilService.OnUtilSyncError -= h, () => _reviewUtilService.SyncReviewsDown(id), done),
                (id, done) => Once<EventArgs>(h => _planTaskUtilService.OnUtilSyncSuccess += h, h => _planTaskUtilService.OnUtilSyncSuccess -= h,
                    h => _planTaskUtilService.OnUtilSyncError += h, h => _planTaskUtilService.OnUtilSyncError -= h, () => _planTaskUtilService.SyncPlanTasksDown(id), done),
                (id, done) => Once<EventArgs>(h => _planUtilService.OnUtilSyncSuccess += h, h => _planUtilService.OnUtilSyncSuccess -= h,
                    h => _planUtilService.OnUtilSyncError += h, h => _planUtilService.OnUtilSyncError -= h, () => _planUtilService.SyncPlansDown(id), done)
            };
        }

        /// <summary>
        /// Each learner row starts with the assessor's assessment range, as the text held when the
        /// row is made; later edits to the assessor's range do not change rows already made.
        /// </summary>
        private SyncLearnerDisplayItem LearnerItem(User learner)
        {
            return new SyncLearnerDisplayItem { Learner = learner, ElementName = learner.FullName, WorkAssessmentRange = AssessmentRange };
        }

        private async void OnSyncButtonCommand()
        {
            // The assessor row or at least one learner must be ticked; otherwise nothing runs.
            if (!_assessor.IsSelected && !SyncLearnerDisplayItemsUI.Any(l => l.IsSelected))
            {
                await MainPage.DisplayAlert("Sync Learners", "Please select what to sync.", "OK");
                return;
            }
            // A false result from SetRanges rejects the assessor's ranges. Every learner's range,
            // ticked or not, must parse as a whole number of zero or more: "14" and "0" pass,
            // while "-3", "2.5" and an empty box fail.
            if (!_assessor.SetRanges(_appStateHolder)
                || SyncLearnerDisplayItemsUI.Any(l => !int.TryParse(l.WorkAssessmentRange, out var days) || days < 0))
            {
                await MainPage.DisplayAlert("Sync Learners", "Please enter each range as a whole number of days (the visit period in minutes).", "OK");
                return;
            }
            // Cleared so that a cancel from an earlier run cannot stop this one at its first step.
            _cancelled = false;
            // The session is renewed first; PerformSync follows.
            RenewSessionTokenFirst();
        }

        public override void PerformSync()
        {
            // The first step and every bound property are set on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = true;
                // Saved so that SyncLearner can fall back to it and Finish can restore it after
                // the per-learner overrides.
                _assessmentDays = _appStateHolder.AssessmentRange;
                _syncsDone = 0;
                ProgressValue = 0;
                if (_assessor.IsSelected)
                {
                    // The organisation phase ends by calling SyncLearner(0), so the learner phase
                    // runs in both branches.
                    SyncOrganisation(0);
                }
                else
                {
                    SyncLearner(0);
                }
            });
        }

        /// <summary>
        /// Runs the organisation-wide syncs one after another, whatever each ends in, then the
        /// learners.
        /// </summary>
        private void SyncOrganisation(int index)
        {
            // A cancel is seen here, between steps, and ends the run before the learners are
            // reached.
            if (_cancelled)
            {
                Finish();
            }
            else if (index < _organisationSyncs.Count)
            {
                LearnerBeingSynced = $"Syncing {_assessor.ElementName}";
                // The outcome is ignored: a failed organisation sync is counted, and the next one
                // starts all the same.
                _organisationSyncs[index](ok => { Done(); SyncOrganisation(index + 1); });
            }
            else
            {
                // Sync all on a fresh login lists no one yet: the learners are those the user
                // sync has just stored.
                if (SyncLearnerDisplayItemsUI.Count == 0)
                {
                    // Rows added here were never checked by the Sync button's range check, which
                    // ran before they existed.
                    foreach (var learner in _userDataService.GetLearnersByRelated(_appStateHolder.UserID))
                    {
                        SyncLearnerDisplayItemsUI.Add(LearnerItem(learner));
                    }
                }
                SyncLearner(0);
            }
        }

        private void SyncLearner(int index)
        {
            // Going past the last row, or a cancel, ends the whole run.
            if (_cancelled || index >= SyncLearnerDisplayItemsUI.Count)
            {
                Finish();
                return;
            }
            var item = SyncLearnerDisplayItemsUI[index];
            // Unticked rows are passed over and add nothing to the progress.
            if (!item.IsSelected)
            {
                SyncLearner(index + 1);
                return;
            }
            LearnerBeingSynced = $"Syncing {item.ElementName}";
            // The row's flags are reset so that it shows only this run's outcome.
            item.SyncStarted = true;
            item.SyncSuccessful = false;
            item.SyncFailed = false;
            // The learner's own range becomes the global one for this learner's syncs: for
            // example, "30" sets AssessmentRange to 30, while text that does not parse falls back
            // to the saved value.
            _appStateHolder.AssessmentRange = int.TryParse(item.WorkAssessmentRange, out var days) ? days : _assessmentDays;
            SyncLearnerStep(index, 0);
        }

        /// <summary>
        /// The learner's syncs one after another; the first that fails marks the learner failed
        /// and the next learner goes on.
        /// </summary>
        private void SyncLearnerStep(int index, int step)
        {
            var item = SyncLearnerDisplayItemsUI[index];
            if (step < _learnerSyncs.Count)
            {
                // The step runs with the learner's user ID, and its callback chooses between the
                // learner's next step and the next learner.
                _learnerSyncs[step](item.Learner.ID, ok =>
                {
                    Done();
                    // A cancel during a step also ends up in the else branch, so that learner is
                    // marked failed, and Finish then reports the failure rather than "Sync
                    // cancelled".
                    if (ok && !_cancelled)
                    {
                        SyncLearnerStep(index, step + 1);
                    }
                    else
                    {
                        item.SyncStarted = false;
                        item.SyncFailed = true;
                        SyncLearner(index + 1);
                    }
                });
                return;
            }
            // Reached only after all seven steps have succeeded, so the last sync date is updated
            // only for fully synced learners.
            _userUtilService.UpdateUsersLastSyncDate(item.Learner.ID);
            item.SyncStarted = false;
            item.SyncSuccessful = true;
            SyncLearner(index + 1);
        }

        private void Done()
        {
            _syncsDone++;
            // The total is worked out again at every step. With the assessor and three learners
            // ticked it is 15 + 3 * 7 = 36, so after the organisation phase the bar stands at
            // 15/36, about 0.42. A learner that fails early never counts its skipped steps, so the
            // bar can stop short of 1; Finish then sets it to 1.
            var total = (_assessor.IsSelected ? _organisationSyncs.Count : 0) + SyncLearnerDisplayItemsUI.Count(l => l.IsSelected) * _learnerSyncs.Count;
            // Math.Max keeps a zero total from dividing by zero. Math.Min caps the ratio at 1 when
            // rows added after the organisation phase change the total.
            ProgressValue = Math.Min(1, (double)_syncsDone / Math.Max(1, total));
        }

        private void Finish()
        {
            // Undoes the last learner's override of the global range.
            _appStateHolder.AssessmentRange = _assessmentDays;
            var failed = SyncLearnerDisplayItemsUI.Where(l => l.SyncFailed).Select(l => l.ElementName).ToList();
            // A failure takes precedence in the message: any failed rows give "Sync failed for A,
            // B"; otherwise the message is "Sync cancelled" or "Sync complete".
            LearnerBeingSynced = failed.Count > 0 ? $"Sync failed for {string.Join(", ", failed)}" : _cancelled ? "Sync cancelled" : "Sync complete";
            ProgressValue = 1;
            Busy = false;
            SyncButtonEnabled = false;
            ContinueButtonEnabled = true;
            ContinueButtonVisible = true;
            _errorUtilService.DisplayAlert(MainPage);
        }

        /// <summary>
        /// Listens to one util sync's outcome for this call only, then starts it off the main
        /// thread, as the request queue waits as it sends. The outcome arrives off the main thread
        /// too; what follows runs on the main thread.
        /// </summary>
        private static void Once<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe,
            Action<ErrorHandler<ErrorEventArgs>> subscribeError, Action<ErrorHandler<ErrorEventArgs>> unsubscribeError, Action sync, Action<bool> done)
        {
            // Both start as null so that each lambda can capture both handlers and remove them.
            EventHandler<T> success = null;
            ErrorHandler<ErrorEventArgs> error = null;
            success = (sender, e) =>
            {
                // Both handlers come off at the first outcome, so a later sync on the same service
                // cannot call this step's done again.
                unsubscribe(success);
                unsubscribeError(error);
                Device.BeginInvokeOnMainThread(() => done(true));
            };
            error = (sender, e) =>
            {
                unsubscribe(success);
                unsubscribeError(error);
                Device.BeginInvokeOnMainThread(() => done(false));
            };
            // Subscribed before the sync starts, so an outcome raised straight away is not missed;
            // the chain moves on only when one of the two events is raised.
            subscribe(success);
            subscribeError(error);
            System.Threading.Tasks.Task.Run(sync);
        }

        private void OnCancelButtonCommand()
        {
            // The request under way still answers; the sync stops there.
            _cancelled = true;
            _loginApiService.CancelSync();
        }

        private async void OnContinueButtonCommand()
        {
            // The list listens only while it is shown, so the page goes first.
            await _navigationService.GoBackAsync();
            MessagingCenter.Send(this, "UpdateLearnersListMessage");
        }
    }
}
