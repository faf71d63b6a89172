/*
 * Drives the review feedback page, which has three rich text panels holding the assessor's,
 * learner's and employer's feedback on a review. OnAppearing loads the review, works out the step
 * counter from organisation setting flags and calls UpdatePanelAndButtons. That method picks, by
 * who is logged in and which signatures exist, the panels that are active, shown and editable. It
 * also finds or creates each Feedback record and pushes its text into the matching editor.
 * MapUIBackToFeedback runs the other way: it reads HTML back out of the editors, keeps only
 * non-empty feedback in the review and saves it. The three editor properties must be set before
 * UpdatePanelAndButtons runs, as it writes to them.
 */
using FFImageLoading.Svg.Forms;
using Ninject;
using JalraTo.Views;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using Meldaro.Services.Util.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;

namespace JalraTo.ViewModels
{
    public class ReviewFeedbackViewModel : ReviewBaseViewModel
    {
        /// <summary>
        /// Exposed as CurrentUser for binding; nothing in this class reads or assigns it.
        /// </summary>
        private Role _currentUser;

        /// <summary>
        /// Per-panel flags, one group for each party. Active is set only in UpdatePanelAndButtons.
        /// Show is set there and toggled by the panel's show command. Enable is also set only there
        /// and is passed as the editability of the panel. Invert is stored apart from Show so
        /// bindings can use the negation directly.
        /// </summary>
        private bool _assessorFeedbackActive;
        private bool _showAssessorFeedback;
        private bool _invertShowAssessorFeedback;
        private bool _enableAssessorFeedback;

        /// <summary>
        /// The learner group has no Invert flag, and its show command toggles only Show.
        /// </summary>
        private bool _learnerFeedbackActive;
        private bool _showLearnerFeedback;
        private bool _enableLearnerFeedback;

        /// <summary>
        /// The employer Invert flag is not a plain negation in UpdatePanelAndButtons: it is true
        /// only when the panel is hidden and employer feedback may be shown.
        /// </summary>
        private bool _employerFeedbackActive;
        private bool _showEmployerFeedback;
        private bool _invertShowEmployerFeedback;
        private bool _enableEmployerFeedback;

        /// <summary>
        /// Feedback records currently loaded into the three editors; MapUIBackToFeedback writes
        /// editor HTML back into these same objects.
        /// </summary>
        private Feedback _assessorFeedback;
        private Feedback _learnerFeedback;
        private Feedback _employerFeedback;

        /// <summary>
        /// Both services are resolved from the app container once, when the view model is
        /// constructed.
        /// </summary>
        private readonly IOrganisationUtilService _organisationUtilService = App.Container.Get<IOrganisationUtilService>();
        private readonly ICustomFormDataService _customFormDataService = App.Container.Get<ICustomFormDataService>();

        //-- Commands

        public ICommand BackButtonCommand => new Command(OnBackButton);
        /// <summary>
        /// Passes this view model as the navigation parameter to the signature step.
        /// </summary>
        public ICommand NextButtonCommand => new Command(OnNextButton);

        /// <summary>
        /// Each property getter builds a new Command around the matching toggle handler below.
        /// </summary>
        public ICommand AssessorShowButtonCommand => new Command(OnAssessorShowButtonCommand);
        public ICommand LearnerShowButtonCommand => new Command(OnLearnerShowButtonCommand);
        public ICommand EmployerShowButtonCommand => new Command(OnEmployerShowButtonCommand);

        /// <summary>
        /// Assigned from outside the view model. UpdatePanelAndButtons sets its Source and
        /// MapUIBackToFeedback reads its HTML, so it must be assigned whenever AssessorFeedback is
        /// non-null during those calls.
        /// </summary>
        public RadRichTextEditor AssessorFeedbackRichTextEditor { get; set; }

        public RadRichTextEditor LearnerFeedbackRichTextEditor { get; set; }

        public RadRichTextEditor EmployerFeedbackRichTextEditor { get; set; }

        //-- Properties

        public Role CurrentUser
        {
            get => _currentUser;
            set => SetProperty(ref _currentUser, value);
        }

        public bool AssessorFeedbackActive
        {
            get => _assessorFeedbackActive;
            set => SetProperty(ref _assessorFeedbackActive, value);
        }

        public bool ShowAssessorFeedback
        {
            get => _showAssessorFeedback;
            set => SetProperty(ref _showAssessorFeedback, value);
        }

        public bool InvertShowAssessorFeedback
        {
            get => _invertShowAssessorFeedback;
            set => SetProperty(ref _invertShowAssessorFeedback, value);
        }

        public bool EnableAssessorFeedback
        {
            get => _enableAssessorFeedback;
            set => SetProperty(ref _enableAssessorFeedback, value);
        }

        public bool LearnerFeedbackActive
        {
            get => _learnerFeedbackActive;
            set => SetProperty(ref _learnerFeedbackActive, value);
        }

        public bool ShowLearnerFeedback
        {
            get => _showLearnerFeedback;
            set => SetProperty(ref _showLearnerFeedback, value);
        }

        public bool EnableLearnerFeedback
        {
            get => _enableLearnerFeedback;
            set => SetProperty(ref _enableLearnerFeedback, value);
        }

        public bool EmployerFeedbackActive
        {
            get => _employerFeedbackActive;
            set => SetProperty(ref _employerFeedbackActive, value);
        }

        public bool ShowEmployerFeedback
        {
            get => _showEmployerFeedback;
            set => SetProperty(ref _showEmployerFeedback, value);
        }

        public bool InvertShowEmployerFeedback
        {
            get => _invertShowEmployerFeedback;
            set => SetProperty(ref _invertShowEmployerFeedback, value);
        }

        public bool EnableEmployerFeedback
        {
            get => _enableEmployerFeedback;
            set => SetProperty(ref _enableEmployerFeedback, value);
        }

        public Feedback AssessorFeedback
        {
            get => _assessorFeedback;
            // Logs the incoming object and its text before storing it. The null-conditional keeps
            // the log line working when null is assigned.
            set  { Console.WriteLine($"AssessorFeedback - Set - {value} -- {value?.Text}");  SetProperty(ref _assessorFeedback, value); }
        }

        public Feedback LearnerFeedback
        {
            get => _learnerFeedback;
            set  { Console.WriteLine($"LearnerFeedback - Set - {value} -- {value?.Text}");  SetProperty(ref _learnerFeedback, value); }
        }

        public Feedback EmployerFeedback
        {
            get => _employerFeedback;
            set     { Console.WriteLine($"EmployerFeedback - Set - {value} -- {value?.Text}"); SetProperty(ref _employerFeedback, value); }
        }

        //-- Constructors

        public ReviewFeedbackViewModel()
        {
            Title = "Review Feedback";
        }

        ~ReviewFeedbackViewModel()
        {
        }

        /// <summary>
        /// Flips the panel's visibility, then recomputes the inverse from the new value, so the two
        /// flags always disagree after a tap.
        /// </summary>
        private void OnAssessorShowButtonCommand(object obj)
        {
            ShowAssessorFeedback = !ShowAssessorFeedback;
            InvertShowAssessorFeedback = !ShowAssessorFeedback;
        }
        private void OnLearnerShowButtonCommand(object obj)
        {
            ShowLearnerFeedback = !ShowLearnerFeedback;
        }
        private void OnEmployerShowButtonCommand(object obj)
        {
            ShowEmployerFeedback = !ShowEmployerFeedback;
            InvertShowEmployerFeedback = !ShowEmployerFeedback;
        }

        /// <summary>
        /// A tap on a locked editor asks, as the edit or unlock button does, to make the review
        /// editable again.
        /// </summary>
        public void EditUnlockButtonTapped(object obj)
        {
            OnUnlockButtonCommand(obj);
        }

        private async void OnBackButton(object obj)
        {
            await _navigationService.GoBackAsync();
            
        }

        private async void OnNextButton(object obj)
        {
            await _navigationService.NavigateToAsync<ReviewSignatureViewModel>(this);
        }

        /// <summary>
        /// Does nothing while views are being popped. Coming back to this page by popping therefore
        /// keeps the current review and panel state instead of reloading.
        /// </summary>
        public void OnAppearing()
        {
            if (!_appStateHolder.PoppingViews)
            {
                // Replaces Review on each normal appearance, so every later step here works on the
                // freshly loaded review.
                Review = _reviewUtilService.LoadReview(0);

                // Counts the review sections that are switched on, one for each true flag or
                // available form, giving 0 to 6.
                int count = 0;

                bool singleUnitEnabled = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewSingleUnit");
                count = count + (singleUnitEnabled ? 1 : 0);

                bool allUnitsEnabled = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayReviewAllUnits");
                count = count + (allUnitsEnabled ? 1 : 0);
                
                bool attachmentsEnabled = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAttachments");
                count = count + (attachmentsEnabled ? 1 : 0);

                bool actionsEnabled = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayAgreedAction");
                count = count + (actionsEnabled ? 1 : 0);

                bool formsAvailable = _customFormDataService.CDFAvailableForReviews(Review);
                count = count + (formsAvailable ? 1 : 0);

                bool feedbackEnabled = _organisationUtilService.GetOrganisationSettingFlag("ReviewDisplayFeedback");
                count = count + (feedbackEnabled ? 1 : 0);

                // Picks the circle image for this step from the count. Example: single unit and
                // feedback enabled, all else off, gives count 2 and the two-circle image. Any
                // count outside 1 to 5, including 0, takes the final branch.
                if (count == 1)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.one_circle.svg");
                }
                else if (count == 2)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.two_circle.svg");
                }
                else if (count == 3)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.three_circle.svg");
                }
                else if (count == 4)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.four_circle.svg");
                }
                else if (count == 5)
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.five_circle.svg");
                }
                else
                {
                    CircleValue = SvgImageSource.FromResource("JalraTo.Resources.Svgs.new.six_circle.svg");
                }

                // The total shown is one more than the counted sections; in the example above the
                // label reads "of 3".
                count = count + 1;
                CircleOutOfValue = $"of {count}";

                // Collapses all three panels before UpdatePanelAndButtons sets the visibility that
                // fits this user and review.
                ShowAssessorFeedback = false;
                ShowLearnerFeedback = false;
                ShowEmployerFeedback = false;

                User signee = _reviewUtilService.WhosReviewWith(Review);
                // Editability of the page depends on whoever the review currently sits with, as
                // returned just above.
                Enabled = _reviewUtilService.CanEditReviewCDF(signee, Review);

                UpdatePanelAndButtons();
            }
        }

        public void OnDisappearing()
        {
        }

        /// <summary>
        /// Being async void, it returns to its caller at the first await. The save at the end
        /// happens only after all three editors have returned their HTML.
        /// </summary>
        public async void MapUIBackToFeedback()
        {
            if (Review != null)
            {
                Console.WriteLine("ReviewFeedbackViewModel - MapUIBackToFeedback");

                // Feedback loaded on this page is taken out of the list and added back only if it
                // passes the empty check below; feedback that was not loaded here is kept.
                Review.Feedbacks = FeedbackNotLoadedHere(Review.Feedbacks, AssessorFeedback, LearnerFeedback, EmployerFeedback);

                Console.WriteLine("ReviewFeedbackViewModel - MapUIBackToFeedback - Assessor");

                if (AssessorFeedback != null && AssessorFeedbackRichTextEditor != null)
                {
                    // Overwrites the record's text with the editor's current HTML before deciding
                    // whether to keep it.
                    AssessorFeedback.Text = await AssessorFeedbackRichTextEditor.GetHtmlAsync();
                    Console.WriteLine(AssessorFeedback.Text);

                    // "<p></p>" is the text blank feedback is created with in
                    // UpdatePanelAndButtons. An editor still holding just that produces no entry,
                    // so an untouched blank is never added back.
                    if (String.Compare("<p></p>", AssessorFeedback.Text) != 0)
                    {
                        Review.Feedbacks.Add(AssessorFeedback);
                    }
                }

                Console.WriteLine("ReviewFeedbackViewModel - MapUIBackToFeedback - Learner");

                if (LearnerFeedback != null && LearnerFeedbackRichTextEditor != null)
                {
                    LearnerFeedback.Text = await LearnerFeedbackRichTextEditor.GetHtmlAsync();
                    Console.WriteLine(LearnerFeedback.Text);

                    if (String.Compare("<p></p>", LearnerFeedback.Text) != 0)
                    {
                        Review.Feedbacks.Add(LearnerFeedback);
                    }
                }

                Console.WriteLine("ReviewFeedbackViewModel - MapUIBackToFeedback - Employer");

                // Unlike the two checks above, this one tests only the feedback record before
                // reading the employer editor.
                if (EmployerFeedback != null)
                {
                    EmployerFeedback.Text = await EmployerFeedbackRichTextEditor.GetHtmlAsync();
                    Console.WriteLine(EmployerFeedback.Text);

                    if (String.Compare("<p></p>", EmployerFeedback.Text) != 0)
                    {
                        Review.Feedbacks.Add(EmployerFeedback);
                    }
                }

                Console.WriteLine($"Review.Feedbacks.Count : {Review.Feedbacks.Count}");

                // Saves the whole review, including the rebuilt feedback list.
                _reviewUtilService.SaveReview(Review);
            }
        }

        // override base controls

        public override void UpdatePanelAndButtons()
        {
            if (Review != null)
            {
                Tuple<bool, string> result = _reviewUtilService.CanShowUnlockOrEdit(Review);

                ShowEditUnlockButton = result.Item1;
                EditUnlockText = result.Item2;

                // The assessor can type feedback only while no edit or unlock button is offered.
                bool canEditCDF = !ShowEditUnlockButton;

                bool showEmployer = _reviewUtilService.CanShowEmployer(Review);

                if (_appStateHolder.IsAssessorLoggedIn())
                {
                    AssessorFeedbackActive = true;
                    LearnerFeedbackActive = true;
                    EmployerFeedbackActive = showEmployer;

                    // With no assessor signature yet, only the assessor's own panel is open and
                    // editable. Learner and employer panels are collapsed and read-only.
                    if (Review.AssessorSignature == null)
                    {
                        ShowAssessorFeedback = true;
                        InvertShowAssessorFeedback = !ShowAssessorFeedback;
                        EnableAssessorFeedback = canEditCDF;

                        ShowLearnerFeedback = false;
                        EnableLearnerFeedback = false;

                        ShowEmployerFeedback = false;
                        // Example: showEmployer true and the panel hidden gives Invert true; with
                        // showEmployer false, Invert stays false.
                        InvertShowEmployerFeedback = !ShowEmployerFeedback && showEmployer;
                        EnableEmployerFeedback = false;

                        AssessorFeedback = _reviewUtilService.FindFeedbackForUser(Review, Review.AssessorID);
                        if (AssessorFeedback == null)
                        {
                            // No stored assessor feedback, so a new record starts with "<p></p>",
                            // the empty marker MapUIBackToFeedback drops on save. The ID passed
                            // second is the one the lookup above searched by.
                            AssessorFeedback = _reviewUtilService.CreateBlankFeedback(
                                    Review.MobileID,
                                    Review.AssessorID,
                                    Review.LearnerID,
                                    "Review Feedback",
                                    "<p></p>");
                        }
                    }
                    else
                    {
                        // Assessor has signed: their feedback is loaded but from here on is shown
                        // read-only.
                        AssessorFeedback = _reviewUtilService.FindFeedbackForUser(Review, Review.AssessorID);

                        if (_reviewUtilService.CanPassAround(Review))
                        {
                            // Show is set to showEmployer here, so on every branch below
                            // InvertShowEmployerFeedback works out as !showEmployer &&
                            // showEmployer, which is false.
                            ShowEmployerFeedback = showEmployer;

                            ShowAssessorFeedback = true;
                            InvertShowAssessorFeedback = !ShowAssessorFeedback;
                            EnableAssessorFeedback = false;

                            ShowLearnerFeedback = true;

                            // Before the learner signs, the learner panel is editable, and a blank
                            // learner record is made if none is stored.
                            if (Review.LearnerSignature == null)
                            {
                                EnableLearnerFeedback = true;

                                InvertShowEmployerFeedback = !ShowEmployerFeedback && showEmployer;
                                EnableEmployerFeedback = false;

                                LearnerFeedback = _reviewUtilService.FindFeedbackForUser(Review, Review.LearnerID);
                                if (LearnerFeedback == null)
                                {
                                    LearnerFeedback = _reviewUtilService.CreateBlankFeedback(
                                            Review.MobileID,
                                            Review.LearnerID,
                                            Review.AssessorID,
                                            "Review Feedback",
                                            "<p></p>");
                                }
                            }
                            else
                            {
                                EnableLearnerFeedback = false;
                                
                                LearnerFeedback = _reviewUtilService.FindFeedbackForUser(Review, Review.LearnerID);

                                // After the learner signs, employer feedback is loaded only for a
                                // review with a positive employer ID where employer display is
                                // allowed.
                                if (Review.EmployerID > 0 && showEmployer)
                                {
                                    EmployerFeedback = _reviewUtilService.FindFeedbackForUser(Review, Review.EmployerID);

                                    if (Review.EmployerSignature == null)
                                    {
                                        // Editing is enabled for the employer only when there is
                                        // neither an employer signature nor a signed-on value.
                                        // Only then is a blank employer record created.
                                        if (Review.EmployerSignedOn == null)
                                        {
                                            InvertShowEmployerFeedback = !ShowEmployerFeedback && showEmployer;
                                            EnableEmployerFeedback = true;

                                            if (EmployerFeedback == null)
                                            {
                                                EmployerFeedback = _reviewUtilService.CreateBlankFeedback(
                                                        Review.MobileID,
                                                        Review.EmployerID,
                                                        Review.AssessorID,
                                                        "Review Feedback",
                                                        "<p></p>"); 
                                            }
                                        }
                                        else
                                        {
                                            InvertShowEmployerFeedback = !ShowEmployerFeedback && showEmployer;
                                            EnableEmployerFeedback = false;
                                        }
                                    }
                                    else
                                    {
                                        InvertShowEmployerFeedback = !ShowEmployerFeedback && showEmployer;
                                        EnableEmployerFeedback = false;
                                    }
                                }
                                else
                                {
                                    InvertShowEmployerFeedback = !ShowEmployerFeedback && showEmployer;
                                    EnableEmployerFeedback = false;
                                }

                            }
                        }
                        else
                        {
                            // When the review cannot be passed around, assessor and learner panels
                            // are shown read-only and the employer panel is collapsed and
                            // disabled.
                            ShowAssessorFeedback = true;
                            InvertShowAssessorFeedback = !ShowAssessorFeedback;

                            EnableAssessorFeedback = false;

                            ShowLearnerFeedback = true;
                            EnableLearnerFeedback = false;

                            ShowEmployerFeedback = false;
                            InvertShowEmployerFeedback = !ShowEmployerFeedback && showEmployer;
                            EnableEmployerFeedback = false;
                        }
                    }

                }
                else
                {
                    // Not logged in as assessor: the assessor's feedback is always loaded and
                    // shown; this path never enables it.
                    AssessorFeedback = _reviewUtilService.FindFeedbackForUser(Review, Review.AssessorID);

                    AssessorFeedbackActive = true;
                    ShowAssessorFeedback = true;
                    InvertShowAssessorFeedback = !ShowAssessorFeedback;

                    EmployerFeedbackActive = showEmployer;
                    
                    // The learner panel is active and editable only if the learner has neither a
                    // signature nor a signed-on value. Otherwise it is made inactive, hidden and
                    // read-only.
                    if (Review.LearnerSignature == null)
                    {
                        if (Review.LearnerSignedOn == null)
                        {
                            ShowLearnerFeedback = true;
                            EnableLearnerFeedback = true;

                            LearnerFeedback = _reviewUtilService.FindFeedbackForUser(Review, Review.LearnerID);
                            if (LearnerFeedback == null)
                            {
                                LearnerFeedback = _reviewUtilService.CreateBlankFeedback(
                                        Review.MobileID,
                                        Review.LearnerID,
                                        Review.AssessorID,
                                        "Review Feeedback",
                                        "<p></p>");
                            }
                        }
                        else
                        {
                            LearnerFeedbackActive = false;
                            EnableLearnerFeedback = false;
                            ShowLearnerFeedback = false;
                        }
                    }
                    else
                    {
                        LearnerFeedbackActive = false;
                        EnableLearnerFeedback = false;
                        ShowLearnerFeedback = false;
                    }

                    // Employer feedback is shown read-only when an employer is set and may be
                    // shown. Since Show equals showEmployer here, Invert comes out false.
                    if (Review.EmployerID > 0 && showEmployer)
                    {
                        EmployerFeedback = _reviewUtilService.FindFeedbackForUser(Review, Review.EmployerID);

                        ShowEmployerFeedback = showEmployer;
                        InvertShowEmployerFeedback = !ShowEmployerFeedback && showEmployer;
                        EnableEmployerFeedback = false;
                    }
                    else
                    {
                        // With no employer or display not allowed, every employer flag is cleared,
                        // so the panel is inactive, hidden and disabled.
                        ShowEmployerFeedback = false;
                        EmployerFeedbackActive = false;
                        EnableEmployerFeedback = false;
                        InvertShowEmployerFeedback = false;
                    }
                }

                // Loads each non-null feedback's text into its editor. These writes need the
                // matching editor property to be assigned already.
                if (AssessorFeedback != null)
                {
                    AssessorFeedbackRichTextEditor.Source = RichTextSource.FromString(AssessorFeedback.Text);
                }

                if (LearnerFeedback != null)
                {
                    LearnerFeedbackRichTextEditor.Source = RichTextSource.FromString(LearnerFeedback.Text);
                }

                if (EmployerFeedback != null)
                {
                    EmployerFeedbackRichTextEditor.Source = RichTextSource.FromString(EmployerFeedback.Text);
                }
            }
        }
    }
}
