/*
 * Shows one custom form control of the current plan and saves typed text back to its data. On
 * appearing, it subscribes to the "Unfocused" message, loads the plan and runs the base setup and
 * then Setup. Setup uses app state IDs to find the form data, the parent section control and the
 * control chosen in the editor. Single and multi-line text controls get an editor bound to Data,
 * which is enabled only when the plan's custom form can be edited. Other control types show their
 * name as rich text in a read-only label. When the editor loses focus, OnEntry writes Data into
 * the control's first data entry and stores the whole list through the form data service.
 * OnDisappearing removes the message subscription that OnAppearing adds.
 */
using Meldaro.Models.Database;
using Meldaro.Enums;
using Meldaro.Services.Database.Interfaces;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Telerik.XamarinForms.RichTextEditor;

namespace JalraTo.ViewModels
{
    public class PlanFormTextControlViewModel : PlanCDFBaseViewModel
    {
        /// <summary>
        /// Set by Setup and read by OnEntry, so a save before Setup has run finds null and does
        /// nothing.
        /// </summary>
        Control Control;

        public ICommand FocusedCommand => new Command(OnFocusedCommand);
        public ICommand MaxLengthReachedCommand => new Command(OnMaxLengthReachedCommand);
        public ICommand UnfocusedCommand => new Command(OnUnfocusedCommand);

        void OnMaxLengthReachedCommand(object obj)
        {
            System.Console.WriteLine(obj);
        }

        void OnUnfocused(PlanFormTextControlViewModel model, int test)
        {
            System.Console.WriteLine($"OnUnfocused: {test}");
        }

        void OnFocusedCommand(object obj)
        {
            System.Console.WriteLine(obj);
        }

        /// <summary>
        /// Losing focus is the point at which edited text is saved.
        /// </summary>
        void OnUnfocusedCommand(object obj)
        {
            System.Console.WriteLine(obj);
            OnEntry();
        }

        public RichTextSource RadRichTextSource { get; set; }
        public RadRichTextEditor RadRichTextEditor { get; set; }

        private string _placeHolder;
        public string PlaceHolder
        {
            get => _placeHolder;
            set => SetProperty(ref _placeHolder, value);
        }

        private string _label;
        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        private bool _labelVisible;
        public bool LabelVisible
        {
            get => _labelVisible;
            set => SetProperty(ref _labelVisible, value);
        }

        private bool _editorVisible;
        public bool EditorVisible
        {
            get => _editorVisible;
            set => SetProperty(ref _editorVisible, value);
        }

        private string _data;
        public string Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        public PlanFormTextControlViewModel()
        {
        }

        public void OnAppearing()
        {
            // Subscribed on every appearance and removed in OnDisappearing, so the two calls must
            // stay paired to avoid duplicate handlers.
            MessagingCenter.Subscribe<PlanFormTextControlViewModel, int>(this, "Unfocused", (sender, arg) =>
            {
                OnUnfocused(sender, arg);
            });

            Plan = _planUtilService.LoadPlan(0);
            SetUpBase();
            Setup();
        }

        public void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<PlanFormTextControlViewModel, int>(this, "Unfocused");
        }

        void Setup()
        {
            // Drives both the placeholder text and whether the editor is enabled.
            bool canEdit = _planUtilService.CanEditPlanCDF(Plan);

            var selectedPlanMobileID = _appStateHolder.PlanMobileID;
            var selectedControlMobileID = _appStateHolder.CDF_SectionSelectedControlMobileID;
            var selectedFormMobileID = _appStateHolder.CDF_FormSelectedID;
            // The form data ID is looked up again from app state rather than passed in from the
            // sections page.
            var formDataMobileID = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(selectedPlanMobileID, selectedFormMobileID);

            // get form mobile id from selected control id and plan
            var parentControl = _customFormDataService.GetPlanControlByMobileID(selectedPlanMobileID, selectedControlMobileID, formDataMobileID);

            int editorSelectedControlMobileID = _appStateHolder.CDF_EditorSelectedControlMobileID;
            System.Console.WriteLine($"PlanFormTextControlViewModel - Setup - selectedControlMobileID: {editorSelectedControlMobileID}");

            // The control shown here comes from the editor-selected ID, while parentControl comes
            // from the section ID stored by the sections page.
            Control = _customFormDataService.GetPlanControlByMobileID(selectedPlanMobileID, editorSelectedControlMobileID, formDataMobileID);

            // Nothing is shown when the control or its data is missing. When parentControl is
            // missing, its name is left empty.
            if (Control != null && Control.ControlData != null)
            {
                if (Control.ControlData.Count > 0)
                {
                    System.Console.WriteLine($"PlanFormTextControlViewModel - ControlData.Count: {Control.ControlData.Count}");
                    // Only the first data entry is shown; with an empty list, Data keeps whatever
                    // value it had before.
                    Data = Control.ControlData[0].Data;
                }

                if (Control.ControlTypeID == Meldaro.Enums.ControlType.SingleLine || Control.ControlTypeID == Meldaro.Enums.ControlType.MultiLine)
                {
                    Title = parentControl?.Name;
                    Label = Control.Name;
                    // For example, when canEdit is false the placeholder reads "readonly." and
                    // Enabled is false, so the text cannot be changed.
                    PlaceHolder = canEdit ? "enter text here." : "readonly.";
                    Enabled = canEdit;
                    EditorVisible = true;
                    LabelVisible = false;
                }
                else
                {
                    Title = parentControl?.Name;
                    Label = parentControl?.Name;
                    PlaceHolder = "";
                    Enabled = false;
                    EditorVisible = false;
                    LabelVisible = true;

                    // RadRichTextSource is an auto-property with no notification, so the change is
                    // raised by hand on the next line.
                    RadRichTextSource = RichTextSource.FromString(Control.Name);
                    OnPropertyChanged(nameof(RadRichTextSource));
                }
            }
        }

        void OnEntry()
        {
            var selectedPlanMobileID = _appStateHolder.PlanMobileID;
            var selectedFormMobileID = _appStateHolder.CDF_FormSelectedID;
            var formDataMobileID = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(selectedPlanMobileID, selectedFormMobileID);

            // Nothing is saved when the control has no data entries, since there is no entry 0 to
            // write into.
            if (Control != null && Control.ControlData != null && Control.ControlData.Count > 0)
            {
                // The title switches to the control's own name, replacing the parent section name
                // that Setup set.
                Title = Control.Name;
                Control.ControlData[0].Data = Data;
                // The whole ControlData list is passed, tagged as custom form data, not just the
                // edited entry.
                _customFormDataDataService.InsertUpdateControlData(formDataMobileID, Control.ControlData, FeatureType.CustomForm);
            }
        }
    }
}
