/*
 * Lists the sections of one custom form for the current plan, and opens the chosen section's
 * controls. Each time the page appears, SetupUI works out the form ID, from shared app state when
 * views are being popped back to, or from the navigation parameter otherwise. It then makes sure
 * the plan has form data, creating it if needed, and loads the form title and section controls
 * into the bound list. Choosing a section stores that section's control mobile ID in app state
 * before navigating, so the controls pages can find it.
 */
using System.Collections.ObjectModel;
using JalraTo.Models;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using System.Windows.Input;
using Xamarin.Forms;
using System;
using Ninject;

namespace JalraTo.ViewModels
{
    public class PlanFormSectionsViewModel : PlanBaseViewModel
    {
        int FormID;

        readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();
        readonly ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();

        private ObservableCollection<CustomDataFormUI> _customDataFormSectionListUI;
        public ICommand SelectCDFSectionButtonCommand => new Command(OnSelectCDFSectionButtonCommand);

        public ObservableCollection<CustomDataFormUI> CustomDataFormSectionListUI
        {
            get => _customDataFormSectionListUI;
            set => _customDataFormSectionListUI = value;
        }

        public PlanFormSectionsViewModel()
        {
        }

        /// <summary>
        /// Command handler, so async void; any argument that is not a CustomDataFormUI is ignored.
        /// </summary>
        public async void OnSelectCDFSectionButtonCommand(object obj)
        {
            if (obj is CustomDataFormUI)
            {
                CustomDataFormUI cdf = (CustomDataFormUI)obj;

                if (cdf != null)
                {
                    // Cleared before moving forward, so SetupUI on this page's next appearance
                    // reads the form ID from app state only when something has set the flag back
                    // to true.
                    _appStateHolder.CDFPoppingViews = false;
                    // PlanFormTextControlViewModel.Setup reads this ID to find the parent section
                    // control.
                    _appStateHolder.CDF_SectionSelectedControlMobileID = cdf.Control.MobileID;

                    await _navigationService.NavigateToAsync<PlanFormControlsViewModel>(cdf.Control.MobileID, this);
                }
            }
        }

        void SetupUI()
        {
            // When popping back, Parameter may be stale, so the ID saved on the forward visit is
            // reused.
            if (_appStateHolder.CDFPoppingViews)
            {
                // Get previously selected Form order id from singleton store
                FormID = _appStateHolder.CDF_FormSelectedID;
            }
            else if (Parameter is int)
            {
                // Get the ID of the selected order
                FormID = (int)Parameter;
                _appStateHolder.CDF_FormSelectedID = FormID;
            }
            else
            {
                FormID = 0;
            }

            int selectedPlanMobileID = _appStateHolder.PlanMobileID;
            int selectedFormMobileID = _appStateHolder.CDF_FormSelectedID;
            // A result of 0 means the plan has no form data yet.
            int formDataMobileID = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(selectedPlanMobileID, selectedFormMobileID);
            
            // no form data exists yet for this plan, so create it
            if (formDataMobileID == 0)
            {
                // Plan is loaded only when the base class has none, so an already loaded plan is
                // reused.
                if(Plan == null) { Plan = _planUtilService.LoadPlan(selectedPlanMobileID); }
                _customFormDataDataService.CreateNewFormDataForPlan(Plan);
                // The lookup is repeated to pick up the mobile ID of the data just created.
                formDataMobileID = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(selectedPlanMobileID, selectedFormMobileID);
            }

            CustomForm cdfForm = _customFormDataService.GetCDFForPlansByFormID(FormID, formDataMobileID);
            if (cdfForm != null)
            {
                string title = cdfForm.Title ?? "";
                Title = title;
            }

            var items = _customFormDataService.GetCDFSectionsForPlansByFormID(FormID, formDataMobileID);

            // A fresh collection replaces the old one on every appearance, so sections never
            // accumulate across visits.
            CustomDataFormSectionListUI = new ObservableCollection<CustomDataFormUI>();
            foreach (var control in items)
            {
                CustomDataFormSectionListUI.Add(
                    new CustomDataFormUI
                    {
                        Control = control,
                        FormID = control.CustomFormID,
                        Title = control.Name ?? ""
                    }
                    );
            }

            // The property setter raises no change notification, so the binding is told explicitly
            // once the list is filled.
            OnPropertyChanged(nameof(CustomDataFormSectionListUI));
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
