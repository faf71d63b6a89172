/*
 * Shows and saves the text value of one custom data form control within a review. OnAppearing
 * subscribes to the "Unfocused" message and loads the review, then runs the base setup and Setup,
 * in that order. Setup reads the form, section and editor control IDs from shared app state, loads
 * the control and copies its first ControlData entry into Data. Single-line and multi-line
 * controls get an editor that is editable only when the review's CDF can be edited; any other type
 * is shown as a read-only label with rich text. Losing editor focus calls OnEntry, which writes
 * Data back and saves it.
 */
using System;
using System.Windows.Input;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util;
using JalraTo.Models;
using System.Timers;
using Meldaro.Enums;
using Meldaro.Services.Database.Interfaces;
using Xamarin.Forms;
using Telerik.XamarinForms.RichTextEditor;
using System.Windows.Input;
using Xamarin.Forms;
using JalraTo.Models;

namespace JalraTo.ViewModels
{
    public class ReviewFormTextControlViewModel : ReviewCDFBaseViewModel
    {
        /// <summary>
        /// Holds the control loaded by Setup so OnEntry can write into its ControlData. OnEntry
        /// does nothing when this is null.
        /// </summary>
        private Control Control;

        public ICommand FocusedCommand => new Command(OnFocusedCommand);
        public ICommand MaxLengthReachedCommand => new Command(OnMaxLengthReachedCommand);
        public ICommand UnfocusedCommand => new Command(OnUnfocusedCommand);

        private void OnMaxLengthReachedCommand(object obj)
        {
            Console.WriteLine(obj);
        }

        /// <summary>
        /// Handler for the "Unfocused" message subscribed in OnAppearing; it only logs the int
        /// payload.
        /// </summary>
        private void OnUnfocused(ReviewFormTextControlViewModel model, int test)
        {
            Console.WriteLine($"OnUnfocused: {test}");
        }

        //To be called when the Editor is focused
        private void OnFocusedCommand(object obj)
        {
            Console.WriteLine(obj);
        }

        //To be called when the Editor is unfocused   
        private void OnUnfocusedCommand(object obj)
        {
            Console.WriteLine(obj);
            // Losing focus is the save point: whatever Data holds at this moment is persisted.
            OnEntry();
        }
        /// <summary>
        /// A plain auto-property, so Setup raises PropertyChanged for it by hand after assigning.
        /// </summary>
        public RichTextSource RadRichTextSource { get; set; }
        public RadRichTextEditor RadRichTextEditor { get; set; }

        private string _placeHolder;
        public string PlaceHolder
        {
            get { return _placeHolder; }
            set { SetProperty(ref _placeHolder, value); }
        }
        private string _label;
        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }
        private bool _labelVisible;
        public bool LabelVisible
        {
            get { return _labelVisible; }
            set { SetProperty(ref _labelVisible, value); }
        }
        private bool _editorVisible;
        public bool EditorVisible
        {
            get { return _editorVisible; }
            set { SetProperty(ref _editorVisible, value); }
        }
        private string _data;
        public string Data
        {
            get { return _data; }
            set { SetProperty(ref _data, value); }
        }

        public ReviewFormTextControlViewModel()
        {
        }

        public void OnAppearing()
        {
            // Keyed on this instance and paired with the Unsubscribe in OnDisappearing.
            MessagingCenter.Subscribe<ReviewFormTextControlViewModel, int>(this, "Unfocused", OnUnfocused);
            // Review must be loaded before Setup, which passes it to CanEditReviewCDF.
            Review = _reviewUtilService.LoadReview(0);
            SetUpBase();
            Setup();
        }

        public void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<ReviewFormTextControlViewModel, int>(this, "Unfocused");
        }

        private void Setup()
        {
            bool CanEditReviewCDF = _reviewUtilService.CanEditReviewCDF(Review);

            int ReviewMobileID = _appStateHolder.ReviewMobileID;
            int CDF_SectionSelectedControlMobileID = _appStateHolder.CDF_SectionSelectedControlMobileID;
            int CDF_FormSelectedID = _appStateHolder.CDF_FormSelectedID;
            // Uses the same review-and-form lookup as the sections page, so both pages resolve the
            // same form data row.
            int formDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(ReviewMobileID, CDF_FormSelectedID);

            // This is the section control chosen on the sections page; only its name is used, as
            // Title and, for non-text controls, as Label.
            Control reviewFormsControl = _customFormDataService.GetReviewControlByMobileID(ReviewMobileID, CDF_SectionSelectedControlMobileID, formDataMobileId);
            // The edited control comes from a separate state value from the section ID.
            int selectedControlMobileID = _appStateHolder.CDF_EditorSelectedControlMobileID;
            Console.WriteLine($"PlanFormTextControlViewModel - Setup - selectedControlMobileID: {selectedControlMobileID}");

            Control = _customFormDataService.GetPlanControlByMobileID(ReviewMobileID, selectedControlMobileID, formDataMobileId);

            if (Control != null && Control.ControlData != null)
            {
                // Only the first data entry is read. With an empty list, Data keeps whatever value
                // it already held.
                if (Control.ControlData.Count > 0)
                {
                    Console.WriteLine($"PlanFormTextControlViewModel - ControlData.Count: {Control.ControlData.Count}");
                    Data = Control.ControlData[0].Data;
                }

                if (Control.ControlTypeID == ControlType.SingleLine || Control.ControlTypeID == ControlType.MultiLine)
                {
                    Title = reviewFormsControl?.Name;
                    Label = Control.Name;
                    // The placeholder and Enabled both follow CanEditReviewCDF, so a read-only
                    // review shows "readonly." in a disabled editor.
                    PlaceHolder = CanEditReviewCDF ? @"enter text here." : "readonly.";
                    Enabled = CanEditReviewCDF;
                    EditorVisible = true;
                    LabelVisible = false;
                }
                else
                {
                    Title = reviewFormsControl?.Name;
                    Label = reviewFormsControl?.Name;
                    PlaceHolder = "";
                    Enabled = false;
                    EditorVisible = false;
                    LabelVisible = true;
                    // For non-text controls the editor is hidden and the control's name is
                    // rendered as rich text.
                    RadRichTextSource = RichTextSource.FromString(Control.Name);
                    OnPropertyChanged("RadRichTextSource");
                }
            }
            
        }

        /// <summary>
        /// Re-derives the form data ID from app state rather than reusing Setup's value.
        /// </summary>
        private void OnEntry()
        {
            int ReviewMobileID = _appStateHolder.ReviewMobileID;
            int CDF_FormSelectedID = _appStateHolder.CDF_FormSelectedID;
            int formDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(ReviewMobileID, CDF_FormSelectedID);

            // Saving needs at least one ControlData entry. Data is copied into entry 0 and the
            // whole list is passed to InsertUpdateControlData under FeatureType.CDF.
            if (Control != null && Control.ControlData != null && Control.ControlData.Count > 0)
            {
                Title = Control.Name;
                Control.ControlData[0].Data = Data;
                _customFormDataDataService.InsertUpdateControlData(formDataMobileId, Control.ControlData, FeatureType.CDF);
            }
        }
    }
}
