/*
 * Builds the list of editable entries shown for one row of a data table inside a review's custom
 * data form. OnAppearing loads the review, decides from the user it is with whether editing is
 * enabled, runs the base setup and then SetupUI. SetupUI reads the selected form, control and row
 * from the shared app state holder and fetches the table's child controls. It creates data for any
 * child that has none, and turns each non-deleted child other than a label into a CustomDataFormUI
 * entry, whose value comes from that control's data at index Row - 1. OnDisappearing only sets the
 * CDFPoppingViews flag on the shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ninject;

namespace JalraTo.ViewModels
{
    public class ReviewFormDataTableRowControlsViewModel : ReviewCDFBaseViewModel
    {

        #region Private Variables
        /// <summary>
        /// The row object picked on the rows page, read back from shared state in SetupUI; its Row
        /// and ParentMobileID pick which table and which data entry are shown.
        /// </summary>
        private Models.DataTableRowUI DataTableRowUI;
        /// <summary>
        /// One-based row number; each child control keeps one ControlData entry per row, so row 2
        /// reads ControlData[1].
        /// </summary>
        private int Row;
        /// <summary>
        /// Resolved from the app's Ninject container when the view model is built; used here only
        /// to count a row's attachments.
        /// </summary>
        private readonly Meldaro.Services.Database.Interfaces.IEvidenceDataService _evidenceDataService =
         App.Container.Get<Meldaro.Services.Database.Interfaces.IEvidenceDataService>();
        #endregion

        #region Constructors
        public ReviewFormDataTableRowControlsViewModel()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Title is set up to three times in turn: the parent control's name, then "Row - n" when a
        /// row is selected, then the name of any label control in the row, so the last one found
        /// wins.
        /// </summary>
        private void SetupUI()
        {
            int reviewMobileId = _appStateHolder.ReviewMobileID;
            int CDFMobileId = _appStateHolder.CDF_FormSelectedID;
            // Ties the control lookups and data creation below to this review's instance of the
            // selected custom form.
            int formDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(reviewMobileId, CDFMobileId);
            int selectedControlMobileId = _appStateHolder.CDF_EditorSelectedControlMobileID;


            Meldaro.Models.Database.Control ctrlParent = _customFormDataService.GetReviewControlByMobileID(reviewMobileId, selectedControlMobileId, formDataMobileId);

            if (ctrlParent != null)
            {
                Title = ctrlParent.Name;
            }

            // The cast assumes the rows page stored a DataTableRowUI; when nothing is selected the
            // list is left as it was and no property change is raised.
            DataTableRowUI = (Models.DataTableRowUI)_appStateHolder.CDF_DataTableRowObjectSelected;


            if (DataTableRowUI != null)
            {
                Row = DataTableRowUI.Row;
                Title = string.Format("Row - {0}", Row);
                System.Console.WriteLine("Title: - " + Title);

                int parentMobileId = DataTableRowUI.ParentMobileID;

                // The table's child controls, each holding one ControlData entry per row, as the
                // rows page counts them.
                List<Meldaro.Models.Database.Control> controls = _customFormDataService.GetCDFControlsByParentMobileID(parentMobileId, formDataMobileId);
                // A fresh collection each time, so running SetupUI again replaces the list instead
                // of adding to it.
                CustomDataFormControlListUI = new ObservableCollection<Models.CustomDataFormUI>();
                foreach (Meldaro.Models.Database.Control ctrl in controls)
                {
                    // Controls with no data get data created for this form data before their
                    // values are read.
                    if ((ctrl != null && ctrl.ControlData == null) || (ctrl.ControlData != null && ctrl.ControlData.Count == 0))
                    {
                        _customFormDataDataService.CreateControlData(ctrl, formDataMobileId, Meldaro.Enums.FeatureType.Other);
                    }

                    // Defaults kept when the control's type fills nothing: no text, unchecked,
                    // height 0 and no validation hint.
                    DateTime dt = new DateTime();
                    string strData = null;
                    bool checkData = false;
                    int height = 0;
                    string validationText = "";
                    if (ctrl != null)
                    {
                        // The five settings are found by SettingID; Mandatory's value is converted
                        // to a bool, the rest are used as integers.
                        bool mandatory = Convert.ToBoolean(ctrl.ControlSettings.Find(s => s.SettingID == Meldaro.Enums.Settings.Mandatory).Value);
                        int minimum = ctrl.ControlSettings.Find(s => s.SettingID == Meldaro.Enums.Settings.MinLength).Value;
                        int maximum = ctrl.ControlSettings.Find(s => s.SettingID == Meldaro.Enums.Settings.MaxLength).Value;
                        int columns = ctrl.ControlSettings.Find(s => s.SettingID == Meldaro.Enums.Settings.Columns).Value;
                        int height1 = ctrl.ControlSettings.Find(s => s.SettingID == Meldaro.Enums.Settings.Rows).Value;


                        string title = "";
                        int evidenceCount = 0;

                        if (mandatory)
                        {
                            validationText = " *";
                        }

                        // The length range goes in front of the mandatory mark: minimum 3, maximum
                        // 10 and mandatory give "3-10 *"; only minimum 3 gives ">=3"; only maximum
                        // 10 gives "<=10"; neither leaves just " *" or "".
                        if (minimum > 0 && maximum > 0)
                        {
                            validationText = string.Format("{0}-{1}{2}", minimum, maximum, validationText);
                        }
                        else if (minimum > 0)
                        {
                            validationText = string.Format(">={0}{1}", minimum, validationText);
                        }
                        else if (maximum > 0)
                        {
                            validationText = string.Format("<={0}{1}", maximum, validationText);
                        }

                        // A label control only sets the page Title to its name and is never added
                        // to the list.
                        if (ctrl.ControlTypeID == Meldaro.Enums.ControlType.Label)
                        {
                            Title = ctrl.Name;
                        }
                        else
                        {
                            Models.PickerControl pickerControl = new Models.PickerControl();
                            Telerik.XamarinForms.RichTextEditor.RichTextSource source = null;
                            title = ctrl.Name ?? "";
                            System.Console.WriteLine(string.Format("Control Title: {0} Count: {1}", title, ctrl.ControlData.Count));
                            // Only the block matching ControlTypeID acts. Row <= Count guards the
                            // Row - 1 index: with 3 data entries rows 1 to 3 read indices 0 to 2,
                            // and row 4 leaves strData null.
                            if (ctrl.ControlTypeID == Meldaro.Enums.ControlType.SingleLine || ctrl.ControlTypeID == Meldaro.Enums.ControlType.MultiLine)
                            {
                                if (ctrl.ControlData.Count > 0 && Row <= ctrl.ControlData.Count)
                                {
                                    strData = ctrl.ControlData[Row - 1].Data;
                                }
                            }
                            // strData is set only when the stored text parses as a boolean, and
                            // checkData takes the parsed value; text that fails to parse leaves
                            // strData null and checkData false.
                            if (ctrl.ControlTypeID == Meldaro.Enums.ControlType.Checkbox)
                            {

                                if (ctrl.ControlData.Count > 0 && Row <= ctrl.ControlData.Count)
                                {
                                    Meldaro.Models.Database.ControlData cd = ctrl.ControlData[Row - 1];
                                    if (Boolean.TryParse(cd.Data, out checkData))
                                    {
                                        strData = cd.Data;
                                    }
                                }

                            }
                            // Stored text that parses as a date is kept as it is; text that fails
                            // to parse, or no entry for this row, falls back to a fixed default
                            // date formatted in the current culture.
                            if (ctrl.ControlTypeID == Meldaro.Enums.ControlType.Date)
                            {
                                if (ctrl.ControlData.Count > 0 && Row <= ctrl.ControlData.Count)
                                {
                                    Meldaro.Models.Database.ControlData cd1 = ctrl.ControlData[Row - 1];
                                    if (DateTime.TryParse(cd1.Data, out dt))
                                    {
                                        strData = cd1.Data;
                                    }
                                    else
                                    {
                                        strData = new DateTime(2023, 1, 1).ToString();
                                    }
                                }
                                else
                                {
                                    strData = new DateTime(2023, 1, 1).ToString();
                                }


                            }
                            // The HTML comes from the control's Name, not its data; images get
                            // full width and auto height, and the source built from the raw name
                            // is replaced by the modified string.
                            if (ctrl.ControlTypeID == Meldaro.Enums.ControlType.RichText)
                            {
                                source = Telerik.XamarinForms.RichTextEditor.RichTextSource.FromString(ctrl.Name);


                                string modifiedString = ctrl.Name.Replace("<img ", "<img width=\"100%\" height=\"auto\" ");

                                int htmlLength = modifiedString.Length;
                                // Height steps in 30s from the length of the HTML text, rounded
                                // down: 95 characters give 90, and under 30 characters give 30.
                                height = htmlLength >= 30 ? 30 * (htmlLength / 30) : 30;

                                source = modifiedString;
                            }
                            // The title shows the evidence count for this row's data entry in
                            // brackets, with two spaces, such as "Photos  [2]"; with no entry for
                            // the row the plain name stays.
                            if (ctrl.ControlTypeID == Meldaro.Enums.ControlType.Attachment)
                            {
                                if (ctrl != null && ctrl.ControlData != null && ctrl.ControlData.Count > 0 && Row <= ctrl.ControlData.Count)
                                {
                                    Meldaro.Models.Database.ControlData controlData = ctrl.ControlData[Row - 1];
                                    System.Collections.Generic.List<Meldaro.Models.Database.Evidence> evidences = _evidenceDataService.GetReviewCDFEvidenceByControlMobileID(controlData.MobileID);
                                    evidenceCount = evidences != null ? evidences.Count : 0;
                                    title = string.Format("{0}  [{1}]", ctrl.Name, evidenceCount);
                                }
                            }
                            // An item counts as chosen when the row's DataItems hold an entry with
                            // the same OptionID; with no data entry for the row the empty list
                            // leaves every item unchosen.
                            if (ctrl.ControlTypeID == Meldaro.Enums.ControlType.MultiChoice)
                            {
                                List<string> values = new List<string>();
                                List<Meldaro.Models.Database.ControlItem> controlItems = ctrl.ControlItems;
                                List<Meldaro.Models.Database.ControlData> controlDataItems = ctrl.ControlData;
                                List<Meldaro.Models.Database.ControlDataItem> controlDataDataItems = new List<Meldaro.Models.Database.ControlDataItem>();


                                // As with the other types, Row is checked against Count before
                                // the Row - 1 lookup.
                                if (ctrl != null && ctrl.ControlData != null && ctrl.ControlData.Count > 0 && Row <= ctrl.ControlData.Count)
                                {
                                    controlDataDataItems = ctrl.ControlData[Row - 1].DataItems;
                                }

                                ObservableCollection<Models.ControlCheckbox> controlCheckboxes = new ObservableCollection<Models.ControlCheckbox>();
                                ObservableCollection<Models.ControlRadioButton> ControlRadioButtons = new ObservableCollection<Models.ControlRadioButton>();
                                ObservableCollection<Models.ControlListBox> ControlListBoxes = new ObservableCollection<Models.ControlListBox>();

                                // Only the checkbox style fills values with item texts; for the
                                // other styles the picker's Values list stays empty.
                                if (ctrl.Type == Meldaro.Enums.MultiChoiceListType.CheckBox)
                                {
                                    foreach (Meldaro.Models.Database.ControlItem controlItem in controlItems)
                                    {
                                        var result = controlDataDataItems.Find(c => c.OptionID == controlItem.OptionID);
                                        bool isChecked = (result != null);

                                        values.Add(controlItem.Text);
                                        Models.ControlCheckbox checkbox = new Models.ControlCheckbox { Control = ctrl, ControlItem = controlItem, Label = controlItem.Text, IsChecked = isChecked };
                                        controlCheckboxes.Add(checkbox);

                                    }
                                }

                                // Radio buttons and list boxes mark chosen items with a blue
                                // background and white text, unchosen ones with a transparent
                                // background and black text.
                                if (ctrl.Type == Meldaro.Enums.MultiChoiceListType.RadioButton)
                                {
                                    foreach (Meldaro.Models.Database.ControlItem controlItem in controlItems)
                                    {
                                        var result = controlDataDataItems.Find(c => c.OptionID == controlItem.OptionID);
                                        bool isChecked = (result != null);

                                        Models.ControlRadioButton rbuttons = new Models.ControlRadioButton { Control = ctrl, ControlItem = controlItem, Label = controlItem.Text, IsSelected = isChecked, CheckBackGrd = isChecked ? Xamarin.Forms.Color.Blue : Xamarin.Forms.Color.Transparent, CheckTextColor = isChecked ? Xamarin.Forms.Color.White : Xamarin.Forms.Color.Black };
                                        ControlRadioButtons.Add(rbuttons);

                                        

                                    }
                                }

                                if (ctrl.Type == Meldaro.Enums.MultiChoiceListType.ListBox)
                                {
                                    foreach (Meldaro.Models.Database.ControlItem controlItem in controlItems)
                                    {
                                        var result = controlDataDataItems.Find(c => c.OptionID == controlItem.OptionID);
                                        bool isChecked = (result != null);
                                        Models.ControlListBox listBox = new Models.ControlListBox { Control = ctrl, ControlItem = controlItem, Label = controlItem.Text, IsSelected = isChecked, CheckBackGrd = isChecked ? Xamarin.Forms.Color.Blue : Xamarin.Forms.Color.Transparent, CheckTextColor = isChecked ? Xamarin.Forms.Color.White : Xamarin.Forms.Color.Black };
                                        ControlListBoxes.Add(listBox);
                                    }
                                }


                                // Drop-down options go into the same radio-button collection, told
                                // apart only by a green highlight for chosen items.
                                if (ctrl.Type == Meldaro.Enums.MultiChoiceListType.DropDown)
                                {
                                    foreach (Meldaro.Models.Database.ControlItem controlItem in controlItems)
                                    {
                                        var result = controlDataDataItems.Find(c => c.OptionID == controlItem.OptionID);
                                        bool isChecked = (result != null);
                                        Models.ControlRadioButton rbuttons = new Models.ControlRadioButton { Control = ctrl, ControlItem = controlItem, Label = controlItem.Text, IsSelected = isChecked, CheckBackGrd = isChecked ? Xamarin.Forms.Color.Green : Xamarin.Forms.Color.Transparent, CheckTextColor = isChecked ? Xamarin.Forms.Color.White : Xamarin.Forms.Color.Black };
                                        ControlRadioButtons.Add(rbuttons);
                                    }
                                }


                                // Multi-choice entries get a fixed height of 100 whatever the
                                // number of items.
                                height = 100;
                                // All three collections are handed to the picker even though only
                                // the one matching ctrl.Type is filled.
                                pickerControl = new Models.PickerControl { PickerControlID = ctrl.ID, Title = ctrl.Name, Values = values, Height = height, ControlCheckboxes = controlCheckboxes, ControlRadioButtons = ControlRadioButtons, ControlListBox = ControlListBoxes };


                            }

                            // Deleted controls still get data created and settings read above but
                            // are left out of the list.
                            if (!ctrl.Deleted)
                            {
                                CustomDataFormControlListUI.Add(new Models.CustomDataFormUI { Control = ctrl, Title = title, Data = strData, IsChecked = checkData, RadRichTextSource = source, PickerControl = pickerControl, Height = height, Mandatory = mandatory, Minimum = minimum, Maximum = maximum, Columns = columns, ValidationText = validationText });
                            }


                        }
                    }
                }
                // Raised once after the whole list is built so the bound view picks up the new
                // collection.
                OnPropertyChanged("CustomDataFormControlListUI");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Review and Enabled are worked out before SetUpBase and SetupUI run; editing is allowed
        /// only when CanEditReviewCDF permits it for the user the review is with.
        /// </summary>
        public void OnAppearing()
        {
            Review = _reviewUtilService.LoadReview(0);
            Meldaro.Models.Database.User user = _reviewUtilService.WhosReviewWith(Review);
            Enabled = _reviewUtilService.CanEditReviewCDF(user, Review);

            // now set up the base window
            SetUpBase();
            SetupUI();
            
        }

        /// <summary>
        /// Only the shared flag is set; the selected row object stays in app state.
        /// </summary>
        public void OnDisappearing()
        {
            _appStateHolder.CDFPoppingViews = true;
        }
        #endregion
    }
}
