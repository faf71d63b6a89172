/*
 * Drives a modal filter page for the assessor's learner list. Every choice is written straight
 * into _appStateHolder: the classroom sets FilterByClassID and each flag maps to one shared value.
 * Because of this, settings outlive the page and a new instance starts from them. The constructor
 * lists classrooms behind an 'All Classes' entry with ID 0 and preselects the one matching the
 * stored filter. Show results closes the modal and sends UpdateLearnersListMessage, which
 * AssessorLearnersListViewModel handles while visible by rebuilding its list.
 */
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Ninject;

namespace JalraTo.ViewModels
{
    public class AssessorLearnersFilterViewModel : BaseViewModel
    {
        #region Properties
        #region External Bindings
        /// <summary>
        /// A new Command is built on every read of this property.
        /// </summary>
        public ICommand ShowResultsButtonCommand => new Command(OnShowResultsButtonCommand);
        public List<Classroom> ClassroomList { get; set; }
        readonly IClassroomDataService classroomDataService = App.Container.Get<IClassroomDataService>();


        private Classroom _selectedClassroom;
        public Classroom SelectedClassroom
        {
            get => _selectedClassroom;
            // The setter itself copies value.ID into shared state, so a selection made by the
            // constructor's matching loop also writes that same ID back.
            set
            {
                if (_selectedClassroom != value)
                {
                    _selectedClassroom = value;
                    _appStateHolder.FilterByClassID = value.ID;
                    OnPropertyChanged(nameof(SelectedClassroom));
                }
            }
        }

        private bool _today;
        /// <summary>
        /// Today, LastWeek, LastMonth, Never and ShowAll follow one pattern: the getter re-reads
        /// shared state into the backing field, and the setter compares against that copy before
        /// storing the new value in both places and notifying.
        /// </summary>
        public bool Today
        {
            get
            {
                _today = _appStateHolder.SyncToday;
                return _today;
            }
            set
            {
                if (_today != value)
                {
                    _today = value;
                    _appStateHolder.SyncToday = value;
                    OnPropertyChanged(nameof(Today));
                }
            }
        }

        private bool _lastWeek;
        public bool LastWeek
        {
            get
            {
                _lastWeek = _appStateHolder.SyncLastWeek;
                return _lastWeek;
            }
            set
            {
                if (_lastWeek != value)
                {
                    _lastWeek = value;
                    _appStateHolder.SyncLastWeek = value;
                    OnPropertyChanged(nameof(LastWeek));
                }
            }
        }

        private bool _lastMonth;
        public bool LastMonth
        {
            get
            {
                _lastMonth = _appStateHolder.SyncLastMonth;
                return _lastMonth;
            }
            set
            {
                if (_lastMonth != value)
                {
                    _lastMonth = value;
                    _appStateHolder.SyncLastMonth = value;
                    OnPropertyChanged(nameof(LastMonth));
                }
            }
        }

        private bool _never;
        public bool Never
        {
            get
            {
                _never = _appStateHolder.SyncNever;
                return _never;
            }
            set
            {
                if (_never != value)
                {
                    _never = value;
                    _appStateHolder.SyncNever = value;
                    OnPropertyChanged(nameof(Never));
                }
            }
        }

        private bool _showAll;
        public bool ShowAll
        {
            get
            {
                _showAll = _appStateHolder.ShowAll;
                return _showAll;
            }
            set
            {
                if (_showAll != value)
                {
                    _showAll = value;
                    _appStateHolder.ShowAll = value;
                    OnPropertyChanged(nameof(ShowAll));
                }
            }
        }
        #endregion

        #endregion

        public AssessorLearnersFilterViewModel()
        {
            classroomDataService.GetAllClasses();

            // 'All Classes' is an entry with ID 0 built here rather than fetched, placed first so
            // a stored FilterByClassID of 0 selects it.
            ClassroomList = new List<Classroom>()
            {
                new Classroom(){Name ="All Classes", ID= 0}
            };
            ClassroomList.AddRange(classroomDataService.GetAllClasses());

            // Null entries are skipped. If several classrooms share the stored ID, the last one
            // wins; with no match, SelectedClassroom stays null.
            foreach (var classroom in ClassroomList)
            {
                if (classroom!=null)
                {
                    if (classroom.ID == _appStateHolder.FilterByClassID)
                    {
                        SelectedClassroom = classroom;
                    }
                }
                
            }
        }
        private async void OnShowResultsButtonCommand(object obj)
        {

            // The modal is popped and awaited before the message is sent, so the list rebuilds
            // after the filter page has left the stack.
            await MainPage.Navigation.PopModalAsync();
            MessagingCenter.Send(this, "UpdateLearnersListMessage");

        }


        public void OnAppearing()
        {

        }
        public void OnDisappearing() { }
    }

}
