/*
 * Lists the sections of one custom data form attached to the current review and sends the user on
 * to a section's controls. On each appearance, SetupUI resolves the form ID from shared app state
 * or from the navigation parameter, makes sure form data exists for the review, and wraps each
 * section control in a CustomDataFormUI row. A row can carry a warning flag and a completion tick
 * when the person holding the review matches the form tab currently showing. Selecting a row
 * writes the section's MobileID into _appStateHolder before navigating, so pages that read that
 * state depend on this order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Models;
using Xamarin.Forms;
using Ninject;

namespace JalraTo.ViewModels
{
    public class ReviewFormSectionsViewModel : ReviewBaseViewModel
    {
        // CDF
        public ICommand SelectCDFSectionButtonCommand => new Command(OnSelectCDFSectionButtonCommand);
        /// <summary>
        /// Used only for the title lookup. Sections and validation read CDF_FormSelectedID from app
        /// state, and the two can differ when Parameter is not an int.
        /// </summary>
        private int FormID;
        private ObservableCollection<CustomDataFormUI> _customDataFormSectionListUI;
        /// <summary>
        /// The setter raises no change notification, so SetupUI calls OnPropertyChanged itself
        /// after filling a new collection.
        /// </summary>
        public ObservableCollection<CustomDataFormUI> CustomDataFormSectionListUI
        {
            get => _customDataFormSectionListUI;
            set
            {
                _customDataFormSectionListUI = value;
            }
        }
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();
        private readonly ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();
        private readonly ICustomFormDataUtilService _customFormDataUtilService = App.Container.Get<ICustomFormDataUtilService>();

        public ICommand ShowErrorButtonCommand => new Command(OnShowErrorButtonCommand);

        public ReviewFormSectionsViewModel()
        {

        }

        /// <summary>
        /// Clears the CDF error messages, then validates just this row's section control. On
        /// failure it awaits the fixed alert before calling DisplayCDFAlert on MainPage.
        /// </summary>
        private async void OnShowErrorButtonCommand(object obj)
        {
            var customDataForm = obj as CustomDataFormUI;
            if (customDataForm != null && customDataForm != null)
            {
                _errorUtilService.ClearCDFErrorMessages();
                int reviewMobileID = _appStateHolder.ReviewMobileID;
                int cdfFormSelectedID = _appStateHolder.CDF_FormSelectedID;
                // The form data ID is looked up again from the review and the selected form
                // instead of being kept from SetupUI.
                int formDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(reviewMobileID, cdfFormSelectedID);
                if (!_customFormDataUtilService.ValidateSection(cdfFormSelectedID, customDataForm.Control, formDataMobileId, Review.ReviewTypeID))
                {
                    await MainPage.DisplayAlert("Invalid Sections", "Invalid mandatory fields exist in this section", "Okay");
                    _errorUtilService.DisplayCDFAlert(MainPage);
                }
            }
        }

        public async void OnSelectCDFSectionButtonCommand(object obj)
        {
            var customDataForm = obj as CustomDataFormUI;
            if (customDataForm != null && customDataForm != null && customDataForm.Control != null)
            {
                // In SetupUI a true CDFPoppingViews makes the form ID come from app state, so it
                // is cleared before moving forward.
                _appStateHolder.CDFPoppingViews = false;
                // ReviewFormTextControlViewModel reads this state value to find the section
                // control whose name becomes its title.
                _appStateHolder.CDF_SectionSelectedControlMobileID = customDataForm.Control.MobileID;
                await _navigationService.NavigateToAsync<ReviewFormControlsViewModel>(customDataForm.Control.MobileID, this);
            }
        }

        /// <summary>
        /// Example: if views are not popping and Parameter is a string, FormID becomes 0 but
        /// CDF_FormSelectedID keeps its earlier value. The title is then fetched for form 0 and the
        /// sections for the earlier form.
        /// </summary>
        private void SetupUI()
        {
            if (_appStateHolder.CDFPoppingViews)
            {
                FormID = _appStateHolder.CDF_FormSelectedID;
            }
            else
            {
                if (Parameter is int)
                {
                    FormID = (int)Parameter;
                    _appStateHolder.CDF_FormSelectedID = FormID;
                }
                else
                {
                    FormID = 0;
                }
            }

            int reviewMobileID = _appStateHolder.ReviewMobileID;

            // An already loaded Review is reused across appearances and is only loaded when null.
            if (Review == null)
            {
                Review = _reviewUtilService.LoadReview(reviewMobileID);
            }

            int cdfFormSelectedID = _appStateHolder.CDF_FormSelectedID;
            int formDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(reviewMobileID, cdfFormSelectedID);

            // A zero ID means no form data exists yet for this review and form. After creating it,
            // the same lookup is repeated to get the new key. With no Review, the ID stays 0.
            if (Review != null && formDataMobileId == 0)
            {
                _customFormDataDataService.CreateNewFormDataForReview(Review);
                // formDataMobileId is a new form data pk
                formDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(reviewMobileID, cdfFormSelectedID);

            }

            Title = _customFormDataService.GetCDFTitleByFormID(FormID, formDataMobileId) ?? "";

            if (Review != null)
            {
                int reviewTypeID = Review.ReviewTypeID;
                // Get List of Sections
                List<Control> controls = _customFormDataService.GetCDFSectionsForReviewsByFormID(cdfFormSelectedID, formDataMobileId, reviewTypeID);
                // Rebuilt from scratch on every appearance, so rows always reflect current data.
                CustomDataFormSectionListUI = new ObservableCollection<CustomDataFormUI>();
                foreach (Control control in controls)
                {
                    if (control != null)
                    {
                        // The child count goes into the row title. For example, a section named
                        // Goals with three children shows "Goals [3]". A section with no children
                        // gets red text.
                        List<Control> childControls = _customFormDataService.GetCDFControlsByParentMobileID(control.MobileID, formDataMobileId);

                        bool showWarning = false;
                        bool showTick = false;

                        // && binds tighter than ||. Warnings and ticks are computed only for these
                        // pairings: assessor or internal verifier with the assessor tab showing,
                        // learner with the learner tab, employer with the employer tab. Otherwise
                        // both stay false.
                        if ((_reviewUtilService.WhosReviewWith(Review).Role == RoleType.Assessor || _reviewUtilService.WhosReviewWith(Review).Role == RoleType.InternalVerifier) && _appStateHolder.ShowingAssessorCDF ||
                                _reviewUtilService.WhosReviewWith(Review).Role == RoleType.Learner && _appStateHolder.ShowingLearnerCDF ||
                                _reviewUtilService.WhosReviewWith(Review).Role == RoleType.Employer && _appStateHolder.ShowingEmployerCDF)
                        {
                            // Cleared before each section is validated, so messages from the
                            // previous section do not build up.
                            _errorUtilService.ClearCDFErrorMessages();
                            showWarning = !_customFormDataUtilService.ValidateSection(cdfFormSelectedID, control, formDataMobileId, reviewTypeID);
                            showTick = _customFormDataUtilService.SectionFilledIn(childControls, formDataMobileId);
                        }
                        CustomDataFormSectionListUI.Add(new CustomDataFormUI
                        {
                            Control = control,
                            FormID = control.CustomFormID,
                            Title = string.Format("{0} [{1}]", control.Name, childControls.Count),
                            ShowWarning = showWarning,
                            TextColour = childControls != null && childControls.Count > 0 ? Color.Black : Color.Red,
                            ShowTick = showTick,
                            ValidationText = "",
                        });
                    }
                }

                OnPropertyChanged("CustomDataFormSectionListUI");
            }
        }

        public void OnAppearing()
        {
            SetupUI();
        }

        public void OnDisappearing()
        {
        }

    }
}
