/*
 * Builds the editable list of controls for one row of a plan form's data table. It reads which
 * plan, form, table and row to show from the shared app state, which the rows page fills in before
 * navigating here. OnAppearing loads the plan and its edit permission, runs the base setup, then
 * calls SetupUI. SetupUI looks up the table's child controls and creates data for any control that
 * has none. It then turns each non-label, non-deleted control into a CustomDataFormUI that holds
 * its value for this row, a validation hint and type-specific parts. Row numbers are 1-based, so
 * the value for row N is element N - 1 of a control's data list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Ninject;
using Meldaro.Services.Database;
using Meldaro.Services.Database.Interfaces;
using JalraTo.Models;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;
using Meldaro.Models.Database;
using Meldaro.Enums;

namespace JalraTo.ViewModels
{
    public class PlanFormDataTableRowControlsViewModel : PlanCDFBaseViewModel
    {
        /// <summary>
        /// The row picked on the rows page, taken from shared app state; its Row and ParentMobileID
        /// decide which table and which data entry are shown.
        /// </summary>
        private DataTableRowUI DataTableRowUI;
        /// <summary>
        /// 1-based row number copied from DataTableRowUI; data lookups below use index Row - 1 and
        /// first check Row against the data count.
        /// </summary>
        int Row;
        /// <summary>
        /// Resolved from the Ninject container when the view model is created; it is used for the
        /// attachment evidence count.
        /// </summary>
        private readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();

        public PlanFormDataTableRowControlsViewModel()
        {
        }


        /// <summary>
        /// Title can be set up to three times, in this order: the table control's name, then "Row -
        /// N", then the name of any Label control in the row, so the last Label found wins.
        /// </summary>
        private void SetupUI()
        {
            var planMobileID = _appStateHolder.PlanMobileID;
            var customFormMobileID = _appStateHolder.CDF_FormSelectedID;

            var formDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(planMobileID, customFormMobileID);
            var dataTableControlMobileID = _appStateHolder.CDF_EditorSelectedControlMobileID;

            var dataTableControl = _customFormDataService.GetPlanControlByMobileID(planMobileID, dataTableControlMobileID, formDataMobileId);

            if (dataTableControl != null)
            {
                Title = dataTableControl.Name;
            }

            // An explicit cast, so the shared object must be a DataTableRowUI or null; any other
            // type throws InvalidCastException.
            DataTableRowUI = (DataTableRowUI)_appStateHolder.CDF_DataTableRowObjectSelected;

            if (DataTableRowUI != null)
            {

                this.Row = DataTableRowUI.Row;

                Title = $"Row - {Row}";
                var dataTablePMID = DataTableRowUI.ParentMobileID;
                // Each child control acts as a column whose ControlData list holds one entry per
                // row, which the Row - 1 indexing below relies on.
                var rowControls = _customFormDataService.GetCDFControlsByParentMobileID(dataTablePMID, formDataMobileId);

                // A new collection is built on every call, replacing the earlier list instead of
                // appending to it.
                CustomDataFormControlListUI = new ObservableCollection<CustomDataFormUI>();

                foreach (var control in rowControls)
                {
                    // These are reset for every control; DateValueString becomes the shown Data
                    // for text, checkbox and date controls alike.
                    var DateValue = new DateTime();
                    string DateValueString = null;
                    var BooleanValue = false;
                    var ListNumberMaximumHeight = 0;
                    var ValidationText = "";

                    // This runs before the Deleted check, so data is created even for controls
                    // that are later left out of the list.
                    if ((control != null && control.ControlData == null) || (control.ControlData != null && control.ControlData.Count == 0))
                    {
                        _customFormDataDataService.CreateControlData(control, formDataMobileId, FeatureType.CDF);
                    }

                    if (control != null)
                    {
                        // Find returns null when no setting has the given ID, so each control
                        // needs all five of these settings, or the .Value access throws
                        // NullReferenceException.
                        var Mandatory = Convert.ToBoolean(control.ControlSettings.Find(s => s.SettingID == Settings.Mandatory).Value);
                        var Minimum = control.ControlSettings.Find(s => s.SettingID == Settings.MinLength).Value;
                        var Maximum = control.ControlSettings.Find(s => s.SettingID == Settings.MaxLength).Value;
                        var Columns = control.ControlSettings.Find(s => s.SettingID == Settings.Columns).Value;
                        var TextValidation = control.ControlSettings.Find(s => s.SettingID == Settings.ControlCDFTextValidation).Value;

                        var formTitle = "";
                        var evidenceCount = 0;

                        // The " *" marker is set first so that any range text built below is
                        // placed in front of it.
                        if (Mandatory)
                        {
                            ValidationText = " *";
                        }

                        // Worked example: Mandatory true with Minimum 2 and Maximum 10 gives "2-10
                        // *"; Minimum 3 alone with Mandatory gives ">=3 *"; Maximum 50 alone
                        // without Mandatory gives "<=50"; zeros and not mandatory leave the text
                        // empty.
                        if (Minimum > 0 && Maximum > 0)
                        {
                            ValidationText = $"{Minimum}-{Maximum}{ValidationText}";
                        }
                        else if (Minimum > 0)
                        {
                            ValidationText = $">={Minimum}{ValidationText}";
                        }
                        else if (Maximum > 0)
                        {
                            ValidationText = $"<={Maximum}{ValidationText}";
                        }

                        // Label controls add no list entry; they only replace the page Title.
                        if (control.ControlTypeID == ControlType.Label)
                        {
                            Title = control.Name;
                        }
                        else
                        {
                            // Controls that are not multi-choice keep this empty PickerControl
                            // instead of null.
                            PickerControl pickerControl = new PickerControl();

                            RichTextSource RTControlsSource = null;

                            formTitle = control.Name ?? "";

                            if (control.ControlTypeID == ControlType.MultiLine || control.ControlTypeID == ControlType.SingleLine)
                            {
                                // The Row <= Count check skips rows beyond the stored data; with
                                // Row 2 and three entries, this reads index 1.
                                if (control.ControlData.Count > 0 && Row <= control.ControlData.Count)
                                {
                                   // Text values go into the same Data field that the date and
                                   // boolean controls use; a Row past the end leaves it empty.
                                   DateValueString = control.ControlData[Row - 1].Data;
                                }
                            }

                            if (control.ControlTypeID == ControlType.Checkbox && control.ControlData.Count > 0 && Row <= control.ControlData.Count)
                            {
                                var data = control.ControlData[Row-1];
                                // When parsing fails, TryParse sets BooleanValue to false, and the
                                // raw text is not shown.
                                if (Boolean.TryParse(data.Data, out BooleanValue))
                                {
                                    DateValueString = data.Data;
                                }
                            }

                            if (control.ControlTypeID == ControlType.Date && control.ControlData.Count > 0 && Row <= control.ControlData.Count)
                            {
                                var data = control.ControlData[Row-1];
                                // Only text that parses as a date is shown, and DateValueString
                                // keeps the stored text, not a reformatted date.
                                if (DateTime.TryParse(data.Data, out DateValue))
                                {
                                    DateValueString = data.Data;
                                }
                            }

                            if (control.ControlTypeID == ControlType.RichText)
                            {
                                // The rich text source is built from the control's Name, not from
                                // its row data.
                                RTControlsSource = RichTextSource.FromString(control.Name);
                            }

                            if (control.ControlTypeID == ControlType.Attachment && control != null && control.ControlData != null && control.ControlData.Count > 0 && Row <= control.ControlData.Count)
                            {
                                var data = control.ControlData[Row-1];
                                // Evidence is looked up by the MobileID of this row's data entry,
                                // so each row counts its own attachments; with three items the
                                // title reads "Name  [3]", and a null result counts as 0.
                                var evidence = _evidenceDataService.GetPlanCDFEvidenceByControlMobileID(data.MobileID);
                                evidenceCount = evidence != null ? evidence.Count : 0;
                                formTitle = $"{control.Name}  [{evidenceCount}]";
                            }

                            // An option counts as selected when the row's DataItems hold an item
                            // with the same OptionID; with no data for this row, the empty list
                            // leaves every option unselected.
                            if (control.ControlTypeID != ControlType.Attachment && control.ControlTypeID == ControlType.MultiChoice)
                            {
                                var options = new List<string>();
                                var controlItems = control.ControlItems;
                                var ctrlData = control.ControlData;
                                var controlDataItems = new List<ControlDataItem>();

                                if (control != null && control.ControlData != null && control.ControlData.Count > 0 && Row <= control.ControlData.Count)
                                {
                                    controlDataItems = control.ControlData[Row-1].DataItems;
                                }

                                // All three collections are passed to the PickerControl, but only
                                // those matching control.Type receive items.
                                var controlCheckboxes = new ObservableCollection<ControlCheckbox>();
                                var controlRadioButtons = new ObservableCollection<ControlRadioButton>();
                                var controlListBoxes = new ObservableCollection<ControlListBox>();


                                if (control.Type == MultiChoiceListType.CheckBox)
                                {
                                    // Only the CheckBox type fills options, which becomes
                                    // PickerControl.Values; the other types pass an empty list.
                                    foreach (var controlItem in controlItems)
                                    {
                                        var cValue = controlDataItems.Find(c => c.OptionID == controlItem.OptionID) != null;

                                        options.Add(controlItem.Text);

                                        var controlCheckbox = new ControlCheckbox
                                        {
                                            Control = control,
                                            ControlItem = controlItem,
                                            Label = TrimString(controlItem.Text),
                                            IsChecked = cValue,
                                        };

                                        controlCheckboxes.Add(controlCheckbox);
                                    }
                                }

                                if (control.Type == MultiChoiceListType.RadioButton)
                                {
                                    foreach (var controlItem in controlItems)
                                    {
                                        var cValue = controlDataItems.Find(c => c.OptionID == controlItem.OptionID) != null;

                                        var controlRadioButton = new ControlRadioButton
                                        {
                                            Control = control,
                                            ControlItem = controlItem,
                                            Label = TrimString(controlItem.Text),
                                            IsSelected = cValue,
                                            CheckBackGrd = cValue ? Color.Blue : Color.Transparent,
                                            CheckTextColor = cValue ? Color.White : Color.Black
                                       };

                                        controlRadioButtons.Add(controlRadioButton);
                                    }

                                }

                                if (control.Type == MultiChoiceListType.ListBox)
                                {
                                    foreach (var controlItem in controlItems)
                                    {
                                        var cValue = controlDataItems.Find(c => c.OptionID == controlItem.OptionID) != null;

                                        var controlListBox = new ControlListBox
                                        {
                                            Control = control,
                                            ControlItem = controlItem,
                                            Label = TrimString(controlItem.Text),
                                            IsSelected = cValue,
                                            CheckBackGrd = cValue ? Color.Blue : Color.Transparent,
                                            CheckTextColor = cValue ? Color.White : Color.Black,
                                        };

                                        controlListBoxes.Add(controlListBox);
                                    }

                                }

                                if (control.Type == MultiChoiceListType.DropDown)
                                {
                                    // DropDown options are stored as radio buttons too, and are
                                    // marked green instead of blue when selected.
                                    foreach (var controlItem in controlItems)
                                    {
                                        var cValue = controlDataItems.Find(c => c.OptionID == controlItem.OptionID) != null;

                                        var controlRadioButton = new ControlRadioButton
                                        {
                                            Control = control,
                                            ControlItem = controlItem,
                                            Label = TrimString(controlItem.Text),
                                            IsSelected = cValue,
                                            CheckBackGrd = cValue ? Color.Green : Color.Transparent,
                                            CheckTextColor = cValue ? Color.White : Color.Black,
                                        };

                                        controlRadioButtons.Add(controlRadioButton);
                                    }
                                }

                                // Multi-choice entries get a height of 100 in both the picker and
                                // the list entry; other controls keep 0.
                                ListNumberMaximumHeight = 100;

                                pickerControl = new PickerControl
                                {
                                    PickerControlID = control.ID,
                                    Title = control.Name,
                                    Values = options,
                                    Height = ListNumberMaximumHeight,
                                    ControlCheckboxes = controlCheckboxes,
                                    ControlRadioButtons = controlRadioButtons,
                                    ControlListBox = controlListBoxes,
                                };
                            }

                            if (!control.Deleted)
                            {
                                CustomDataFormControlListUI.Add(new CustomDataFormUI
                                {   
                                    Control = control,
                                    Title = formTitle,
                                    Data = DateValueString,
                                    IsChecked = BooleanValue,
                                    RadRichTextSource = RTControlsSource,
                                    PickerControl = pickerControl,
                                    Height = ListNumberMaximumHeight,
                                    Mandatory = Mandatory,
                                    Minimum = Minimum,
                                    Maximum = Maximum,
                                    Columns = Columns,
                                    ValidationText = ValidationText,
                                });
                            }
                        }
                    }
                }
                // Raised once, after the collection is filled, so bindings pick up the replaced
                // list; nothing is raised when no row is selected.
                OnPropertyChanged("CustomDataFormControlListUI");
            }
        }

        /// <summary>
        /// The plan and Enabled are set before SetUpBase and SetupUI build the page.
        /// </summary>
        public void OnAppearing()
        {
            Plan = _planUtilService.LoadPlan(0);
            Enabled = _planUtilService.CanEditPlanCDF(Plan);

            SetUpBase();
            SetupUI();
        }

        /// <summary>
        /// PlanFormsViewModel clears this flag again before it opens a form's sections.
        /// </summary>
        public void OnDisappearing()
        {
            _appStateHolder.CDFPoppingViews = true;
        }
    }
}
