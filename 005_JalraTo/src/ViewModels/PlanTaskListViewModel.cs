/*
 * Shows the current plan's tasks and opens the editor matching each task's type. OnAppearing
 * reloads the plan, decides whether it may be edited, and rebuilds Tasks. Before navigating, the
 * add and select commands put the task to open in _appStateHolder.PlanTaskMobileID, with 0 for a
 * new task. Only adding is gated by Enabled; selecting a task, Next and Back always navigate.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Ninject;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the plan's activity and assessment tasks, the step after the plan overview. A task is
    /// added or opened on the page for its type; Next goes on to the plan's attachments.
    /// </summary>
    public class PlanTaskListViewModel : PlanBaseViewModel
    {
        private readonly IPlanTaskDataService _planTaskDataService = App.Container.Get<IPlanTaskDataService>();

        /// <summary>
        /// The first two labels are the action sheet's buttons and must match the switch cases in
        /// OnAddTaskButtonCommand exactly, or the choice navigates nowhere. "Cancel" is an ordinary
        /// button here and matches no case.
        /// </summary>
        string[] _taskTypes =
            {
                "Activity task",
                "Assessment task",
                "Cancel"
            };

        public ICommand AddTaskButtonCommand => new Command(OnAddTaskButtonCommand);
        public ICommand SelectTaskButtonCommand => new Command(OnSelectTaskButtonCommand);
        public ICommand NextButtonCommand => new Command(OnNextButtonCommand);
        public ICommand BackButtonCommand => new Command(OnBackButtonCommand);

        /// <summary>
        /// Get-only and refilled in place, so the bound list keeps the same collection instance.
        /// </summary>
        public ObservableCollection<PlanTask> Tasks { get; } = new ObservableCollection<PlanTask>();

        public PlanTaskListViewModel()
        {
            Title = "Plan Tasks";
        }

        /// <summary>
        /// Reloads on every appearing: a task page's Create pops back to this list with
        /// GoBackAsyncTo after saving the task.
        /// </summary>
        public void OnAppearing()
        {
            Plan = _planUtilService.LoadPlan(0);
            // Editing is off when the assessor may not edit or the plan is already sync ready.
            Enabled = _planUtilService.WithAssessorCanEdit(Plan) && !Plan.SyncReady;
            UpdatePanelAndButtons();

            Tasks.Clear();
            // Any task type other than the two activity types is labelled Assessment.
            foreach (PlanTask task in _planTaskDataService.GetAllPlanTasksByPlanMobileID(Plan.MobileID))
            {
                task.TypeString = IsActivity(task) ? "Activity" : "Assessment";
                Tasks.Add(task);
            }
        }

        public void OnDisappearing()
        {
        }

        private async void OnAddTaskButtonCommand()
        {
            if (!Enabled)
            {
                return;
            }
            // With null title, cancel and destruction, only the _taskTypes labels are buttons, and
            // the chosen label comes back as text.
            string action = await MainPage.DisplayActionSheet(null, null, null, _taskTypes);
            // 0 tells the task page to create a new task.
            _appStateHolder.PlanTaskMobileID = 0;
            // Any result other than the two task labels, such as "Cancel", leaves the page where
            // it is; the ID has still been reset to 0.
            switch (action)
            {
                case "Activity task": await _navigationService.NavigateToAsync<PlanActivityTaskViewModel>(this); break;
                case "Assessment task": await _navigationService.NavigateToAsync<PlanAssessmentTaskViewModel>(this); break;
            }
        }

        private async void OnSelectTaskButtonCommand(object obj)
        {
            if (obj is PlanTask task)
            {
                // The selected task's MobileID tells the task page which existing task to open.
                _appStateHolder.PlanTaskMobileID = task.MobileID;
                // This uses the same test as the type label, so a task shown as Activity always
                // opens the activity page.
                if (IsActivity(task))
                {
                    await _navigationService.NavigateToAsync<PlanActivityTaskViewModel>(this);
                }
                else
                {
                    await _navigationService.NavigateToAsync<PlanAssessmentTaskViewModel>(this);
                }
            }
        }

        private async void OnNextButtonCommand()
        {
            await _navigationService.NavigateToAsync<PlanAttachmentsViewModel>(this);
        }

        private async void OnBackButtonCommand()
        {
            await _navigationService.GoBackAsync();
        }

        private static bool IsActivity(PlanTask task)
        {
            // Only these two enum values count as activity; every other type is treated as an
            // assessment.
            return task.Type == PlanTaskType.OldActivity || task.Type == PlanTaskType.NewActivity;
        }
    }
}
