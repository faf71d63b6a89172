/*
 * Shared base for review form screens that turns taps and edits on custom data form controls into
 * saved control data. SetUpBase reads the review and the chosen form from the app state holder and
 * resolves formDataMobileId, which every save here passes along, so it must run before any handler
 * stores data. Text, date and editor edits go straight to the util service. Choice handlers change
 * the ControlDataItem list on the control's data, save it through the data service, recolour the
 * tapped item and raise a change for CustomDataFormControlListUI. Label, text, data table and
 * attachment taps record the control in the app state holder, clear CDFPoppingViews and navigate
 * to a detail screen with this view model.
 */
using System;
using JalraTo.ViewModels;

using System.Windows.Input;
using Xamarin.Forms;
using Ninject;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;

using JalraTo.Models;
using Meldaro.Models.Database;
using System.Collections.ObjectModel;
using Meldaro.Enums;

namespace JalraTo.ViewModels
{
    public class ReviewCDFBaseViewModel : ReviewBaseViewModel
    {
        /// <summary>
        /// These services are taken from the app container as the object is built, so the container
        /// must be ready before any derived view model is created.
        /// </summary>
        protected readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();
        protected readonly ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();
        protected readonly ICustomFormDataUtilService _customFormDataUtilService = App.Container.Get<ICustomFormDataUtilService>();

        protected int formMobileId;
        /// <summary>
        /// This is the form data record that every save in this class writes to; it stays 0 until
        /// SetUpBase resolves it.
        /// </summary>
        protected int formDataMobileId;
        protected int reviewMobileId;

        #region MultiChoice Commands
        /// <summary>
        /// Each read of these command properties builds a fresh Command around its handler, so a
        /// binding keeps the instance it read at bind time.
        /// </summary>
        public ICommand SelectCDFMultiChoiceListBoxButtonCommand =>
       new Command(OnSelectCDFMultiChoiceListBoxButtonCommand);
        public ICommand SelectCDFMultiChoiceRadioButtonCommand =>
       new Command(OnSelectCDFMultiChoiceRadioButtonCommand);
        public ICommand SelectCDFMultiChoiceCheckboxButtonCommand =>
       new Command(OnSelectCDFMultiChoiceCheckboxButtonCommand);
        public ICommand SelectCDFMultiChoiceDropDownButtonCommand =>
          new Command(OnSelectCDFMultiChoiceDropDownButtonCommand);
        #endregion

        public ICommand SelectCDFCheckboxButtonCommand =>
       new Command(OnSelectCDFCheckboxButtonCommand);

        public ICommand SelectCDFAttachmentsButtonCommand =>
      new Command(OnSelectCDFAttachmentsButtonCommand);


        public ICommand SelectCDFDataTableButtonCommand =>
      new Command(OnSelectCDFDataTableButtonCommand);


        public ICommand EntryCommand =>
      new Command(OnEntryCommand);

        public ICommand DatePickerCommand =>
      new Command(OnDatePickerCommand);

        public ICommand EditorCommand =>
            new Command(OnEditorCommand);

        /// <summary>
        /// This uses the same handler as EntryCommand, so an entry losing focus saves its text
        /// exactly as the entry command does.
        /// </summary>
        public ICommand EntryUnfocused =>
        new Command(OnEntryCommand);


        public ICommand SelectCDFLabelButtonCommand =>
     new Command(OnSelectCDFLabelButtonCommand);

        public ICommand SelectCDFEditorButtonCommand =>
   new Command(OnSelectCDFEditorButtonCommand);

        public ICommand SelectCDFEntryButtonCommand =>
   new Command(OnSelectCDFEntryButtonCommand);


        /// <summary>
        /// This opens the text control screen for a Label control. The control's MobileID goes both
        /// into the app state holder and in as the navigation parameter, and this view model is
        /// handed along as well. Taps on any other control type do nothing.
        /// </summary>
        private async void OnSelectCDFLabelButtonCommand(object obj)
        {
            if (obj is CustomDataFormUI data && data != null && data.Control != null)
            {
                Control control = data.Control as Control;

                if (control.ControlTypeID == ControlType.Label)
                {
                    // This flag is reset before each forward navigation in this class.
                    _appStateHolder.CDFPoppingViews = false;
                    _appStateHolder.CDF_EditorSelectedControlMobileID = control.MobileID;

                    Console.WriteLine($"OnSelectCDFEditorButtonCommand - control.MobileID: {control.MobileID}");

                    await _navigationService.NavigateToAsync<ReviewFormTextControlViewModel>(control.MobileID, this);
                }
            }
        }


        /// <summary>
        /// This follows the same path as the label handler, for MultiLine controls.
        /// </summary>
        private async void OnSelectCDFEditorButtonCommand(object obj)
        {
            if (obj is CustomDataFormUI data && data != null && data.Control != null)
            {
                Control control = data.Control as Control;

                if (control.ControlTypeID == ControlType.MultiLine)
                {
                    _appStateHolder.CDFPoppingViews = false;
                    _appStateHolder.CDF_EditorSelectedControlMobileID = control.MobileID;

                    await _navigationService.NavigateToAsync<ReviewFormTextControlViewModel>(control.MobileID, this);
                }
            }
         }

        /// <summary>
        /// This follows the same path as the label handler, for SingleLine controls.
        /// </summary>
        private async void OnSelectCDFEntryButtonCommand(object obj)
        {
            if (obj is CustomDataFormUI data && data != null && data.Control != null)
            {
                Control control = data.Control as Control;

                if (control.ControlTypeID == ControlType.SingleLine)
                {
                    _appStateHolder.CDFPoppingViews = false;
                    _appStateHolder.CDF_EditorSelectedControlMobileID = control.MobileID;

                    await _navigationService.NavigateToAsync<ReviewFormTextControlViewModel>(control.MobileID, this);
                }
            }
        }

        /// <summary>
        /// This saves the bound text for the control under formDataMobileId as review data. There
        /// is no control type check, so data.Data is written for whatever control arrives.
        /// </summary>
        private void OnEntryCommand(object obj)
        {
            if (obj is CustomDataFormUI data && data != null && data.Control != null)
            {
                Control control = data.Control as Control;

                _customFormDataUtilService.InsertUpdateSingleControlData(formDataMobileId, control, data.Data, FeatureType.Reviews);
            }
        }

        /// <summary>
        /// This is the same save as OnEntryCommand, applied to a date picker's value.
        /// </summary>
        private void OnDatePickerCommand(object obj)
        {
            if (obj is CustomDataFormUI data && data != null && data.Control != null)
            {
                Control control = data.Control as Control;

                _customFormDataUtilService.InsertUpdateSingleControlData(formDataMobileId, control, data.Data, FeatureType.Reviews);
            }
        }

        /// <summary>
        /// This is the same save as OnEntryCommand, applied to editor text.
        /// </summary>
        private void OnEditorCommand(object obj)
        {
            if (obj is CustomDataFormUI data && data != null && data.Control != null)
            {
                Control control = data.Control as Control;

                _customFormDataUtilService.InsertUpdateSingleControlData(formDataMobileId, control, data.Data, FeatureType.Reviews);
            }
        }

        /// <summary>
        /// This toggles one option of a multi-choice checkbox group, and only while Enabled.
        /// Checking adds a ControlDataItem for the option to the control's data; unchecking removes
        /// the item with the same OptionID. For example, with options 3 and 7 checked there are two
        /// items, and tapping 7 again leaves only 3. The whole data object is then saved.
        /// </summary>
        public void OnSelectCDFMultiChoiceCheckboxButtonCommand(object obj)
        {
            if (Enabled)
            {
                if (obj is ControlCheckbox data && data != null)
                {
                    ControlItem controlItem = data.ControlItem;

                    // The flag is flipped first, so the branch below acts on the new state.
                    data.IsChecked = !data.IsChecked;

                    ControlData controlData = _customFormDataService.GetControlDataByRowSelected(data.Control);

                    if (data.IsChecked)
                    {
                        ControlDataItem controlDataItem = new ControlDataItem() { ControlDataMobileID = 0, ID = 0, MobileID = controlItem.ControlMobileID, OptionID = controlItem.OptionID };
                        controlData.DataItems.Add(controlDataItem);
                    }
                    else
                    {
                        // Find returns null when no item has this OptionID; List.Remove(null) then
                        // returns false and leaves the list unchanged.
                        ControlDataItem removeItem = controlData.DataItems.Find(c => c.OptionID == controlItem.OptionID);
                        controlData.DataItems.Remove(removeItem);
                    }

                    _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, controlData, FeatureType.Reviews);

                    // Selected options show white on blue, and cleared options show black on
                    // transparent.
                    data.CheckBackGrd = data.IsChecked ? Color.Blue : Color.Transparent;
                    data.CheckTextColor = data.IsChecked ? Color.White : Color.Black;

                    // This is raised so the bound list redraws with the new colours.
                    OnPropertyChanged(nameof(CustomDataFormControlListUI));
                }
            }
        }

        /// <summary>
        /// This is the same toggle as the checkbox handler, driven by IsSelected on a list box
        /// item.
        /// </summary>
        public void OnSelectCDFMultiChoiceListBoxButtonCommand(object obj)
        {
            if (Enabled)
            {
                if (obj is ControlListBox data && data != null)
                {
                    ControlItem controlItem = data.ControlItem;

                    data.IsSelected = !data.IsSelected;

                    ControlData controlData = _customFormDataService.GetControlDataByRowSelected(data.Control);

                    if (data.IsSelected)
                    {
                        ControlDataItem controlDataItem = new ControlDataItem() { ControlDataMobileID = 0, ID = 0, MobileID = controlItem.ControlMobileID, OptionID = controlItem.OptionID };
                        controlData.DataItems.Add(controlDataItem);
                    }
                    else
                    {
                        ControlDataItem removeItem = controlData.DataItems.Find(c => c.OptionID == controlItem.OptionID);
                        controlData.DataItems.Remove(removeItem);
                    }

                    _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, controlData, FeatureType.Reviews);

                    data.CheckBackGrd = data.IsSelected ? Color.Blue : Color.Transparent;
                    data.CheckTextColor = data.IsSelected ? Color.White : Color.Black;

                    OnPropertyChanged(nameof(CustomDataFormControlListUI));
                }
            }
        }

        /// <summary>
        /// This handles a single choice, and only while Enabled. The control's data items are
        /// replaced by a one-item list for the tapped option, so any earlier choice is dropped
        /// before saving. For example, picking option 5 after option 2 leaves only option 5 stored.
        /// </summary>
        public void OnSelectCDFMultiChoiceRadioButtonCommand(object obj)
        {
            if (Enabled)
            {
                if (obj is ControlRadioButton data && data != null)
                {
                    ControlItem controlItem = data.ControlItem;

                    data.IsSelected = true;

                    ControlData controlData = _customFormDataService.GetControlDataByRowSelected(data.Control);
                    controlData.DataItems = new System.Collections.Generic.List<ControlDataItem>();

                    ControlDataItem controlDataItem = new ControlDataItem() { ControlDataMobileID = 0, ID = 0, MobileID = controlItem.ControlMobileID, OptionID = controlItem.OptionID };
                    controlData.DataItems.Add(controlDataItem);

                    _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, controlData, FeatureType.Reviews);

                    // Every row whose picker belongs to this control has all its buttons reset to
                    // unselected colours, and then the tapped button is painted below. Each row
                    // must have a PickerControl, because it is read without a null check.
                    foreach (var item in this.CustomDataFormControlListUI)
                    {
                        // Rows are matched by PickerControlID against the control's ID, not its
                        // MobileID.
                        if (item.PickerControl.PickerControlID == ((ControlRadioButton)obj).Control.ID)
                        {
                            foreach (var control in item.PickerControl.ControlRadioButtons)
                            {
                                control.CheckBackGrd = Color.Transparent;
                                control.CheckTextColor = Color.Black;
                            }
                        }
                    }

                    data.CheckBackGrd = Color.Blue;
                    data.CheckTextColor = Color.White;

                    OnPropertyChanged(nameof(CustomDataFormControlListUI));
                }
            }
        }

        /// <summary>
        /// This is the same single-choice save and recolouring as the radio handler, for drop-down
        /// options. It first passes the control and formDataMobileId to CheckControlDataExists, and
        /// it shows the chosen button white on green instead of blue.
        /// </summary>
        public void OnSelectCDFMultiChoiceDropDownButtonCommand(object obj)
        {
            if (Enabled)
            {
                if (obj is ControlRadioButton data && data != null)
                {
                    Control control = data.Control;

                    control = _customFormDataUtilService.CheckControlDataExists(control, formDataMobileId);

                    ControlItem controlItem = data.ControlItem;

                    data.IsSelected = true;

                    ControlData controlData = _customFormDataService.GetControlDataByRowSelected(data.Control);
                    controlData.DataItems = new System.Collections.Generic.List<ControlDataItem>();

                    ControlDataItem controlDataItem = new ControlDataItem() { ControlDataMobileID = 0, ID = 0, MobileID = controlItem.ControlMobileID, OptionID = controlItem.OptionID };
                    controlData.DataItems.Add(controlDataItem);

                    _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, controlData, FeatureType.Reviews);

                    foreach (var item in this.CustomDataFormControlListUI)
                    {
                        if (item.PickerControl.PickerControlID == ((ControlRadioButton)obj).Control.ID)
                        {
                            foreach (var controlR in item.PickerControl.ControlRadioButtons)
                            {
                                controlR.CheckBackGrd = Color.Transparent;
                                controlR.CheckTextColor = Color.Black;
                            }
                        }
                    }

                    data.CheckBackGrd = Color.Green;
                    data.CheckTextColor = Color.White;

                    OnPropertyChanged(nameof(CustomDataFormControlListUI));
                }
            }
        }

        /// <summary>
        /// This toggles a single checkbox control, and only while Enabled. It stores the new state
        /// in its bool text form, "True" or "False", in both Data and Title.
        /// </summary>
        public void OnSelectCDFCheckboxButtonCommand(object obj)
        {
            if (Enabled)
            {
                if (obj is CustomDataFormUI data && data != null && data.Control != null)
                {
                    data.IsChecked = !data.IsChecked;
                    data.Data = data.IsChecked.ToString();
                    data.Title = data.IsChecked.ToString();

                    Control control = data.Control as Control;

                    // The control goes through CheckControlDataExists with formDataMobileId before
                    // its data is looked up, and the returned control is used from here on.
                    control = _customFormDataUtilService.CheckControlDataExists(control, formDataMobileId);

                    ControlData controlData = _customFormDataService.GetControlDataByRowSelected(control);

                    // When no data is found nothing is saved, but the flag and text above have
                    // already flipped and the change below is still raised.
                    if (controlData != null)
                    {
                        controlData.Data = data.Data;
                        _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, controlData, FeatureType.Reviews);
                    }

                    OnPropertyChanged(nameof(CustomDataFormControlListUI));
                }
            }
        }

        /// <summary>
        /// This opens the row list for a DataTable control. It records the control's MobileID in
        /// the app state holder and passes it as the navigation parameter. Unlike the choice
        /// handlers, it has no Enabled check.
        /// </summary>
        public async void OnSelectCDFDataTableButtonCommand(object obj)
        {
            if (obj is CustomDataFormUI data && data != null && data.Control != null)
            {
                Control control = data.Control as Control;

                control = _customFormDataUtilService.CheckControlDataExists(control, formDataMobileId);

                if (control.ControlTypeID == ControlType.DataTable)
                {
                    _appStateHolder.CDFPoppingViews = false;
                    _appStateHolder.CDF_DataTableSelectedControlMobileID = control.MobileID;

                    await _navigationService.NavigateToAsync<ReviewFormDataTableRowsViewModel>(control.MobileID, this);
                }
            }
        }

        /// <summary>
        /// This opens the attachment screen for an Attachment control. The whole control travels
        /// through the app state holder, and only this view model is passed to the navigation call.
        /// A null result from CheckControlDataExists leads to no navigation.
        /// </summary>
        public async void OnSelectCDFAttachmentsButtonCommand(object obj)
        {
            if (obj is CustomDataFormUI data && data != null && data.Control != null)
            {
                Control control = data.Control as Control;

                control = _customFormDataUtilService.CheckControlDataExists(control, formDataMobileId);

                if (control != null && control.ControlTypeID == ControlType.Attachment)
                {
                    _appStateHolder.CDFPoppingViews = false;

                    _appStateHolder.CDF_AttachmentSelectedControl = control;

                    await _navigationService.NavigateToAsync<ReviewFormControlAttachmentsViewModel>(this);
                }
            }
        }

        #region Properties

        /// <summary>
        /// These are the form rows shown on screen. The choice handlers walk this list and raise
        /// changes for it by name, since this setter raises none itself.
        /// </summary>
        public ObservableCollection<CustomDataFormUI> CustomDataFormControlListUI { get => _customDataFormControlListUI; set => _customDataFormControlListUI = value; }

        /// <summary>
        /// This is a plain stored flag with no change notification.
        /// </summary>
        public bool CustomDataFormMandatory { get => _customDataFormMandatory; set => _customDataFormMandatory = value; }
        #endregion

        #region ObservableCollection

        private ObservableCollection<CustomDataFormUI> _customDataFormControlListUI;

        #endregion

        #region Base
        private bool _customDataFormMandatory;

        #endregion
        public ReviewCDFBaseViewModel()
        {

        }

        /// <summary>
        /// This must run before any save, because it fills formDataMobileId from the review id and
        /// the selected form id held in the app state holder. It also stores reviewMobileId in the
        /// protected field.
        /// </summary>
        public void SetUpBase()
        {
            reviewMobileId = _appStateHolder.ReviewMobileID;

            int formIDSelected = _appStateHolder.CDF_FormSelectedID;

            formDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(reviewMobileId, formIDSelected);
        }
    }
}
