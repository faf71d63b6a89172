/*
 * Builds the display list for the child controls of the section control chosen on a review's
 * custom data form. OnAppearing loads the review, sets Enabled from who holds it, resets the
 * selected row in app state to 0, and runs SetUpBase and then SetupUI. SetupUI turns each child
 * into one CustomDataFormUI entry based on its settings, its first data row and its control type.
 * Each entry carries validation text, the stored value, rich text and height, an attachment count
 * or multi-choice options. Label children set the page title instead of adding an entry, and
 * deleted children are left out.
 */
using Ninject;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using JalraTo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
	public class ReviewFormControlsViewModel : ReviewCDFBaseViewModel
	{
		/// <summary>
		/// Used only to count the evidence linked to attachment controls.
		/// </summary>
		readonly IEvidenceDataService _evidenceDataService = App.Container.Get<IEvidenceDataService>();

		public ReviewFormControlsViewModel()
		{
		}

		/// <summary>
		/// The list is replaced with a new collection on every call. When the section control is
		/// not found, the old list and title stay.
		/// </summary>
		private void SetupUI()
		{
			var mobileId = _appStateHolder.CDF_SectionSelectedControlMobileID;
			var control = _customFormDataService.GetReviewControlByMobileID(reviewMobileId, mobileId, formDataMobileId);

			if (control != null)
			{
				Title = control.Name;
				List<Control> controls = _customFormDataService.GetCDFControlsByParentMobileID(control.MobileID, formDataMobileId);

				CustomDataFormControlListUI = new ObservableCollection<CustomDataFormUI>();
				foreach (var childControl in controls)
				{
					// Per-child defaults. A type that does not set a value leaves null data,
					// false, height 0 or empty validation text in its entry.
					DateTime dateValue = new DateTime();
					string data = null;
					bool booleanValue = false;
					int height = 0;
					string validationText = "";
					// Controls with no row data get one created, so the later read of
					// ControlData[0] has a row to index. The second condition dereferences
					// childControl without a null check.
					if ((childControl != null && childControl.ControlData == null) || (childControl.ControlData != null && childControl.ControlData.Count == 0))
					{
						_customFormDataDataService.CreateControlData(childControl, formDataMobileId, FeatureType.Reviews);
					}
					if (childControl != null)
					{
						// Only the first data row is read, for every control type on this page.
						var controlData = childControl?.ControlData[0];

						// Find returns null when a setting is missing, so each of these five
						// settings must exist on every child, or reading Value throws.
						bool mandatory = Convert.ToBoolean(childControl.ControlSettings.Find(s => s.SettingID == Settings.Mandatory).Value);
						int minimum = childControl.ControlSettings.Find(s => s.SettingID == Settings.MinLength).Value;
						int maximum = childControl.ControlSettings.Find(s => s.SettingID == Settings.MaxLength).Value;
						int columns = childControl.ControlSettings.Find(s => s.SettingID == Settings.Columns).Value;
						int height2 = childControl.ControlSettings.Find(s => s.SettingID == Settings.Rows).Value;
						int attachments = 0;
						string title = "";
						// The mandatory mark is appended after any range text. Mandatory with
						// minimum 2 and maximum 10 gives "2-10 *", minimum 5 alone gives ">=5",
						// and mandatory with maximum 50 alone gives "<=50 *".
						if (mandatory)
						{
							validationText = " *";
						}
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
						// A label adds no entry and overwrites the page title, so with several
						// labels the last one wins.
						if (childControl.ControlTypeID == ControlType.Label)
						{
							Title = childControl.Name;
						}
						else
						{
							// Children that are not multi-choice keep this empty picker.
							var pickerControl = new PickerControl();
							RichTextSource source = null;

							title = childControl.Name ?? "";

							if (childControl.ControlTypeID == ControlType.SingleLine || childControl.ControlTypeID == ControlType.MultiLine)
							{
								if (childControl.ControlData.Count > 0)
								{
									data = childControl.ControlData[0].Data;
								}

							}
							// TryParse sets booleanValue to false on failure, and data then stays
							// null.
							if (childControl.ControlTypeID == ControlType.Checkbox && childControl.ControlData.Count > 0)
							{
								var radioData = childControl.ControlData[0];
								if (bool.TryParse(radioData.Data, out booleanValue))
								{
									data = radioData.Data;
								}
							}
							// When the stored text does not parse as a date under the current
							// culture, or there is no row, a fixed fallback date is used,
							// formatted with the current culture.
							if (childControl.ControlTypeID == ControlType.Date)
							{
								if (childControl.ControlData.Count > 0)
								{
									var tempData = childControl.ControlData[0];
									if (DateTime.TryParse(tempData.Data, out dateValue))
									{
										data = tempData.Data;
									}
									else
									{
										data = new DateTime(2023, 1, 1).ToString();
									}
								}
								else
								{
									data = new DateTime(2023, 1, 1).ToString();
								}
							}
							// For rich text, the control's Name holds the HTML. Every img tag gets
							// full width and auto height. If the length did not change there was
							// no image, so the height follows the text length; otherwise it is
							// fixed at 300. The source built from the raw Name is then replaced by
							// the rewritten HTML through RichTextSource's conversion from string.
							if (childControl.ControlTypeID == ControlType.RichText)
							{
								source = RichTextSource.FromString(childControl.Name);
								string replacement = childControl.Name.Replace("<img ", "<img width=\"100%\" height=\"auto\" ");
								if (childControl.Name.Length == replacement.Length)
								{
									int textLength = RemoveHtmlTags(childControl.Name).Length;
									// Without images, height grows in steps of 30 with the
									// stripped text length. For example, 95 characters gives 30 ×
									// 3 = 90. Text shorter than 30 characters, or none, gives 30.
									height = textLength >= 30 ? 30 * (textLength / 30) : 30;
								}
								else
								{
									height = 300;
								}
								source = replacement;
							}
							// The title gets the number of evidence items linked to the first data
							// row, for example "Photos  [3]" with two spaces. With no data row,
							// the plain name and a count of 0 remain.
							if (childControl.ControlTypeID == ControlType.Attachment)
							{
								if (childControl != null)
								{
									if (childControl.ControlData != null)
									{
										if (childControl.ControlData.Count > 0)
										{
											ControlData controlData2 = childControl.ControlData[0];
											List<Evidence> evidences = _evidenceDataService.GetReviewCDFEvidenceByControlMobileID(controlData2.MobileID);
											attachments = (evidences != null) ? evidences.Count : 0;
											title = $"{childControl.Name}  [{attachments}]";
										}
									}
								}
							}
							// An option is marked as chosen when the first data row holds a data
							// item with the same OptionID. Only checkboxes fill values. Radio
							// buttons and list boxes highlight in blue, drop-downs go into the
							// radio list with green, and every multi-choice entry is given height
							// 100.
							if (childControl.ControlTypeID == ControlType.MultiChoice)
							{
								List<string> values = new List<string>();
								var controlItems = childControl.ControlItems;
								// Starts empty so that Find still works when the child has no data
								// row.
								List<ControlDataItem> dataItems = new List<ControlDataItem>();
								if (childControl != null)
								{
									if (childControl.ControlData != null)
									{
										if (childControl.ControlData.Count > 0)
										{
											dataItems = childControl.ControlData[0].DataItems;
										}
									}
								}
								ObservableCollection<ControlCheckbox> controlCheckBoxs = new ObservableCollection<ControlCheckbox>();
								ObservableCollection<ControlRadioButton> controlRadioButtons = new ObservableCollection<ControlRadioButton>();
								ObservableCollection<ControlListBox> controlListBoxes = new ObservableCollection<ControlListBox>();
								if (childControl.Type == MultiChoiceListType.CheckBox)
								{
									foreach (var controlItem in controlItems)
									{
										var controlDataItem = dataItems.Find(c => c.OptionID == controlItem.OptionID);
										bool isDataChecked = controlDataItem != null;
										values.Add(controlItem.Text);
										var controlCheckbox = new ControlCheckbox
										{
											Control = childControl,
											ControlItem = controlItem,
											Label = controlItem.Text,
											IsChecked = isDataChecked
										};
										controlCheckBoxs.Add(controlCheckbox);
									}
								}
								if (childControl.Type == MultiChoiceListType.RadioButton)
								{
									foreach (var controlItem in controlItems)
									{
										var controlDataItem = dataItems.Find(c => c.OptionID == controlItem.OptionID);
										bool isDataChecked = controlDataItem != null;
										var controlRadio = new ControlRadioButton
										{
											Control = childControl,
											ControlItem = controlItem,
											Label = controlItem.Text,
											IsSelected = isDataChecked,
											CheckBackGrd = isDataChecked ? Color.Blue : Color.Transparent,
											CheckTextColor = isDataChecked ? Color.White : Color.Black
										};
										controlRadioButtons.Add(controlRadio);
									}
								}

								if (childControl.Type == MultiChoiceListType.ListBox)
								{
									foreach (var controlItem in controlItems)
									{
										var controlDataItem = dataItems.Find(c => c.OptionID == controlItem.OptionID);
										bool isDataChecked = controlDataItem != null;

										var controlListbox = new ControlListBox
										{
											Control = childControl,
											ControlItem = controlItem,
											Label = controlItem.Text,
											IsSelected = isDataChecked,
											CheckBackGrd = isDataChecked ? Color.Blue : Color.Transparent,
											CheckTextColor = isDataChecked ? Color.White : Color.Black,
										};
										controlListBoxes.Add(controlListbox);
									}
								}
								if (childControl.Type == MultiChoiceListType.DropDown)
								{

									foreach (var controlItem in controlItems)
									{
										var controlDataItem = dataItems.Find(c => c.OptionID == controlItem.OptionID);
										bool isDataChecked = controlDataItem != null;
										var controlRadio = new ControlRadioButton
										{
											Control = childControl,
											ControlItem = controlItem,
											Label = controlItem.Text,
											IsSelected = isDataChecked,
											CheckBackGrd = isDataChecked ? Color.Green : Color.Transparent,
											CheckTextColor = isDataChecked ? Color.White : Color.Black
										};
										controlRadioButtons.Add(controlRadio);
									}
								}
								height = 100;
								pickerControl = new PickerControl
								{
									PickerControlID = childControl.ID,
									Title = childControl.Name,
									Values = values,
									Height = height,
									ControlCheckboxes = controlCheckBoxs,
									ControlRadioButtons = controlRadioButtons,
									ControlListBox = controlListBoxes
								};
							}
							// Deleted children get no entry, although a data row may already have
							// been created for them above.
							if (!childControl.Deleted)
							{
								CustomDataFormControlListUI.Add(new CustomDataFormUI()
								{
									Control = childControl,
									Title = title,
									Data = data,
									IsChecked = booleanValue,
									RadRichTextSource = source,
									PickerControl = pickerControl,
									Height = height,
									Mandatory = mandatory,
									Minimum = minimum,
									Maximum = maximum,
									Columns = columns,
									ValidationText = validationText,
									Attachments = attachments
								});

							}
						}
					}
				}
				OnPropertyChanged("CustomDataFormControlListUI");
			}
		}

        /// <summary>
        /// The non-greedy pattern removes each tag separately, so "&lt;b&gt;Hi&lt;/b&gt; there"
        /// becomes "Hi there". It is used only to measure the length of rich text.
        /// </summary>
        private string RemoveHtmlTags(string inputString)
        {
            return Regex.Replace(inputString, "<.*?>", "");
        }

        public void OnAppearing()
		{
			Review = _reviewUtilService.LoadReview(0);
			var reviewWithUser = _reviewUtilService.WhosReviewWith(Review);
			Enabled = _reviewUtilService.CanEditReviewCDF(reviewWithUser, Review);
			// CreateEvidenceControlObject in the attachments view model uses this value as the
			// RowPosition of a new data row, so opening this page resets it to the first row.
			_appStateHolder.CDF_RowSelected = 0;
			SetUpBase();
			SetupUI();
		}

		/// <summary>
		/// Sets the CDFPoppingViews flag in shared app state as the page goes away.
		/// </summary>
		public void OnDisappearing()
		{
			var reviewWithUser = _reviewUtilService.WhosReviewWith(Review);
			_appStateHolder.CDFPoppingViews = true;
		}
	}
}
