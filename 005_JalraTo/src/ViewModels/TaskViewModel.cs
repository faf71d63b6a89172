/*
 * Lists the tasks held in the local store and refreshes them from the server each time the page
 * appears. OnAppearing fills Tasks from storage at once, then asks the base class to renew the
 * session, after which PerformSync subscribes to the task service's success and error events and
 * starts the download. Either callback unsubscribes both handlers and, on the main thread, clears
 * Busy and then reloads the list or shows the error text.
 */
using System;
using System.Collections.ObjectModel;
using Ninject;
using Meldaro.Api.Responses;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// The assessor's tasks, opened from Settings: the stored ones are listed, then the tasks are
    /// downloaded and the list is shown again.
    /// </summary>
    public class TaskViewModel : BaseViewModel
    {
        /// <summary>
        /// Both services are taken from the app's Ninject container as the view model is built, so
        /// the container must be set up before this page is created.
        /// </summary>
        private readonly ITaskUtilService _taskUtilService = App.Container.Get<ITaskUtilService>();
        private readonly ITaskDataService _taskDataService = App.Container.Get<ITaskDataService>();

        private string _errorMessage = "";

        public ObservableCollection<Task> Tasks { get; } = new ObservableCollection<Task>();

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public TaskViewModel()
        {
            Title = "Tasks";
        }

        public void OnAppearing()
        {
            ShowTasks();
            // The download runs once the session is renewed, in PerformSync.
            RenewSessionTokenFirst();
        }

        public void OnDisappearing()
        {
        }

        public override void PerformSync()
        {
            ErrorMessage = "Downloading tasks";
            // Handlers are attached for each download and removed in both callbacks, so a page
            // that appears again does not end up with a second pair firing.
            _taskUtilService.OnUtilSyncSuccess += OnSyncSuccessCallback;
            _taskUtilService.OnUtilSyncError += OnSyncErrorCallback;
            _taskUtilService.SyncTasksDown();
        }

        private void OnSyncSuccessCallback(object sender, EventArgs e)
        {
            _taskUtilService.OnUtilSyncSuccess -= OnSyncSuccessCallback;
            _taskUtilService.OnUtilSyncError -= OnSyncErrorCallback;
            // Must Update UI in the main thread
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                ErrorMessage = "";
                ShowTasks();
            });
        }

        private void OnSyncErrorCallback(object sender, ErrorEventArgs e)
        {
            _taskUtilService.OnUtilSyncSuccess -= OnSyncSuccessCallback;
            _taskUtilService.OnUtilSyncError -= OnSyncErrorCallback;
            Device.BeginInvokeOnMainThread(() =>
            {
                Busy = false;
                ErrorMessage = e.Message;
            });
        }

        private void ShowTasks()
        {
            // Clearing first keeps a reload from listing each stored task twice.
            Tasks.Clear();
            foreach (var task in _taskDataService.GetAllTasks())
            {
                Tasks.Add(task);
            }
        }
    }
}
