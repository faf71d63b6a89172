/*
 * Extends the plan screen logic for a custom data form inside a plan, turning taps and edits on
 * form controls into stored control data. SetUpBase reads the plan and selected form ids from the
 * app state holder and resolves formDataMobileId. Every save in this class passes that id on, so
 * SetUpBase has to run before any handler that saves. Multi-choice, checkbox and text handlers
 * fetch or update ControlData for the tapped control and persist it with FeatureType.ePortfolio.
 * The selection handlers also recolour the UI items and raise a change for
 * CustomDataFormControlListUI. Expand, data-table and attachment handlers record the selected
 * control in the app state holder and navigate to a dedicated page.
 */
using FFImageLoading.Svg.Forms;
using Ninject;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using JalraTo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlanCDFBaseViewModel : PlanBaseViewModel
    {
        /// <summary>
        /// As used here, _customFormDataService finds the form-data id and a control's ControlData.
        /// _customFormDataUtilService checks for existing data and saves single text values.
        /// _customFormDataDataService saves a whole ControlData object.
        /// </summary>
        protected readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        protected readonly ICustomFormDataDataService _customFormDataDataService = App.Container.Get<ICustomFormDataDataService>();

        protected readonly ICustomFormDataUtilService _customFormDataUtilService = App.Container.Get<ICustomFormDataUtilService>();

        // Ids
        protected int formMobileId;

        /// <summary>
        /// Assigned in SetUpBase; it is the form-data record under which every control value in
        /// this class is saved.
        /// </summary>
        protected int formDataMobileId;

        /// <summary>
        /// Copied from the app state holder's PlanMobileID in SetUpBase.
        /// </summary>
        protected int planMobileId;
        

        public PlanCDFBaseViewModel()
        {
          
        }

        /// <summary>
        /// The form-data id is looked up from the plan id paired with the form chosen in
        /// CDF_FormSelectedID, so both must already be set in the app state holder when this runs.
        /// </summary>
        public void SetUpBase()
        {
            planMobileId = _appStateHolder.PlanMobileID;
            int cdfFormMobileId = _appStateHolder.CDF_FormSelectedID;
            formDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(planMobileId, cdfFormMobileId);
        }
        private ObservableCollection<CustomDataFormUI> _customDataFormControlListUI;
        /// <summary>
        /// Holds one CustomDataFormUI per form row. The setter raises no change notification, so
        /// the selection handlers call OnPropertyChanged with this property's name after changing
        /// items in place.
        /// </summary>
        public ObservableCollection<CustomDataFormUI> CustomDataFormControlListUI
        {
            get { return _customDataFormControlListUI; }
            set
            {
                _customDataFormControlListUI = value;
            }
        }

        private bool _customDataFormMandatory;
        /// <summary>
        /// Plain field-backed flag; its setter raises no change notification.
        /// </summary>
        public bool CustomDataFormMandatory
        {
            get { return _customDataFormMandatory; }
            set { _customDataFormMandatory = value; }
        }

        /// <summary>
        /// Each command property builds a new Command wrapping its handler every time it is read.
        /// </summary>
        public ICommand SelectCDFMultiChoiceListBoxButtonCommand => new Command(OnSelectCDFMultiChoiceListBoxButtonCommand);

        public ICommand SelectCDFMultiChoiceRadioButtonCommand => new Command(OnSelectCDFMultiChoiceRadioButtonCommand);

        public ICommand SelectCDFMultiChoiceCheckboxButtonCommand => new Command(OnSelectCDFMultiChoiceCheckboxButtonCommand);

        public ICommand SelectCDFMultiChoiceDropDownButtonCommand => new Command(OnSelectCDFMultiChoiceDropDownButtonCommand);
        
        public ICommand SelectCDFCheckboxButtonCommand => new Command(OnSelectCDFCheckboxButtonCommand);

        public ICommand SelectCDFAttachmentsButtonCommand => new Command(OnSelectCDFAttachmentsButtonCommand);

        public ICommand SelectCDFDataTableButtonCommand => new Command(OnSelectCDFDataTableButtonCommand);

        public ICommand EntryCommand => new Command(OnEntryCommand);

        public ICommand DatePickerCommand => new Command(OnDatePickerCommand);

        public ICommand EditorCommand => new Command(OnEditorCommand);

        public ICommand EntryUnfocusedCommand => new Command(OnEntryUnfocusedCommand);

        public ICommand EditorUnfocusedCommand => new Command(OnEditorUnfocusedCommand);
       

        /// <summary>
        /// Bound to the same handler as EntryCommand, so it also saves the entry's current text.
        /// </summary>
        public ICommand EntryUnfocused => new Command(OnEntryCommand);

        /// <summary>
        /// Only Label controls pass the type check. CDFPoppingViews is cleared and the control's
        /// MobileID is stored as the selected editor control before navigating. That same MobileID
        /// is passed to the text page together with this view model.
        /// </summary>
        private async void OnSelectCDFLabelExpandButtonCommand(object obj)
        {
            if(obj is CustomDataFormUI customDataFormUI)
            {
                if(customDataFormUI != null)
                {
                    if(customDataFormUI.Control != null)
                    {
                        Control control = customDataFormUI.Control;
                        if (control.ControlTypeID == ControlType.Label)
                        {
                            _appStateHolder.CDFPoppingViews = false;
                            _appStateHolder.CDF_EditorSelectedControlMobileID = control.MobileID;

                            Console.WriteLine($"OnSelectCDFEditorButtonCommand - control.MobileID: {control.MobileID}");

                            await _navigationService.NavigateToAsync<PlanFormTextControlViewModel>(control.MobileID, this);

                        }
                    }
                }
            }
        }

        public ICommand SelectCDFLabelButtonCommand => new Command(OnSelectCDFLabelExpandButtonCommand);

        /// <summary>
        /// Same flow as the label handler, but only for MultiLine controls, which also open the
        /// shared text page.
        /// </summary>
        private async void OnSelectCDFEditorExpandButtonCommand(object obj)
        {
            if(obj is CustomDataFormUI customDataFormUI)
            {
                if(customDataFormUI != null)
                {
                    if(customDataFormUI.Control != null)
                    {
                        Control control = customDataFormUI.Control;
                        if (control.ControlTypeID == ControlType.MultiLine)
                        {
                            _appStateHolder.CDFPoppingViews = false;
                            _appStateHolder.CDF_EditorSelectedControlMobileID = control.MobileID;

                            Console.WriteLine($"OnSelectCDFEditorButtonCommand - control.MobileID: {control.MobileID}");

                            await _navigationService.NavigateToAsync<PlanFormTextControlViewModel>(control.MobileID, this);
                            
                        }
                    }
                }
            }
        }

        public ICommand SelectCDFEditorButtonCommand => new Command(OnSelectCDFEditorExpandButtonCommand);

        /// <summary>
        /// Same flow for SingleLine controls, without the console output.
        /// </summary>
        private async void OnSelectCDFEntryExpandButtonCommand(object obj)
        {
            if(obj is CustomDataFormUI customDataFormUI)
            {
                if(customDataFormUI != null)
                {
                    if(customDataFormUI.Control != null)
                    {
                        Control control = customDataFormUI.Control;
                        if (control.ControlTypeID == ControlType.SingleLine)
                        {
                            _appStateHolder.CDFPoppingViews = false;
                            _appStateHolder.CDF_EditorSelectedControlMobileID = control.MobileID;

                            await _navigationService.NavigateToAsync<PlanFormTextControlViewModel>(control.MobileID, this);

                        }
                    }
                }
            }

        }

        public ICommand SelectCDFEntryButtonCommand => new Command(OnSelectCDFEntryExpandButtonCommand);

        private void OnEntryUnfocusedCommand(object obj)
        {
            
        }

        private void OnEditorUnfocusedCommand(object obj)
        {
            
        }

        
        /// <summary>
        /// Saves the row's Data string for its Control in one call to the util service, keyed by
        /// formDataMobileId. Rows whose Control is null are ignored.
        /// </summary>
        private void OnEntryCommand(object obj)
        {
            if (obj is CustomDataFormUI customDataFormUI)
            {
                if (customDataFormUI != null)
                {
                    if (customDataFormUI.Control != null)
                    {
                        Control control = customDataFormUI.Control;
                        _customFormDataUtilService.InsertUpdateSingleControlData(formDataMobileId, control, customDataFormUI.Data, FeatureType.ePortfolio);
                    }
                }
            }
        }
        

        /// <summary>
        /// Same save as OnEntryCommand, applied to date picker rows.
        /// </summary>
        private void OnDatePickerCommand(object obj)
        {
            if (obj is CustomDataFormUI customDataFormUI)
            {
                if (customDataFormUI != null)
                {
                    if (customDataFormUI.Control != null)
                    {
                        Control control = customDataFormUI.Control;
                        _customFormDataUtilService.InsertUpdateSingleControlData(formDataMobileId, control, customDataFormUI.Data, FeatureType.ePortfolio);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same save as OnEntryCommand, applied to multi-line editor rows.
        /// </summary>
        private void OnEditorCommand(object obj)
        {
            if (obj is CustomDataFormUI customDataFormUI)
            {
                if (customDataFormUI != null)
                {
                    if (customDataFormUI.Control != null)
                    {
                        Control control = customDataFormUI.Control;
                        _customFormDataUtilService.InsertUpdateSingleControlData(formDataMobileId, control, customDataFormUI.Data, FeatureType.ePortfolio);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when Enabled. A tap flips IsChecked, then adds or removes a ControlDataItem
        /// for this option on the control's ControlData, and the whole ControlData is saved. For
        /// example, tapping unchecked option 3 adds an item with OptionID 3. Tapping it again makes
        /// Find return the first item with OptionID 3, which is then removed.
        /// </summary>
        public void OnSelectCDFMultiChoiceCheckboxButtonCommand(object obj)
        {
            if(this.Enabled)
            {
                if(obj is ControlCheckbox controlCheckbox)
                {
                    if(controlCheckbox != null)
                    {
                        ControlItem controlItem = controlCheckbox.ControlItem;
                        controlCheckbox.IsChecked = !controlCheckbox.IsChecked;

                        // Insert into ControlDataItem Table
                        ControlData theRelatedControlData = _customFormDataService.GetControlDataByRowSelected(controlCheckbox.Control);

                        if (controlCheckbox.IsChecked)
                        {
                            // MobileID takes the control item's ControlMobileID, while
                            // ControlDataMobileID and ID are left at 0.
                            ControlDataItem newControlDataItemControlData = new ControlDataItem { MobileID = controlItem.ControlMobileID, OptionID = controlItem.OptionID, ControlDataMobileID = 0, ID = 0};
                            theRelatedControlData.DataItems.Add(newControlDataItemControlData);
                        }
                        else
                        {
                            ControlDataItem controlDataItem = theRelatedControlData.DataItems.Find(c => c.OptionID == controlItem.OptionID);
                            theRelatedControlData.DataItems.Remove(controlDataItem);
                        }
                        // The whole ControlData, with its updated DataItems list, is saved under
                        // formDataMobileId.
                        _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, theRelatedControlData, FeatureType.ePortfolio);

                        // Checked items are drawn blue with white text, unchecked ones transparent
                        // with black text.
                        controlCheckbox.CheckBackGrd = controlCheckbox.IsChecked ? Color.Blue : Color.Transparent;
                        controlCheckbox.CheckTextColor = controlCheckbox.IsChecked ? Color.White : Color.Black;
                        OnPropertyChanged("CustomDataFormControlListUI");
                    }
                }
            }
           
        }

        /// <summary>
        /// List box rows follow the same toggle, add-or-remove, save and recolour steps as the
        /// multi-choice checkbox, driven by IsSelected instead of IsChecked.
        /// </summary>
        public void OnSelectCDFMultiChoiceListBoxButtonCommand(object obj)
        {
            if (this.Enabled)
            {
                if(obj is ControlListBox controlListBox)
                {
                    if(controlListBox != null)
                    {
                        ControlItem controlItem = controlListBox.ControlItem;
                        controlListBox.IsSelected = !controlListBox.IsSelected;

                        // Insert into ControlDataItem Table
                        ControlData theRelatedControlData = _customFormDataService.GetControlDataByRowSelected(controlListBox.Control);

                        if (controlListBox.IsSelected)
                        {
                            ControlDataItem newControlDataItemControlData = new ControlDataItem { MobileID = controlItem.ControlMobileID, OptionID = controlItem.OptionID, ControlDataMobileID = 0, ID = 0 };
                            theRelatedControlData.DataItems.Add(newControlDataItemControlData);
                        }
                        else
                        {
                            ControlDataItem controlDataItem = theRelatedControlData.DataItems.Find(c => c.OptionID == controlItem.OptionID);
                            theRelatedControlData.DataItems.Remove(controlDataItem);
                        }
                        _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, theRelatedControlData, FeatureType.ePortfolio);

                        controlListBox.CheckBackGrd = controlListBox.IsSelected ? Color.Blue : Color.Transparent;
                        controlListBox.CheckTextColor = controlListBox.IsSelected ? Color.White : Color.Black;
                        OnPropertyChanged("CustomDataFormControlListUI");
                    }
                }
            }
            
        }

        /// <summary>
        /// Single choice, acting only when Enabled: the ControlData's items are replaced with a
        /// one-item list, so only the tapped option is stored.
        /// </summary>
        public void OnSelectCDFMultiChoiceRadioButtonCommand(object obj)
        {
            if(this.Enabled)
            {

                if(obj is ControlRadioButton controlRadioButton)
                {
                    if(controlRadioButton != null)
                    {
                        ControlItem controlItem = controlRadioButton.ControlItem;
                        // Only the tapped button's IsSelected is set here. The loop below changes
                        // colours only.
                        controlRadioButton.IsSelected = true;
                        
                        // Insert into ControlDataItem Table
                        ControlData theRelatedControlData = _customFormDataService.GetControlDataByRowSelected(controlRadioButton.Control);
                        // Replacing the list drops any earlier option. For example, with option 2
                        // stored, tapping option 5 saves just option 5.
                        theRelatedControlData.DataItems = new List<ControlDataItem>();
                        ControlDataItem newControlDataItemControlData = new ControlDataItem { MobileID = controlItem.ControlMobileID, OptionID = controlItem.OptionID, ControlDataMobileID = 0, ID = 0 };
                        theRelatedControlData.DataItems.Add(newControlDataItemControlData);
                        
                        _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, theRelatedControlData, FeatureType.ePortfolio);

                        // Every radio button of each picker whose PickerControlID equals this
                        // control's ID is reset first. Highlighting the tapped button only after
                        // this loop keeps it from being reset along with the rest.
                        foreach (CustomDataFormUI customDataForm in CustomDataFormControlListUI)
                        {
                            if (customDataForm.PickerControl.PickerControlID == ((ControlRadioButton)obj).Control.ID)
                            {
                                foreach (ControlRadioButton cRadioButton in customDataForm.PickerControl.ControlRadioButtons)
                                {
                                    cRadioButton.CheckBackGrd = Color.Transparent;
                                    cRadioButton.CheckTextColor = Color.Black;
                                }
                            }
                        }

                        controlRadioButton.CheckBackGrd = Color.Blue;
                        controlRadioButton.CheckTextColor = Color.White;
                        OnPropertyChanged("CustomDataFormControlListUI");
                    }
                }
            }
           
        }

        /// <summary>
        /// Drop-down choices use the same single-option replace and reset-then-highlight steps as
        /// radio buttons. They differ in calling CheckControlDataExists with formDataMobileId first
        /// and in marking the choice green instead of blue.
        /// </summary>
        public void OnSelectCDFMultiChoiceDropDownButtonCommand(object obj)
        {
            if(this.Enabled)
            {
                if(obj is ControlRadioButton controlRadioButton)
                {
                    if(controlRadioButton != null)
                    {
                        Control control = controlRadioButton.Control;
                        control = _customFormDataUtilService.CheckControlDataExists(control, formDataMobileId);

                        ControlItem controlItem = controlRadioButton.ControlItem;
                        controlRadioButton.IsSelected = true;

                        // Insert into ControlDataItem Table
                        ControlData theRelatedControlData = _customFormDataService.GetControlDataByRowSelected(controlRadioButton.Control);
                        theRelatedControlData.DataItems = new List<ControlDataItem>();
                        ControlDataItem newControlDataItemControlData = new ControlDataItem { MobileID = controlItem.ControlMobileID, OptionID = controlItem.OptionID, ControlDataMobileID = 0, ID = 0 };
                        theRelatedControlData.DataItems.Add(newControlDataItemControlData);

                        _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, theRelatedControlData, FeatureType.ePortfolio);

                        foreach (CustomDataFormUI customDataForm in CustomDataFormControlListUI)
                        {
                            if (customDataForm.PickerControl.PickerControlID == ((ControlRadioButton)obj).Control.ID)
                            {
                                foreach (ControlRadioButton cRadioButton in customDataForm.PickerControl.ControlRadioButtons)
                                {
                                    cRadioButton.CheckBackGrd = Color.Transparent;
                                    cRadioButton.CheckTextColor = Color.Black;
                                }
                            }
                        }

                        controlRadioButton.CheckBackGrd = Color.Green;
                        controlRadioButton.CheckTextColor = Color.White;
                        OnPropertyChanged("CustomDataFormControlListUI");
                    }
                }
            }
        }

        /// <summary>
        /// A single checkbox stores its state as text. IsChecked flips, and its bool.ToString form,
        /// "True" or "False", becomes both Data and Title.
        /// </summary>
        public void OnSelectCDFCheckboxButtonCommand(object obj)
        {
            if(this.Enabled)
            {
                if(obj is CustomDataFormUI customDataFormUI)
                {
                    if(customDataFormUI != null)
                    {
                        if(customDataFormUI.Control != null)
                        {

                            // Inverse IsChecked UI
                            customDataFormUI.IsChecked = !customDataFormUI.IsChecked;
                            customDataFormUI.Data = customDataFormUI.IsChecked.ToString();
                            customDataFormUI.Title = customDataFormUI.IsChecked.ToString();

                            Control control = customDataFormUI.Control;
                            // The ControlData lookup uses the control returned by
                            // CheckControlDataExists. If no ControlData is found, nothing is
                            // saved, though the UI state has already flipped and the change is
                            // still raised.
                            control = _customFormDataUtilService.CheckControlDataExists(control, formDataMobileId);
                            ControlData theRelatedControlData = _customFormDataService.GetControlDataByRowSelected(control);

                            // Update into DataBase
                            if(theRelatedControlData != null)
                            {
                                theRelatedControlData.Data = customDataFormUI.Data;
                                _customFormDataDataService.InsertUpdateSingleControlData(formDataMobileId, theRelatedControlData, FeatureType.ePortfolio);
                            }

                            OnPropertyChanged("CustomDataFormControlListUI");
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Not gated by Enabled. After CheckControlDataExists, only DataTable controls navigate to
        /// the rows page. The control's MobileID is recorded in the app state holder and passed
        /// along with this view model.
        /// </summary>
        public async void OnSelectCDFDataTableButtonCommand(object obj)
        {
            if(obj is CustomDataFormUI customDataFormUI)
            {
                if(customDataFormUI != null)
                {
                    if(customDataFormUI.Control != null)
                    {
                        Control control = customDataFormUI.Control;
                        control = _customFormDataUtilService.CheckControlDataExists(control, formDataMobileId);

                        if(control.ControlTypeID == ControlType.DataTable)
                        {
                            _appStateHolder.CDFPoppingViews = false;
                            _appStateHolder.CDF_DataTableSelectedControlMobileID = control.MobileID;
                            await _navigationService.NavigateToAsync<PlanFormDataTableRowsViewModel>(control.MobileID, this);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Not gated by Enabled. For Attachment controls the whole Control object, not just its id,
        /// goes into the app state holder. Navigation passes only this view model, so the
        /// attachments page depends on that stored control.
        /// </summary>
        public async void OnSelectCDFAttachmentsButtonCommand(object obj)
        {
            if(obj is CustomDataFormUI customDataFormUI)
            {
                if(customDataFormUI != null)
                {
                    if(customDataFormUI.Control != null)
                    {
                        Control control = customDataFormUI.Control;
                        if (control != null)
                        {
                            if (control.ControlTypeID == ControlType.Attachment)
                            {

                                _appStateHolder.CDFPoppingViews = false;
                                _appStateHolder.CDF_AttachmentSelectedControl = control;
                                await _navigationService.NavigateToAsync<PlanFormControlAttachmentsViewModel>(this);
                            }
                        }
                    }
                }
            }

          
        }
    }
}
