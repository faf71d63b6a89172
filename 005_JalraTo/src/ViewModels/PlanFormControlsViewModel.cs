/*
 * The view model builds the row list for one section of a plan's custom form. OnAppearing loads
 * the plan, sets Enabled, resets the selected row to 0 and calls SetUpBase before SetupUI. SetupUI
 * takes the section control from the app state and fetches its child controls, creating control
 * data where a control has none. From each control's settings, first data entry and type it builds
 * a CustomDataFormUI row, and deleted controls are left out. OnDisappearing clears earlier error
 * messages, validates the plan and sets the CDFPoppingViews flag in the shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JalraTo.Models;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Xamarin.Essentials;
using Xamarin.Forms;
using Predicate = System.Predicate<Meldaro.Models.Database.Control>;
using PredicateCD = System.Predicate<Meldaro.Models.Database.ControlData>;
using FFImageLoading.Forms;
using Ninject;
using Meldaro.Services.Database.Interfaces;
using Telerik.XamarinForms.RichTextEditor;

namespace JalraTo.ViewModels
{
    public class PlanFormControlsViewModel : PlanCDFBaseViewModel
    {
        /// <summary>
        /// Used only to count the attachments linked to attachment-type controls.
        /// </summary>
        private readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();

        public PlanFormControlsViewModel()
            : base()
        {

        }

        /// <summary>
        /// Relies on formDataMobileId and planMobileId from the base class; OnAppearing calls
        /// SetUpBase just before this.
        /// </summary>
        private void SetupUI()
        {
            Console.WriteLine($"PlanFormControlsViewModel - formDataMobileId: {formDataMobileId}");

            // Use the selected parent for the title
            int parentControlMobileID = _appStateHolder.CDF_SectionSelectedControlMobileID;

            // Preset the page as this is now on the return swipe
            bool can_edit = _planUtilService.WithAssessorCanEdit(Plan);

            // In CDF forms are sections...
            var parentControl = _customFormDataService.GetPlanControlByMobileID(planMobileId, parentControlMobileID, formDataMobileId);
            // Without a parent control the existing list is left untouched and no change is
            // raised.
            if (parentControl != null)
            {
                Title = parentControl.Name;

                List<Control> controls = _customFormDataService.GetCDFControlsByParentMobileID(parentControl.MobileID, formDataMobileId);

                // A new collection replaces the previous rows on every call.
                CustomDataFormControlListUI = new ObservableCollection<CustomDataFormUI>();

                foreach (var control in controls)
                {
                    Console.WriteLine($"Control: {control.ControlTypeID}");

                    DateTime conDate;

                    string conString = null;
                    bool conCheck = false;

					int itemsControlControls = 0;
					string itemsControlValidation = "";

					// make sure the control data setup is correct...
					if (control != null && (control.ControlData == null || (control.ControlData != null && control.ControlData.Count == 0)))
                    {
                        // The condition below is tested again afterwards, so a control whose data
                        // list is still empty is left out of the list.
                        _customFormDataDataService.CreateControlData(control, formDataMobileId, FeatureType.Plans);
                    }

                    if(control != null && control.ControlData != null && control.ControlData.Count > 0)
                        { 
                        // Only the first data entry is read for every control type.
                        ControlData conData = control?.ControlData[0];

                        #region Capture Control Setting ... 

                        // Settings are looked up by setting id; Mandatory is stored as a number
                        // and converted, so any nonzero value means mandatory.
                        bool conMandatory = Convert.ToBoolean(control.ControlSettings.Find(s => s.SettingID == Settings.Mandatory).Value);
                        int conMinimum = control.ControlSettings.Find(s => s.SettingID == Settings.MinLength).Value;
                        int conMaximum = control.ControlSettings.Find(s => s.SettingID == Settings.MaxLength).Value;
                        int conColumns = control.ControlSettings.Find(s => s.SettingID == Settings.Columns).Value;

                        int conNumOfAttachments = 0;

                        var minMaxHasBeenSet = control.ControlSettings.Find(s => s.SettingID == Settings.ListLayout).Value;
                        #endregion

                        if (conMandatory)
                        {
                            // Add dot at end of valid string
                            itemsControlValidation = " *";
                        }
                        // The validation text is composed from the settings. For example,
                        // mandatory with min 2 and max 10 gives "2-10 *", min 3 alone gives ">=3",
                        // and max 5 with mandatory gives "<=5 *".
                        if (conMinimum > 0 && conMaximum > 0)
                        {
                            itemsControlValidation = $"{conMinimum}-{conMaximum}{itemsControlValidation}";
                        }
                        else if (conMinimum > 0)
                        {
                            itemsControlValidation = $">={conMinimum}{itemsControlValidation}";
                        }
                        else if (conMaximum > 0)
                        {
                            itemsControlValidation = $"<={conMaximum}{itemsControlValidation}";
                        }

                        // A label adds no row and overwrites the page title, so when a section has
                        // several labels the last one wins.
                        if (control.ControlTypeID == ControlType.Label)
                        {
                            Title = control.Name ?? "";
                        }
                        else
						{
							PickerControl conPicker = new PickerControl();
							RichTextSource conRichText = null;
							string conTitle = control.Name ?? "";

							if (control.ControlTypeID == ControlType.SingleLine || control.ControlTypeID == ControlType.MultiLine)
							{
								conString = conData?.Data;
							}

							if (control.ControlTypeID == ControlType.Checkbox)
							{
								// conCheck holds the parsed value; conString is set only when the
								// stored text parses as a bool.
								if (bool.TryParse(conData?.Data, out conCheck))
								{
									conString = conData?.Data;
								}
							}

							if (control.ControlTypeID == ControlType.Date)
							{
								// Unparsable or missing dates fall back to today's short date
								// string, which is shown but not stored here.
								if (DateTime.TryParse(conData?.Data, out conDate))
								{
									conString = conData?.Data;
								}
								else
								{
									conString = DateTime.Now.ToShortDateString();
								}
							}

							if (control.ControlTypeID == ControlType.RichText)
							{
								// The rich-text source is built from the control's Name, not from
								// its stored data.
								conRichText = RichTextSource.FromString(control.Name);
							}

							if (control.ControlTypeID == ControlType.Attachment && conData != null)
							{

								// The count uses the data entry's MobileID; for example, three
								// links turn the title "Photos" into "Photos [3]".
								var evidences = _evidenceDataService.GetPlanCDFEvidenceByControlMobileID(conData?.MobileID??0);
								conNumOfAttachments = evidences != null ? evidences.Count : 0;
								conTitle = $"{control.Name} [{conNumOfAttachments}]";
							}

							if (control.ControlTypeID == ControlType.DataTable)
							{
								Console.WriteLine("Data Table in Plans");
							}

							if (control.ControlTypeID == ControlType.MultiChoice)
							{
								List<string> convalues = new List<string>();
								List<ControlItem> conItems = control.ControlItems;
								List<ControlDataItem> conDataItems = new List<ControlDataItem>(); 
								conDataItems = conData?.DataItems;

								ObservableCollection<ControlCheckbox> conControlCheckbox = new ObservableCollection<ControlCheckbox>();
								ObservableCollection<ControlRadioButton> conControlRadioButtons = new ObservableCollection<ControlRadioButton>();
								ObservableCollection<ControlListBox> conControlListBox = new ObservableCollection<ControlListBox>();


								// An option is marked selected when a data item carries the same
								// OptionID; only the CheckBox type also fills convalues with the
								// option texts.
								if (control.Type == MultiChoiceListType.CheckBox)
								{
									foreach (var conItem in conItems)
									{
										bool conSelected = conDataItems.Find(c => c.OptionID == conItem.OptionID) != null;

										convalues.Add(conItem.Text);

										ControlCheckbox controlCheckbox = new ControlCheckbox
										{
											Control = control,
											ControlItem = conItem,
											Label = TrimString(conItem.Text),
											IsChecked = conSelected,
											Enabled = can_edit
										};

										conControlCheckbox.Add(controlCheckbox);
									}
								}

								if (control.Type == MultiChoiceListType.RadioButton)
								{
									foreach (var conItem in conItems)
									{
										bool conSelected = conDataItems.Find(c => c.OptionID == conItem.OptionID) != null;

										ControlRadioButton controlRadioButton = new ControlRadioButton
										{
											Control = control,
											ControlItem = conItem,
											Label = TrimString(conItem.Text),
											IsSelected = conSelected,
											CheckBackGrd = conSelected ? Color.Blue : Color.Transparent,
											CheckTextColor = conSelected ? Color.White : Color.Black,
											Enabled = can_edit
										};

										conControlRadioButtons.Add(controlRadioButton);
									}
								}

								if (control.Type == MultiChoiceListType.ListBox)
								{
									foreach (var conItem in conItems)
									{
										bool conSelected = conDataItems.Find(c => c.OptionID == conItem.OptionID) != null;

										ControlListBox controlListBox = new ControlListBox
										{
											Control = control,
											ControlItem = conItem,
											Label = TrimString(conItem.Text),
											IsSelected = conSelected,
											CheckBackGrd = conSelected ? Color.Blue : Color.Transparent,
											CheckTextColor = conSelected ? Color.White : Color.Black,
											Enabled = can_edit
										};

										conControlListBox.Add(controlListBox);
									}
								}

								// Drop-down options reuse the radio-button model but are
								// highlighted in green instead of blue.
								if (control.Type == MultiChoiceListType.DropDown)
								{
									foreach (var conItem in conItems)
									{
										bool conSelected = conDataItems.Find(c => c.OptionID == conItem.OptionID) != null;

										ControlRadioButton controlRadioButton = new ControlRadioButton
										{
											Control = control,
											ControlItem = conItem,
											Label = TrimString(conItem.Text),
											IsSelected = conSelected,
											CheckBackGrd = conSelected ? Color.Green : Color.Transparent,
											CheckTextColor = conSelected ? Color.White : Color.Black,
											Enabled = can_edit
										};

										conControlRadioButtons.Add(controlRadioButton);
									}
								}

								// Multi-choice rows get a fixed height of 100; every other type
								// keeps 0.
								itemsControlControls = 100;
								conPicker = new PickerControl { PickerControlID = control.ID, Title = control.Name??"", Values = convalues, Height = itemsControlControls, ControlCheckboxes = conControlCheckbox, ControlRadioButtons = conControlRadioButtons, ControlListBox = conControlListBox };
							}
							

							// Deleted controls may still have had data created above, but they get
							// no row.
							if (!control.Deleted)
							{
								CustomDataFormControlListUI.Add(new CustomDataFormUI
								{
									Control = control,
									Title = conTitle??"",
									Data = conString,
									IsChecked = conCheck,
									RadRichTextSource = conRichText,
									PickerControl = conPicker,
									Height = itemsControlControls,
									Mandatory = conMandatory,
									Minimum = conMinimum,
									Maximum = conMaximum,
									Columns = conColumns,
									ValidationText = itemsControlValidation,
									Attachments = conNumOfAttachments,
									Enabled = can_edit
								});
							}
						}
					}
                }


                OnPropertyChanged("CustomDataFormControlListUI");
            }
        }

        public void OnAppearing()
        {
            Plan = _planUtilService.LoadPlan(0);
            Enabled = _planUtilService.CanEditPlanCDF(Plan);
            // The selected row is reset to 0 each time the page appears.
            _appStateHolder.CDF_RowSelected = 0;
            SetUpBase();
            SetupUI();
        }

        public void OnDisappearing()
        {
            // Earlier errors are cleared before validating, so only the current validation results
            // remain.
            _errorUtilService.ClearCDFErrorMessages();
            _planUtilService.CDFValidateForPlan(Plan);
            _appStateHolder.CDFPoppingViews = true;
        }
    }
}
