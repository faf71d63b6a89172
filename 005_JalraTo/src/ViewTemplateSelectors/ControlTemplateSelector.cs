/*
 * Chooses which Xamarin.Forms DataTemplate renders each form-control item in a templated list.
 * Items that are CustomDataFormUI are switched on their Control's ControlTypeID, and MultiChoice
 * controls are switched again on Control.Type to pick a list style. Unknown control types and
 * items of any other kind get EmptyControlTemplate. The template properties must be assigned
 * before selection runs, since each case only returns whatever is stored.
 */
using System;
using Meldaro.Enums;
using JalraTo.Models;
using Xamarin.Forms;

namespace JalraTo.ViewTemplateSelectors
{
  public class ControlTemplateSelector : Xamarin.Forms.DataTemplateSelector
  {
    /// <summary>
    /// Used for items that are not CustomDataFormUI and for control types without a case of their
    /// own.
    /// </summary>
    public DataTemplate EmptyControlTemplate { get; set; }
    public DataTemplate SingleControlTemplate { get; set; }
    public DataTemplate MultiTextControlTemplate { get; set; }
    public DataTemplate MultiChoiceDropDownControlTemplate { get; set; }
    public DataTemplate MultiChoiceCheckBoxControlTemplate { get; set; }
    public DataTemplate MultiChoiceRadioButtonControlTemplate { get; set; }
    public DataTemplate MultiChoiceListBoxControlTemplate { get; set; }
    public DataTemplate LabelControlTemplate { get; set; }
    public DataTemplate DatePickerControlTemplate { get; set; }
    public DataTemplate DataTableControlTemplate { get; set; }
    public DataTemplate CheckboxControlTemplate { get; set; }
    public DataTemplate AttachmentControlTemplate { get; set; }
    public DataTemplate SectionControlTemplate { get; set; }
    protected override DataTemplate OnSelectTemplate(object obj, BindableObject container)
    {
      if (obj is CustomDataFormUI)
      {
        // The check above ensures this cast succeeds; Control is read without a null check, so
        // every item needs one.
        var control = (CustomDataFormUI) obj;
        switch (control.Control.ControlTypeID)
        {
          case Meldaro.Enums.ControlType.SingleLine:
            return SingleControlTemplate;

          case ControlType.MultiLine:
            return MultiTextControlTemplate;

          case ControlType.Label:
            return LabelControlTemplate;

          case ControlType.MultiChoice:
            // A MultiChoice item needs a second lookup on its list style, e.g. RadioButton gives
            // MultiChoiceRadioButtonControlTemplate.
            switch (control.Control.Type)
            {
              case MultiChoiceListType.DropDown:
                return MultiChoiceDropDownControlTemplate;

              case MultiChoiceListType.CheckBox:
                return MultiChoiceCheckBoxControlTemplate;

              case MultiChoiceListType.ListBox:
                return MultiChoiceListBoxControlTemplate;

              case MultiChoiceListType.RadioButton:
                return MultiChoiceRadioButtonControlTemplate;

              default:
                // An unlisted list style falls back to the dropdown rather than the empty
                // template.
                return MultiChoiceDropDownControlTemplate;
            }

          case ControlType.DataTable:
            return DataTableControlTemplate;

          case ControlType.Date:
            return DatePickerControlTemplate;

          case Meldaro.Enums.ControlType.Checkbox:
            return CheckboxControlTemplate;

          case ControlType.Attachment:
            return AttachmentControlTemplate;

          case ControlType.Section:
            return SectionControlTemplate;

          default:
            return EmptyControlTemplate;
        }
      }
      else
      {
        return EmptyControlTemplate;
      }


    }
  }
}
