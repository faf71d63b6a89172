/*
 * Lists the rows of a data table control in a review's custom data form and lets the user add a
 * row or open one. SetupUI reads the table's child controls and makes one DataTableRowUI per data
 * entry of the first child, numbered from 1. Selecting a row stores it and its number in the
 * shared app state before navigating to the row's controls page, which reads them back. Adding a
 * row asks the data service for one, then rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using JalraTo.Models;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class ReviewFormDataTableRowsViewModel : ReviewCDFBaseViewModel
    {
        #region Variables
        private ObservableCollection<DataTableRowUI> _dataTableRowListUI;
        #endregion

        #region Commands
        /// <summary>
        /// A new Command is created each time the property is read.
        /// </summary>
        public ICommand AddNewRowCommand { get { return new Command(OnAddNewRowCommand); } }
        public ICommand SelectRowCommand { get { return new Command(OnSelectRowCommand); } }

        #endregion

        #region Properities
        public ObservableCollection<DataTableRowUI> DataTableRowListUI { get { return _dataTableRowListUI; } set { _dataTableRowListUI = value; } }
        #endregion
        #region Constructors
        public ReviewFormDataTableRowsViewModel()
        {

        }
        #endregion

        #region Methods
        private void OnAddNewRowCommand(object obj)
        {
            int tableMobileId = _appStateHolder.CDF_DataTableSelectedControlMobileID;
            int CDFMobileId = _appStateHolder.CDF_FormSelectedID;
            int formDataMobileId = _customFormDataService.GetFormDataMobileIdByCustomFormIDForReview(reviewMobileId, CDFMobileId);
            // Rebuilding afterwards makes the new row appear, since the row count is read from the
            // data again.
            _customFormDataDataService.AddNewRow(tableMobileId, formDataMobileId, Meldaro.Enums.FeatureType.Other);
            SetupUI();
        }
        /// <summary>
        /// The shared state is set before navigating because the next page reads the selected row
        /// from it in its own SetupUI.
        /// </summary>
        private async void OnSelectRowCommand(object obj)
        {
            Models.DataTableRowUI dataTableRowUI = (Models.DataTableRowUI)obj;

            int parentMobileId = dataTableRowUI.ParentMobileID;

            _appStateHolder.CDF_DataTableRowObjectSelected = dataTableRowUI;
            _appStateHolder.CDF_RowSelected = dataTableRowUI.Row;
            await _navigationService.NavigateToAsync<ReviewFormDataTableRowControlsViewModel>(this);
        }

        private void SetupUI()
        {
            int controlMobileId = _appStateHolder.CDF_SectionSelectedControlMobileID;
            Meldaro.Models.Database.Control ctrlSection = _customFormDataService.GetReviewControlByMobileID(reviewMobileId, controlMobileId, formDataMobileId);

            if (ctrlSection != null)
            {
                Title = ctrlSection.Name;

            }

            List<Meldaro.Models.Database.Control> ctrls = _customFormDataService.GetCDFControlsByParentMobileID(_appStateHolder.CDF_DataTableSelectedControlMobileID, formDataMobileId);
            DataTableRowListUI = new ObservableCollection<DataTableRowUI>();
            // The row count comes from the first child's data entries: 3 entries give count 4 and
            // rows 1 to 3; no child controls give count 1 and an empty list.
            int count = ctrls.Count > 0 ? ctrls[0].ControlData.Count + 1 : 1;

            int parentMobileId = ctrls.Count > 0 ? ctrls[0].ParentMobileID : 0;
            for (int i = 1; i < count; i++)
            {
                DataTableRowListUI.Add(new DataTableRowUI { ParentMobileID = parentMobileId, Row = i, Title = string.Format("Row  {0}", i) });
            }

            OnPropertyChanged("DataTableRowListUI");
        }
        #endregion

        #region Public Methods
        public void OnAppearing()
        {
            Review = _reviewUtilService.LoadReview(0);
            Meldaro.Models.Database.User user = _reviewUtilService.WhosReviewWith(Review);
            Enabled = _reviewUtilService.CanEditReviewCDF(user, Review);

            // set up page here
            SetUpBase();
            SetupUI();
        }

        public void OnDisappearing()
        {
            _appStateHolder.CDFPoppingViews = true;
        }
        #endregion
    }
}
