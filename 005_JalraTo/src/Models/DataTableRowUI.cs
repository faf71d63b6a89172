namespace JalraTo.Models
{
    /// <summary>
    /// One row of a custom form data table, as listed on the table's rows screen. Row is one-based.
    /// </summary>
    public class DataTableRowUI
    {
        public int ParentMobileID { get; set; }

        public int Row { get; set; }

        public string Title { get; set; }
    }
}
