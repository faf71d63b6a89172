using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JalraTo.Models
{
    /// <summary>
    /// The options of a multi-choice control, as check boxes, radio buttons or list box items;
    /// PickerControlID is the control's server ID.
    /// </summary>
    public class PickerControl
    {
        public int PickerControlID { get; set; }

        public string Title { get; set; }

        public List<string> Values { get; set; }

        public int Height { get; set; }

        public ObservableCollection<ControlCheckbox> ControlCheckboxes { get; set; }

        public ObservableCollection<ControlRadioButton> ControlRadioButtons { get; set; }

        public ObservableCollection<ControlListBox> ControlListBox { get; set; }
    }
}
