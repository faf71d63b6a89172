/*
 * Loads a review when the screen appears and copies the reference and title of each of its
 * completed assessments into a new observable list for display. Loading is skipped while the app
 * state holder reports PoppingViews, so coming back to this screen leaves the current list in
 * place.
 */
using Meldaro.Models.Database;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class ReviewCompletedAssessmentsViewModel : ReviewBaseViewModel
    {
        #region Propeties
        public List<ReviewCompletedAssessment> ReviewCompletedAssessmentList { get { return _reviewCompletedAssessmentList; } set { SetProperty(ref _reviewCompletedAssessmentList, value); } }
        public ObservableCollection<ReviewCompletedAssessment> ReviewCompletedAssessmentListUI { get => _reviewCompletedAssessmentListUI; set => SetProperty(ref _reviewCompletedAssessmentListUI, value); }


        #endregion

        #region private
        private List<ReviewCompletedAssessment> _reviewCompletedAssessmentList;
        private ObservableCollection<ReviewCompletedAssessment> _reviewCompletedAssessmentListUI;


        #endregion

        public ReviewCompletedAssessmentsViewModel()
        {

        }

        /// <summary>
        /// When Parameter is set it must be an Int32 review id; when it is absent, review id 0 is
        /// loaded.
        /// </summary>
        public void OnAppearing()
        {
            if (true != _appStateHolder.PoppingViews)
            {
                if (this.Parameter != null)
                {
                    this.Review = this._reviewUtilService.LoadReview((Int32)this.Parameter);
                }
                else
                {
                    this.Review = this._reviewUtilService.LoadReview(0);
                }

                // A new empty collection is always assigned, and the setter raises a change for it,
                // so the binding is told about the new collection even when it stays empty.
                ReviewCompletedAssessmentListUI = new ObservableCollection<ReviewCompletedAssessment>();

                // Each assessment is copied into a new object that holds only Ref and Title, so
                // other fields never reach the bound list.
                if (Review != null && Review.CompletedAssessments != null && Review.CompletedAssessments.Count > 0)
                {
                    foreach (var review in Review.CompletedAssessments)
                    {
                        ReviewCompletedAssessmentListUI.Add(new ReviewCompletedAssessment() { Ref = review.Ref, Title = review.Title });
                    }

                    OnPropertyChanged(nameof(ReviewCompletedAssessmentListUI));
                }
            }
        }

        public void OnDisappearing()
        {
        }

    }
}
