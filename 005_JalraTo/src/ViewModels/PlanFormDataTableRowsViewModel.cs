/*
 * Lists the rows of a plan form's data table and lets the user add a row or open one. SetupUI
 * takes the row count from the first child control of the selected table and makes one
 * DataTableRowUI per data entry, numbered from 1. Selecting a row stores it and its number in
 * shared app state, then navigates to PlanFormDataTableRowControlsViewModel, which reads them.
 * Adding a row creates it through the data service and then rebuilds the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Meldaro.Enums;
using JalraTo.Models;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class PlanFormDataTableRowsViewModel : PlanCDFBaseViewModel
    {
        private ObservableCollection<DataTableRowUI> _dataTableRowListUI;
        /// <summary>
        /// Expression-bodied, so each read of the property creates a new Command.
        /// </summary>
        public ICommand AddNewRowCommand => new Command(OnAddNewRowCommand);
        public ICommand SelectRowCommand => new Command(OnSelectRowCommand);
        public ObservableCollection<DataTableRowUI> DataTableRowListUI
        {
            get => _dataTableRowListUI;
            // The setter raises no change notice; SetupUI raises it explicitly after filling the
            // list.
            set => _dataTableRowListUI = value;
        }

        public PlanFormDataTableRowsViewModel()
        {
        }

        private void OnAddNewRowCommand(object obj)
        {
            var dataTableControlMobileID  = _appStateHolder.CDF_DataTableSelectedControlMobileID;
            var formID = _appStateHolder.CDF_FormSelectedID;
            var formDataMobileID = _customFormDataService.GetFormDataMobileIdByCustomFormIDForPlan(planMobileId, formID);

            _customFormDataDataService.AddNewRow(dataTableControlMobileID, formDataMobileID, FeatureType.CDF);

            SetupUI();
        }

        private async void OnSelectRowCommand(object obj)
        {
            var dataTableRow = (DataTableRowUI)obj;
            // Both values must be stored before navigating, because the row controls page reads
            // them when it appears.
            _appStateHolder.CDF_DataTableRowObjectSelected = dataTableRow;            
            _appStateHolder.CDF_RowSelected = dataTableRow.Row;

            await _navigationService.NavigateToAsync<PlanFormDataTableRowControlsViewModel>(this);
        }

        private void SetupUI() 
        {
            var dataTableControlMobileID = _appStateHolder.CDF_SectionSelectedControlMobileID;
            var dataTableControl = _customFormDataService.GetPlanControlByMobileID(planMobileId, dataTableControlMobileID, formDataMobileId);

            if (dataTableControl != null)
            {
                Title = dataTableControl.Name;
            }

            var dataTableRowControls = _customFormDataService.GetCDFControlsByParentMobileID(_appStateHolder.CDF_DataTableSelectedControlMobileID, formDataMobileId);

            DataTableRowListUI = new ObservableCollection<DataTableRowUI>();

            // The row count comes from the first child column only; with three data entries there,
            // the list shows "Row  1" to "Row  3" with Row values 1 to 3. With no children or no
            // data, the list stays empty.
            if (dataTableRowControls != null && dataTableRowControls.Count > 0 && dataTableRowControls[0] != null && dataTableRowControls[0].ControlData != null && dataTableRowControls[0].ControlData.Count > 0)
            {
                var cnt = dataTableRowControls[0].ControlData.Count;
                var pmid = dataTableRowControls[0].ParentMobileID;

                for (int i = 0; i < cnt; i++)
                {
                    DataTableRowListUI.Add(new DataTableRowUI
                    {
                        ParentMobileID = pmid,
                        Row = i + 1,
                        Title = $"Row  {i + 1}",
                    });
                }
            }

            // Needed because the DataTableRowListUI setter does not notify.
            OnPropertyChanged("DataTableRowListUI");
        }

        public void OnAppearing()
        {
            Plan = _planUtilService.LoadPlan(0);
            Enabled = _planUtilService.CanEditPlanCDF(Plan);

            SetUpBase();
            SetupUI();
        }

        public void OnDisappearing()
        {
            _appStateHolder.CDFPoppingViews = true;
        }

    }
}
