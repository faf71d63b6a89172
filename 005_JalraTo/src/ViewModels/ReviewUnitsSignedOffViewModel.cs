using Meldaro.Models.Database;

using System.Collections.ObjectModel;

namespace JalraTo.ViewModels
{
    /// <summary>
    /// Lists the units signed off for the review's learner.
    /// </summary>
    public class ReviewUnitsSignedOffViewModel : ReviewBaseViewModel
    {
        #region Propeties
        public ObservableCollection<ReviewCompletedUnit> ReviewCompletedUnitListUI { get => _reviewCompletedUnitListUI; set => SetProperty(ref _reviewCompletedUnitListUI, value); }
        #endregion

        #region private
        private ObservableCollection<ReviewCompletedUnit> _reviewCompletedUnitListUI;
        #endregion

        public void OnAppearing()
        {
            // As on the completed assessments screen, the list is rebuilt only when the screen is
            // not shown again by popping back to it. LoadReview fills ReviewCompletedUnits, each
            // with its unit when the unit is stored.
            if (true != _appStateHolder.PoppingViews)
            {
                this.Review = this._reviewUtilService.LoadReview(0);

                ReviewCompletedUnitListUI = new ObservableCollection<ReviewCompletedUnit>(Review?.ReviewCompletedUnits ?? new System.Collections.Generic.List<ReviewCompletedUnit>());
            }
        }

        public void OnDisappearing()
        {
        }
    }
}
