/*
 * Runs the screen for creating a new review. When the screen appears it creates a review if none
 * is held, then Setup loads the start and end dates and times, the visit type picker and the
 * review type picker from the review and the organisation's review types. After setup, each change
 * to a date, time, location or visit type calls CheckCanEnableCreateButton, which writes the
 * screen values into the review, saves it and enables the create button only for a valid future
 * visit. Pressing create saves the review again and shows a dialogue whose buttons start the
 * review, schedule it and go back, or close the dialogue. Closing the screen deletes the review.
 */
using Meldaro.Models.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Meldaro.Enums;
using JalraTo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalraTo.ViewModels
{           
    public class ReviewCreateViewModel : ReviewBaseViewModel
    {
        /// <summary>
        /// Stays false while Setup assigns properties, so CheckCanEnableCreateButton and
        /// UpdateReview ignore those assignments and do not save a half-loaded review.
        /// </summary>
        private bool SetupComplete = false;

        private bool _canChangeReviewType;
        private Meldaro.Models.Database.ReviewType _selectedReviewType;
        private ObservableCollection<object> _reviewTypesUI;

        private ObservableCollection<object> _visitTypeUI;        
        private VisitTypeModel _selectedVisitType;
        private int _selectedVisitTypeIndex;
        private bool _showLocationTextField;


        private bool _createReviewButtonActive;

        private DateTime _startDate;
        private TimeSpan _startTime;
        private DateTime _endDate;
        private TimeSpan _endTime;
        private string _location;
        private bool _showDialogue;


        /// <summary>
        /// Each read of a command property builds a new Command bound to its handler.
        /// </summary>
        public ICommand CreateReviewButton
        {
            get => new Command(OnCreateReviewButton);
        }

        public ICommand StartReviewButton
        {
            get => new Command(OnStartReviewButton);
        }

        public ICommand ContinueLaterButton
        {
            get => new Command(OnContinueLaterButton);
        }

        public ICommand CancelDialogueButton
        {
            get => new Command(OnCancelDialogueButton);
        }


        public bool CanChangeReviewType
        {
            get => _canChangeReviewType;
            set => SetProperty(ref _canChangeReviewType, value);
        }

        public Meldaro.Models.Database.ReviewType SelectedReviewType
        {
            get => _selectedReviewType;
            set => SetProperty(ref _selectedReviewType, value);
        }

        public ObservableCollection<object> ReviewTypesUI
        {
            get => _reviewTypesUI;
            set => SetProperty(ref _reviewTypesUI, value);
        }


        public ObservableCollection<object> VisitTypeUI
        {
            get => _visitTypeUI;
            set => SetProperty(ref _visitTypeUI, value);
        }

        public VisitTypeModel SelectedVisitType
        {
            get => _selectedVisitType;
            // The location field is shown only for face-to-face visits and is hidden when nothing
            // is selected. The create button state is then checked again.
            set
            {
                SetProperty(ref _selectedVisitType, value);
                if (_selectedVisitType != null)
                {                    
                    ShowLocationTextField = _selectedVisitType.ID == VisitType.FACE_TO_FACE;
                }
                else
                {                    
                    ShowLocationTextField = false;
                }
                CheckCanEnableCreateButton();
            }
        }

        public int SelectedVisitTypeIndex
        {
            get => _selectedVisitTypeIndex;
            set => SetProperty(ref _selectedVisitTypeIndex, value);
        }

        public bool ShowLocationTextField
        {
            get => _showLocationTextField;
            set => SetProperty(ref _showLocationTextField, value);
        }





        public bool CreateReviewButtonActive
        {
            get => _createReviewButtonActive;
            set => SetProperty(ref _createReviewButtonActive, value);
        }
        
        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                SetProperty(ref _startDate, value);
                CheckCanEnableCreateButton();
            }
        }

        public TimeSpan StartTime
        {
            get => _startTime;
            set
            {
                SetProperty(ref _startTime, value);
                CheckCanEnableCreateButton();
            }
        }

        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                SetProperty(ref _endDate, value);
                CheckCanEnableCreateButton();
            }
        }

        public TimeSpan EndTime
        {
            get => _endTime;
            set
            {
                SetProperty(ref _endTime, value);
                CheckCanEnableCreateButton();
            }
        }

        public string Location
        {
            get => _location;
            set
            {
                // The equality check ends the loop that starts when UpdateReview clears Location.
                // Clearing it calls CheckCanEnableCreateButton, which runs UpdateReview again and
                // sets "" once more. That second assignment matches and is skipped.
                if (_location != value)
                {
                    SetProperty(ref _location, value);
                    CheckCanEnableCreateButton();
                }
            }
        }

        public bool ShowDialogue
        {
            get => _showDialogue;
            set
            {
                if (_showDialogue != value)
                {
                    SetProperty(ref _showDialogue, value);
                }
            }
        }


        /// <summary>
        /// Does nothing until Setup has finished. UpdateReview runs first, so the visit fields
        /// tested below hold the current picker values. This also means every check saves the
        /// review.
        /// </summary>
        private void CheckCanEnableCreateButton()
        {
            if (SetupComplete)
            {
                if (Review == null)
                {
                    CreateReviewButtonActive = false;
                }
                else
                {
                    UpdateReview();
                    // Both ends of the visit must be now or later in UTC, and the end must fall
                    // strictly after the start. The type must be face to face with a non-empty
                    // location, or remote. For example, a start at 10:00 tomorrow and an end at
                    // 09:00 tomorrow fails the end-after-start test.
                    if (
                            Review.Visit != null &&
                            Review.Visit.DateTo >= DateTime.UtcNow &&
                            Review.Visit.DateFrom >= DateTime.UtcNow &&
                            Review.Visit.DateTo > Review.Visit.DateFrom &&
                            Review.Visit.VisitTypeID != VisitType.NOT_SPECIFIED &&
                            (
                                (
                                    Review.Visit.VisitTypeID == VisitType.FACE_TO_FACE &&
                                    !string.IsNullOrEmpty(Review.Visit.Location)
                                ) ||
                                Review.Visit.VisitTypeID == VisitType.REMOTE
                            )
                        )
                    {
                        CreateReviewButtonActive = true;
                    }
                    else
                    {
                        CreateReviewButtonActive = false;
                    }
                }
            }
        }

        public ReviewCreateViewModel()
        {
            Title = "New Review";
        }
        
        /// <summary>
        /// Closing discards the draft. The review is deleted and ReviewMobileID in the app state is
        /// reset to 0 before returning to the reviews list.
        /// </summary>
        public override void OnNavigationCloseButton()
        {
            _reviewUtilService.DeleteReview(Review);
            _appStateHolder.ReviewMobileID = 0;
            NavigateBackToReviewsList();
        }

        /// <summary>
        /// When the service allows starting, the dialogue is closed and the latest values are saved
        /// before the review is started. The navigation then passes the review's MobileID.
        /// Otherwise an alert is shown and the screen stays as it is.
        /// </summary>
        private async void OnStartReviewButton(object obj)
        {
            if (_reviewUtilService.CanStartReview(Review))
            {
                ShowDialogue = false;
                UpdateReview();
                _reviewUtilService.StartReview(Review);
                await _navigationService.NavigateToAsync<ReviewOverviewViewModel>(Review.MobileID, this);
            }
            else
            {
                await MainPage.DisplayAlert("Unable to start Review", "You may need to do a standard, learning aims sync to start this review.", "Okay");
            }
        }

        private async void OnContinueLaterButton(object obj)
        {
            UpdateReview();
            // ScheduleReview returns a review, and that returned object replaces the one held
            // here.
            Review = _reviewUtilService.ScheduleReview(Review);
            ShowDialogue = false;
            await _navigationService.GoBackAsync();
        }

        private void OnCancelDialogueButton(object obj)
        {
            ShowDialogue = false;
        }


        private void OnCreateReviewButton(object obj)
        {
            // Presses while the button is inactive are ignored. Otherwise the review is saved
            // before the dialogue opens, so its choices act on current values.
            if (CreateReviewButtonActive)
            {                
                UpdateReview();
                ShowDialogue = true;
            }
        }
        
        /// <summary>
        /// Builds each end of the visit by adding the time picker's TimeSpan to the date picker's
        /// DateTime. For example, a date at midnight plus a time of 14:30 gives 14:30 that day in
        /// local time, which is then stored as UTC. ScheduledFor is set to the visit start.
        /// </summary>
        private void UpdateReview()
        {
            if (SetupComplete)
            {
                if (Review != null)
                {
                    DateTime fromTime = StartDate;
                    fromTime = fromTime.Add(StartTime);
                    DateTime toTime = EndDate;
                    toTime = toTime.Add(EndTime);

                    Review.ScheduledFor = fromTime.ToUniversalTime();
                    Review.Visit.DateFrom = fromTime.ToUniversalTime();
                    Review.Visit.DateTo = toTime.ToUniversalTime();

                    // With no visit type selected, the review keeps its existing visit type.
                    if (SelectedVisitType != null) Review.Visit.VisitTypeID = SelectedVisitType.ID;

                    if (Review.Visit.VisitTypeID == VisitType.FACE_TO_FACE)
                    {
                        Review.Visit.Location = Location;
                    }
                    else
                    {
                        // For any visit type other than face to face, the location is cleared on
                        // both the visit and the bound field.
                        Review.Visit.Location = "";
                        Location = "";
                    }

                    if (SelectedReviewType != null)
                    {
                        Review.ReviewTypeID = SelectedReviewType.ID;
                    }
                    else
                    {
                        // With no review type selected, the review gets type ID 0.
                        Review.ReviewTypeID = 0;
                    }

                    // SaveReview returns a review, and the view model keeps that returned object
                    // from then on.
                    Review = _reviewUtilService.SaveReview(Review);
                }
            }
        }

        private void Setup()
        {
            // The flags are reset before any property is set, so the setters called below do not
            // trigger checks or saves.
            SetupComplete = false;
            CreateReviewButtonActive = false;
            ShowDialogue = false;

            if (Review != null)
            {                
                // The picker values are read from the visit's stored UTC times converted to local
                // time. DateFrom and DateTo must hold values here.
                StartDate = Review.Visit.DateFrom.Value.ToLocalTime();
                StartTime = Review.Visit.DateFrom.Value.ToLocalTime().TimeOfDay;
                EndDate = Review.Visit.DateTo.Value.ToLocalTime();
                EndTime = Review.Visit.DateTo.Value.ToLocalTime().TimeOfDay;
            }


            VisitTypeUI = new ObservableCollection<object>
            {
                new VisitTypeModel() { ID = VisitType.NOT_SPECIFIED, Title = "Not Specified"},
                new VisitTypeModel() { ID = VisitType.FACE_TO_FACE, Title = "Face to face"},
                new VisitTypeModel() { ID = VisitType.REMOTE, Title = "Remote" }
            };

            // Selects the entry whose ID matches the review's visit type and records its position
            // for the index binding. If nothing matches, both selections are left as they were.
            int index = 0;
            foreach(object vt in VisitTypeUI)
            {
                VisitTypeModel vm = (VisitTypeModel)vt;
                if(vm.ID == Review.Visit.VisitTypeID)
                {
                    SelectedVisitType = vm;
                    SelectedVisitTypeIndex = index;
                    break;
                }

                index++;
            }





            // Both the default type and the full list are looked up by the organisation ID held in
            // the app state.
            Meldaro.Models.Database.ReviewType defaultReviewType = _reviewDataService.GetDefaultReviewTypeByOrganisationID(_appStateHolder.OrganisationID);
            List<Meldaro.Models.Database.ReviewType> reviewTypesFromDb = _reviewDataService.GetReviewTypesByOrganisationID(_appStateHolder.OrganisationID);            
            ReviewTypesUI = new ObservableCollection<object>();            

            //if no review type specified, use the organisation default...
            if (Review.ReviewTypeID == 0 && defaultReviewType != null)
            {
                Review.ReviewTypeID = defaultReviewType.ID;
            }
            else if (Review.ReviewTypeID == 0)
            {
                Review.ReviewTypeID = 0;
            }

            Meldaro.Models.Database.ReviewType newSelectedType = null;
            // Each picker entry is a new object carrying only the ID and a description with
            // suffixes. For example, a default type described as "Annual" appears as "Annual
            // [Default]". The selected review type is therefore one of these copies, and
            // UpdateReview reads only its ID.
            foreach (Meldaro.Models.Database.ReviewType rt in reviewTypesFromDb)
            {                
                string isDefault = rt.IsDefault ? " [Default]" : "";
                string isArchived = rt.IsArchived ? " [Archived]" : "";
                Meldaro.Models.Database.ReviewType temp = new Meldaro.Models.Database.ReviewType() { ID = rt.ID, Description = rt.Description + isDefault + isArchived };
                ReviewTypesUI.Add(temp);
                if (temp.ID == Review.ReviewTypeID)
                {
                    newSelectedType = temp;
                }
            }

            // If no listed type matches the review's type, the previous selection is kept.
            if (newSelectedType != null)
            {
                SelectedReviewType = newSelectedType;
            }

            // Setup is marked complete before the first check. That check both sets the button
            // state and saves the review.
            CanChangeReviewType = true;
            SetupComplete = true;
            CheckCanEnableCreateButton();            
        }

        public void OnAppearing()
        {
            // Nothing is reset while the app state reports that views are being popped. In that
            // case the screen keeps its current review and values.
            if (!_appStateHolder.PoppingViews)
            {
                SetupComplete = false;
                
                // A new review is created only when none is held, so an existing review is
                // reloaded rather than replaced.
                if (Review == null)
                {
                    Review = _reviewUtilService.CreateReview();
                }

                Setup();
            }
        }

        public void OnDisappearing()
        {
            
        }
    }
}
