/*
 * Lets a user give an assessment task a primary method, a written question form and a set of start
 * and feedback switches, keeping the view model's value and visibility flags in step with what is
 * picked. The constructor binds the pickers and the centre button to view model properties and
 * hands the view model two buttons. OnAppearing then clears or reloads the method list according
 * to the template switch before the view model loads the task. Picking a method parses its
 * LoadedFormJson into a Method and uses MethodTypeId to decide which switches and written question
 * forms to show. Every handler reads and writes the same PlanAssessmentTaskViewModel held in
 * BindingContext.
 */
using System.Linq;
using Newtonsoft.Json;
using Meldaro.Extensions;
using Meldaro.Models;
using Meldaro.Models.Database;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlanAssessmentTaskView : ContentPage
    {
        /// <summary>
        /// Every binding path below is resolved against the BindingContext, which the Binding
        /// property sets. The picker titles come from view model strings, so handlers change a
        /// shown title by writing PrimaryMethodPickerTitle or SelectedWrittenQuestionTitle rather
        /// than by touching the pickers.
        /// </summary>
        public PlanAssessmentTaskView()
        {
            // Must run first, because the named controls used below are created by it.
            InitializeComponent();

            #region Label
            // The page title follows the view model's Title, and OnAppearing also writes it
            // directly.
            PlanAssessmentTaskPage.SetBinding(ContentPage.TitleProperty, new Binding(path: "Title"));
            PrimaryMethodPicker.SetBinding(Controls.CustomPickerRenderer.TitleProperty, new Binding(path: "PrimaryMethodPickerTitle"));
            WrittenQuestionBankPicker.SetBinding(Controls.CustomPickerRenderer.TitleProperty, new Binding(path: "SelectedWrittenQuestionTitle"));
            #endregion

            #region Pickers
            // The method picker's list, selection and enabled state all come from the view model,
            // so setting PrimaryMethodsUI to null elsewhere empties this picker.
            PrimaryMethodPicker.SetBinding(Picker.ItemsSourceProperty, new Binding(path: "PrimaryMethodsUI"));
            PrimaryMethodPicker.SetBinding(Picker.SelectedItemProperty, new Binding(path: "SelectedPrimaryMethod"));
            PrimaryMethodPicker.SetBinding(IsEnabledProperty, new Binding(path: "PrimaryMethodPickerEnabled"));
            // The written question picker is shown only while WrittenQuestionVisible is true. The
            // handlers below turn it on for written question methods and off for the rest.
            WrittenQuestionBankPicker.SetBinding(IsVisibleProperty, new Binding(path: "WrittenQuestionVisible"));
            WrittenQuestionBankPicker.SetBinding(Picker.ItemsSourceProperty, new Binding(path: "WrittenQuestionUI"));
            WrittenQuestionBankPicker.SetBinding(Picker.SelectedItemProperty, new Binding(path: "SelectedWrittenQuestion"));
            // The centre button runs whatever command the view model holds at the time, and
            // OnToggle replaces that command each time the template switch changes.
            CentreButton.SetBinding(Button.CommandProperty, new Binding(path: "CentreTemplatesButtonCommand"));
            #endregion

            #region Switch Button Colours
            // Casts BindingContext to the view model, so the view model has to be in place by now;
            // a null context throws here.
            SetSwitchButtonColours();
            #endregion
        }

        #region Binding
        /// <summary>
        /// Whatever is assigned to Binding is copied straight into BindingContext. A parent can
        /// therefore hand the page its view model through this one property, and every path bound
        /// in the constructor then resolves against it. The default value is null.
        /// </summary>
        public static readonly BindableProperty BindingProperty = BindableProperty.Create(nameof(Binding), typeof(object), typeof(PlanAssessmentTaskView), null, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var view = bindable as PlanAssessmentTaskView;
            view.BindingContext = newValue;
        });

        /// <summary>
        /// Wrapper over BindingProperty; setting it fires the change callback above, which replaces
        /// BindingContext.
        /// </summary>
        public object Binding
        {
            get
            {
                return GetValue(BindingProperty);
            }
            set
            {
                SetValue(BindingProperty, value);
            }
        }
        #endregion
        
        #region Values to set on appearing
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The resets below run only when the context is the expected view model; any other
            // context leaves the page as it is.
            if (BindingContext is PlanAssessmentTaskViewModel viewModel)
            {
                //  Need to do this else the breadcrumb trail persists
                PlanAssessmentTaskPage.Title = "";
                PlanAssessmentTaskPage.Title = viewModel.Title;

                #region Use Template
                // With the template switch on, this does the same clearing as OnToggle: no method
                // list, no written questions, and every start and feedback switch off and
                // disabled, so only a template can fill them.
                if (viewModel.UseTemplateSwitch)
                {
                    viewModel.PrimaryMethodPickerTitle = Translate.GetString("PrimaryMethodNothingSelected");
                    viewModel.PrimaryMethodsUI = null;
                    viewModel.WrittenQuestionUI = null;
                    viewModel.SelectedWrittenQuestion = null;
                    viewModel.SelectedWrittenQuestionTitle = Translate.GetString("WrittenQuestionNothingSelected");
                    viewModel.AssessorStartedBy = false;
                    viewModel.AssessorStartedByEnabled = false;
                    viewModel.AssessorStartedVisible = false;
                    viewModel.LearnerStartedBy = false;
                    viewModel.LearnerStartedByEnabled = false;
                    viewModel.LearnerStartedVisible = false;
                    viewModel.EmployerStartedBy = false;
                    viewModel.EmployerStartedByEnabled = false;
                    viewModel.EmployerStartedVisible = false;
                    viewModel.Holistic = false;
                    viewModel.HolisticEnabled = false;
                    viewModel.PerCriteria = false;
                    viewModel.PerCriteriaEnabled = false;
                    // Runs after the title was reset above, so a task that already has a method
                    // shows that method's name instead of the nothing-selected text.
                    UpdateMethodSelected(viewModel.SelectedPrimaryMethod);
                }
                else
                {
                    // With the template switch off, the picker gets its method list back from the
                    // view model.
                    viewModel.PrimaryMethodsUI = viewModel.GetPrimaryMethodsForPicker();
                    // UseTemplateSwitch is false in this branch, so this hides the written
                    // question picker until a written question method is picked.
                    viewModel.WrittenQuestionVisible = viewModel.UseTemplateSwitch;
                }
                #endregion

                // Last, so the task as stored decides what the page shows.
                viewModel.OnAppearing();
            }
        }

        /// <summary>
        /// Unlike OnAppearing, this casts without checking, so BindingContext must still be the
        /// view model when the page leaves view.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((PlanAssessmentTaskViewModel)BindingContext).OnDisappearing();
        }
        #endregion

        #region Switch Button Colours
        /// <summary>
        /// The view model colours the buttons that switch between the centre's and my templates,
        /// so it is handed both.
        /// </summary>
        private void SetSwitchButtonColours()
        {
            ((PlanAssessmentTaskViewModel)BindingContext).CentreButton = CentreButton;
            ((PlanAssessmentTaskViewModel)BindingContext).AssessorButton = MyTemplatesButton;
        }

        /// <summary>
        /// With the method list emptied, the picker's title still names the task's method.
        /// </summary>
        private void UpdateMethodSelected(Method method)
        {
            // A null method leaves the nothing-selected title in place. For example, a method
            // whose Name is "A" sets the title to "A", with no version in brackets as the other
            // handlers add.
            if (method != null)
            {
                ((PlanAssessmentTaskViewModel)BindingContext).PrimaryMethodPickerTitle = method.Name;
            }
        }
        #endregion

        #region When a Template has been Selected it will allow the Title / Instructions to be Viewable    
        /// <summary>
        /// Called only from the centre button command installed in OnToggle. It replaces
        /// SelectedPrimaryMethod with the full Method parsed from its LoadedFormJson, so a method
        /// with that JSON must already be selected when the command runs. It then locks the picker
        /// and sets the switches from the parsed method.
        /// </summary>
        private async void UpdateTaskAssessment()
        {
            if (BindingContext is PlanAssessmentTaskViewModel plan)
            {
                // The parsed object replaces the selected one, so every read below sees the
                // settings held in the JSON rather than the picker item.
                plan.SelectedPrimaryMethod = JsonConvert.DeserializeObject<Method>(plan.SelectedPrimaryMethod.LoadedFormJson, CommonFunctions.GetJsonSerializerSettingsForAppDatabase());
                plan.Enabled = false;
                plan.ButtonInstructionsText = Translate.GetString("View");
                // The title joins name and version; for example, Name "A" and Version "2" give "A
                // (2)". The picker is then disabled, so the template's method stays fixed.
                plan.PrimaryMethodPickerTitle = plan.SelectedPrimaryMethod.Name + " (" + plan.SelectedPrimaryMethod.Version + ")";
                plan.PrimaryMethodPickerEnabled = false;

                // Only type 1 methods that use written form assessment take the written question
                // path. Any other type, or a type 1 method without written forms, takes the review
                // switch path.
                if (plan.SelectedPrimaryMethod.MethodTypeId == 1 && plan.SelectedPrimaryMethod.WrittenQuestionFormsSettings.UseWrittenFormAssessment)
                {
                    //  Update Written questions with Cohort/Private Lists. Written Question Bank
                    plan.WrittenQuestionUI = plan.SelectedPrimaryMethod.WrittenQuestionFormsSettings?.WrittenQuestionForms ?? new System.Collections.ObjectModel.ObservableCollection<WrittenQuestionForm>();
                    plan.WrittenQuestionVisible = true;
                    plan.AssessorStartedVisible = false;
                    plan.AssessorStartedBy = false;
                    plan.LearnerStartedVisible = false;
                    plan.LearnerStartedBy = false;
                    plan.PerCriteria = false;
                    plan.PerCriteriaVisible = false;
                    plan.PerCriteriaEnabled = false;

                    // True when the list is null or empty, because a null Count makes the
                    // comparison false and the negation turns it true. For example, zero forms
                    // gives 0 > 0, which is false, so the selection is cleared and the title shows
                    // the nothing-selected text.
                    if (!(plan.WrittenQuestionUI?.Count > 0))
                    {
                        plan.SelectedWrittenQuestion = null;
                        plan.SelectedWrittenQuestionTitle = Translate.GetString("WrittenQuestionNothingSelected");
                    }
                }
                else
                {
                    // On the review path the written questions are emptied and hidden, while the
                    // assessor and learner switches are always shown with the values the method
                    // stores.
                    plan.WrittenQuestionUI = new System.Collections.ObjectModel.ObservableCollection<WrittenQuestionForm>();
                    plan.WrittenQuestionVisible = false;
                    plan.AssessorStartedVisible = true;
                    plan.AssessorStartedBy = plan.SelectedPrimaryMethod.AssormerInitiateReviewSettings.StartedByAssessor;
                    plan.LearnerStartedVisible = true;
                    plan.LearnerStartedBy = plan.SelectedPrimaryMethod.AssormerInitiateReviewSettings.StartedByLearner;

                    //  Methods (v1.1.12) and upwards holds the Feedback properties that are selected
                    plan.EmployerStartedVisible = string.CompareOrdinal(plan.SelectedPrimaryMethod.VersionForMethod, "1.1.11") > 0 ? plan.SelectedPrimaryMethod.AssormerInitiateReviewSettings.StartedByEmployer : false;
                    // EmployerStartedVisible already holds StartedByEmployer or false. This
                    // therefore sets the switch to StartedByEmployer only for methods newer than
                    // 1.1.11, and to false otherwise.
                    plan.EmployerStartedBy = plan.EmployerStartedVisible ? plan.SelectedPrimaryMethod.AssormerInitiateReviewSettings.StartedByEmployer : false;
                    // String.CompareOrdinal compares character by character. A VersionForMethod of
                    // "1.1.12" is greater than "1.1.11" and applies the stored setting, "1.1.11"
                    // compares equal and gives false, and a null version counts as smaller than
                    // any string and also gives false.
                    plan.Holistic = string.CompareOrdinal(plan.SelectedPrimaryMethod.VersionForMethod, "1.1.11") > 0 ? plan.SelectedPrimaryMethod.AssormerInitiateReviewSettings.HolisticFeedback : false;
                    // Per-criteria feedback uses the same version check, and this path sets no
                    // visibility flag for it or for holistic feedback.
                    plan.PerCriteria = string.CompareOrdinal(plan.SelectedPrimaryMethod.VersionForMethod, "1.1.11") > 0 ? plan.SelectedPrimaryMethod.AssormerInitiateReviewSettings.FeedbackCriteriaBased : false;
                }
            }
        }
        #endregion

        #region Method Picker - Selected Index Changed
        /// <summary>
        /// Handles a pick in the method picker. A real picker title applies the picked method's
        /// settings, while the nothing-selected title replaces the selection with the no-method
        /// placeholder. When the selected method's Name equals the no-primary-method message,
        /// neither branch runs.
        /// </summary>
        private void OnSelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Acts only when the context is the view model and the sender is a Picker; a selected
            // item that is not a Method, null included, makes the handler do nothing.
            if (BindingContext is PlanAssessmentTaskViewModel viewModel && sender is Picker picker)
            {
                if (picker.SelectedItem is Method method)
                {
                    // Seeds the display list from the current selection when the list is null or
                    // empty. Both branches below replace it, so this seed stays only when neither
                    // branch runs.
                    if (viewModel.PrimaryMethodForDBDisplay == null || viewModel.PrimaryMethodForDBDisplay?.Count == 0)
                    {
                        //  No previously assigned methods. Grab what is shown in the UI
                        viewModel.PrimaryMethodForDBDisplay = viewModel.SelectedPrimaryMethod.ID != -1 ? new System.Collections.ObjectModel.ObservableCollection<Method> { viewModel.SelectedPrimaryMethod } : viewModel.SelectedPrimaryMethod is null ? new System.Collections.ObjectModel.ObservableCollection<Method> { Meldaro.Models.Database.Method.NoMethodAssigned() } : new System.Collections.ObjectModel.ObservableCollection<Method> { viewModel.SelectedPrimaryMethod };
                    }

                    // Runs when a real method is selected and the picker title is no longer the
                    // nothing-selected text.
                    if (viewModel.SelectedPrimaryMethod.Name != Translate.GetString("NoPrimaryMethodForTaskMessage") && viewModel.PrimaryMethodPickerTitle != Translate.GetString("PrimaryMethodNothingSelected"))
                    {
                        // The display list is narrowed to just the picked method.
                        viewModel.PrimaryMethodForDBDisplay = new System.Collections.ObjectModel.ObservableCollection<Method> { method };
                        // These first follow the picked item's own settings, and the type branches
                        // below can change the visibility from the parsed JSON.
                        viewModel.WrittenQuestionBankPickerEnabled = method.WrittenQuestionFormsSettings.UseWrittenFormAssessment;
                        viewModel.WrittenQuestionVisible = method.WrittenQuestionFormsSettings.UseWrittenFormAssessment;

                        //  Make them all false
                        viewModel.LearnerStartedVisible = false;
                        viewModel.AssessorStartedVisible = false;
                        viewModel.EmployerStartedVisible = false;
                        viewModel.HolisticFeedbackVisible = false;
                        // Per-criteria visibility is reset as well, so each type branch below has
                        // to turn on whatever it wants shown.
                        viewModel.PerCriteriaVisible = false;

                        //  Only when the Method has changed
                        if (viewModel.SelectedPrimaryMethod?.LoadedFormJson != method.LoadedFormJson)
                        {
                            // Holds the parsed form of the picked item's JSON, not the previous
                            // selection's.
                            Method info;

                            // With no previous selection nothing is parsed, and only the resets
                            // above apply.
                            if (viewModel.SelectedPrimaryMethod != null)
                            {
                                info = JsonConvert.DeserializeObject<Method>(method.LoadedFormJson, CommonFunctions.GetJsonSerializerSettingsForAppDatabase());

                                //  Which Primary Method No
                                if (info.MethodTypeId == 1)
                                {
                                    // A type 1 method with written forms shows the question bank.
                                    // A type 1 method without them shows each review switch only
                                    // when the method turns it on, so a switch that is off is also
                                    // hidden.
                                    if (info.WrittenQuestionFormsSettings.UseWrittenFormAssessment)
                                    {
                                        viewModel.WrittenQuestionUI = info.WrittenQuestionFormsSettings.WrittenQuestionForms;
                                        viewModel.WrittenQuestionVisible = true;
                                        // A written question method always preselects its first
                                        // form; with no forms nothing is selected.
                                        viewModel.SelectedWrittenQuestion = info.WrittenQuestionFormsSettings.WrittenQuestionForms.FirstOrDefault();
                                        viewModel.SelectedWrittenQuestionTitle = info.WrittenQuestionFormsSettings.WrittenQuestionForms.FirstOrDefault()?.Name;
                                    }
                                    else
                                    {
                                        // Visibility equals the stored value for each switch; for
                                        // example, StartedByLearner false both clears and hides
                                        // the learner switch.
                                        viewModel.AssessorStartedBy = info.AssormerInitiateReviewSettings.StartedByAssessor;
                                        viewModel.AssessorStartedVisible = info.AssormerInitiateReviewSettings.StartedByAssessor;
                                        viewModel.LearnerStartedBy = info.AssormerInitiateReviewSettings.StartedByLearner;
                                        viewModel.LearnerStartedVisible = info.AssormerInitiateReviewSettings.StartedByLearner;
                                        viewModel.EmployerStartedBy = info.AssormerInitiateReviewSettings.StartedByEmployer;
                                        viewModel.EmployerStartedVisible = info.AssormerInitiateReviewSettings.StartedByEmployer;
                                        viewModel.Holistic = info.AssormerInitiateReviewSettings.HolisticFeedback;
                                        viewModel.HolisticFeedbackVisible = info.AssormerInitiateReviewSettings.HolisticFeedback;
                                        viewModel.PerCriteria = info.AssormerInitiateReviewSettings.FeedbackCriteriaBased;
                                        viewModel.PerCriteriaVisible = info.AssormerInitiateReviewSettings.FeedbackCriteriaBased;
                                        viewModel.PerCriteriaEnabled = info.AssormerInitiateReviewSettings.FeedbackCriteriaBased;
                                        viewModel.WrittenQuestionUI = new System.Collections.ObjectModel.ObservableCollection<WrittenQuestionForm>();
                                        viewModel.WrittenQuestionVisible = false;
                                    }
                                    // Both type 1 paths end read-only: the instructions button
                                    // reads View and Enabled is false.
                                    viewModel.ButtonInstructionsText = Translate.GetString("View");
                                    viewModel.Enabled = false;
                                }
                                else if (info.MethodTypeId == 0 && info.WrittenQuestionFormsSettings.UseWrittenFormAssessment)
                                {
                                    // A type 0 method with written forms is handled like a type 1
                                    // written method. Its forms are shown with the first one
                                    // preselected, the start and per-criteria switches are cleared
                                    // and hidden, and the instructions are read-only.
                                    viewModel.WrittenQuestionUI = info.WrittenQuestionFormsSettings.WrittenQuestionForms;
                                    viewModel.WrittenQuestionVisible = true;
                                    viewModel.SelectedWrittenQuestion = info.WrittenQuestionFormsSettings.WrittenQuestionForms.FirstOrDefault();
                                    viewModel.SelectedWrittenQuestionTitle = info.WrittenQuestionFormsSettings.WrittenQuestionForms.FirstOrDefault()?.Name;
                                    viewModel.AssessorStartedVisible = false;
                                    viewModel.AssessorStartedBy = false;
                                    viewModel.LearnerStartedVisible = false;
                                    viewModel.LearnerStartedBy = false;
                                    viewModel.ButtonInstructionsText = Translate.GetString("View");
                                    viewModel.PerCriteria = false;
                                    viewModel.PerCriteriaVisible = false;
                                    viewModel.PerCriteriaEnabled = false;
                                    viewModel.Enabled = false;
                                }
                                else if (info.MethodTypeId == 0 || info.MethodTypeId == -1)
                                {
                                    viewModel.WrittenQuestionUI = new System.Collections.ObjectModel.ObservableCollection<WrittenQuestionForm>();
                                    viewModel.WrittenQuestionVisible = false;
                                    viewModel.AssessorStartedVisible = true;
                                    viewModel.AssessorStartedBy = info.AssormerInitiateReviewSettings.StartedByAssessor;
                                    viewModel.LearnerStartedVisible = true;
                                    viewModel.LearnerStartedBy = info.AssormerInitiateReviewSettings.StartedByLearner;
                                    viewModel.EmployerStartedVisible = info.AssormerInitiateReviewSettings.StartedByEmployer;
                                    viewModel.EmployerStartedBy = info.AssormerInitiateReviewSettings.StartedByEmployer;
                                    viewModel.Holistic = info.AssormerInitiateReviewSettings.HolisticFeedback;
                                    viewModel.HolisticFeedbackVisible = info.AssormerInitiateReviewSettings.HolisticFeedback;
                                    viewModel.PerCriteria = info.AssormerInitiateReviewSettings.FeedbackCriteriaBased;
                                    viewModel.PerCriteriaVisible = info.AssormerInitiateReviewSettings.FeedbackCriteriaBased;
                                    viewModel.PerCriteriaEnabled = info.AssormerInitiateReviewSettings.FeedbackCriteriaBased;
                                    viewModel.ButtonInstructionsText = Translate.GetString("EditInstructions");
                                    viewModel.Enabled = true;
                                }
                            }
                        }
                        else
                        {
                            //  No change in the method / Template. Return the same things as there was before
                            Method info = JsonConvert.DeserializeObject<Method>(viewModel.SelectedPrimaryMethod.LoadedFormJson, CommonFunctions.GetJsonSerializerSettingsForAppDatabase());

                            //  Which Primary Method No
                            if (info.MethodTypeId == 1 && info.WrittenQuestionFormsSettings.UseWrittenFormAssessment)
                            {
                                // Here the current selection's JSON is parsed, and the written
                                // question selection goes back to the first form, replacing any
                                // other form picked earlier.
                                viewModel.WrittenQuestionUI = info.WrittenQuestionFormsSettings.WrittenQuestionForms;
                                viewModel.WrittenQuestionVisible = true;
                                viewModel.SelectedWrittenQuestion = info.WrittenQuestionFormsSettings.WrittenQuestionForms.FirstOrDefault();
                                viewModel.SelectedWrittenQuestionTitle = info.WrittenQuestionFormsSettings.WrittenQuestionForms.FirstOrDefault()?.Name;
                            }
                            else
                            {
                                // Every method that is not a type 1 written method takes this
                                // review path, type 0 written methods included. Each switch is
                                // shown only when its stored value is on, and the written question
                                // is cleared.
                                viewModel.AssessorStartedVisible = info.AssormerInitiateReviewSettings.StartedByAssessor;
                                viewModel.AssessorStartedBy = info.AssormerInitiateReviewSettings.StartedByAssessor;
                                viewModel.LearnerStartedVisible = info.AssormerInitiateReviewSettings.StartedByLearner;
                                viewModel.LearnerStartedBy = info.AssormerInitiateReviewSettings.StartedByLearner;
                                viewModel.EmployerStartedVisible = info.AssormerInitiateReviewSettings.StartedByEmployer;
                                viewModel.EmployerStartedBy = info.AssormerInitiateReviewSettings.StartedByEmployer;
                                viewModel.Holistic = info.AssormerInitiateReviewSettings.HolisticFeedback;
                                viewModel.HolisticFeedbackVisible = info.AssormerInitiateReviewSettings.HolisticFeedback;
                                viewModel.PerCriteria = info.AssormerInitiateReviewSettings.FeedbackCriteriaBased;
                                viewModel.PerCriteriaVisible = info.AssormerInitiateReviewSettings.FeedbackCriteriaBased;
                                viewModel.PerCriteriaEnabled = info.AssormerInitiateReviewSettings.FeedbackCriteriaBased;
                                viewModel.WrittenQuestionUI = new System.Collections.ObjectModel.ObservableCollection<WrittenQuestionForm>();
                                viewModel.WrittenQuestionVisible = false;
                                viewModel.SelectedWrittenQuestion = null;
                                viewModel.SelectedWrittenQuestionTitle = Translate.GetString("WrittenQuestionNothingSelected");
                            }
                        }

                        // Assigned last, after the LoadedFormJson comparison, so that comparison
                        // sees the selection held before this pick.
                        viewModel.SelectedPrimaryMethod = method;
                    }
                    else if (viewModel.SelectedPrimaryMethod.Name != Translate.GetString("NoPrimaryMethodForTaskMessage") && 
                        viewModel.PrimaryMethodPickerTitle == Translate.GetString("PrimaryMethodNothingSelected"))
                    {
                        // Reached when the title still shows the nothing-selected text, as
                        // OnToggle or OnAppearing leave it when no method is selected; the seeded
                        // list is replaced just below.
                        if (viewModel.PrimaryMethodForDBDisplay == null || viewModel.PrimaryMethodForDBDisplay?.Count == 0)
                        {
                            //  No previously assigned methods. Grab what is shown in the UI
                            viewModel.PrimaryMethodForDBDisplay = viewModel.SelectedPrimaryMethod.ID != -1 ? new System.Collections.ObjectModel.ObservableCollection<Method> { viewModel.SelectedPrimaryMethod } : viewModel.SelectedPrimaryMethod is null ? new System.Collections.ObjectModel.ObservableCollection<Method> { Meldaro.Models.Database.Method.NoMethodAssigned() } : new System.Collections.ObjectModel.ObservableCollection<Method> { viewModel.SelectedPrimaryMethod };
                        }

                        // The no-method placeholder becomes the only display entry, and the
                        // written question picker is disabled and hidden.
                        viewModel.PrimaryMethodForDBDisplay = new System.Collections.ObjectModel.ObservableCollection<Method> { Meldaro.Models.Database.Method.NoMethodAssigned() };
                        viewModel.WrittenQuestionBankPickerEnabled = false;
                        viewModel.WrittenQuestionVisible = false;

                        //  Reset all the Switch Buttons
                        viewModel.AssessorStartedBy = false;
                        viewModel.LearnerStartedBy = false;
                        viewModel.EmployerStartedBy = false;
                        viewModel.Holistic = false;
                        viewModel.PerCriteria = false;
                        // Here the list is set to an empty list rather than null as the template
                        // switch does, so the written question picker gets a list with no items.
                        viewModel.WrittenQuestionUI = new System.Collections.ObjectModel.ObservableCollection<WrittenQuestionForm>();

                        //  No method selected. Make them all inactive
                        viewModel.LearnerStartedVisible = false;
                        viewModel.AssessorStartedVisible = false;
                        viewModel.EmployerStartedVisible = false;
                        viewModel.HolisticFeedbackVisible = false;
                        viewModel.PerCriteriaVisible = false;
                        // The placeholder replaces the selection, so later picks compare against
                        // the placeholder rather than the picked item.
                        viewModel.SelectedPrimaryMethod = Meldaro.Models.Database.Method.NoMethodAssigned();
                        viewModel.PrimaryMethodForDBDisplay = new System.Collections.ObjectModel.ObservableCollection<Method> { Meldaro.Models.Database.Method.NoMethodAssigned() };

                        // The title becomes the placeholder's Name and Version in brackets, so it
                        // no longer equals the nothing-selected text. The next pick therefore
                        // takes the first branch, unless the placeholder's Name is the
                        // no-primary-method message.
                        viewModel.PrimaryMethodPickerTitle = viewModel.SelectedPrimaryMethod.Name + " (" + viewModel.SelectedPrimaryMethod.Version + ")";

                        viewModel.MethodNotSelected = true;
                    }
                }
            }
        }
        #endregion

        #region On Switch Button Toggle
        /// <summary>
        /// Runs when the template switch flips. Each time, it re-enables the switch, installs a new
        /// centre button command and records the switch value. Switching on clears the method list
        /// and every start and feedback setting, and switching off reloads the list.
        /// </summary>
        private void OnToggle(object sender, ToggledEventArgs e)
        {
            if (BindingContext is PlanAssessmentTaskViewModel viewModel)
            {
                viewModel.UseTemplateEnabled = true;
                // The command captures this view model. When run, it applies the selected template
                // through UpdateTaskAssessment, opens the template popup and disables the template
                // switch.
                viewModel.CentreTemplatesButtonCommand = new Command(() =>
                {
                    UpdateTaskAssessment();
                    viewModel.AssessmentTemplatePopupVisible = true;
                    viewModel.UseTemplateEnabled = false;
                });
                // Stored before the clearing below, and this is the value OnAppearing tests when
                // the page shows again.
                viewModel.UseTemplateSwitch = e.Value;

                if (e.Value)
                {
                    // Same reset as OnAppearing's template branch, so the page looks the same
                    // whether the switch was turned on now or was already on when the page
                    // appeared.
                    viewModel.PrimaryMethodsUI = null;
                    viewModel.PrimaryMethodPickerTitle = Translate.GetString("PrimaryMethodNothingSelected");
                    viewModel.WrittenQuestionUI = null;
                    viewModel.SelectedWrittenQuestion = null;
                    viewModel.SelectedWrittenQuestionTitle = Translate.GetString("WrittenQuestionNothingSelected");
                    viewModel.AssessorStartedBy = false;
                    viewModel.AssessorStartedByEnabled = false;
                    viewModel.AssessorStartedVisible = false;
                    viewModel.LearnerStartedBy = false;
                    viewModel.LearnerStartedByEnabled = false;
                    viewModel.LearnerStartedVisible = false;
                    viewModel.EmployerStartedBy = false;
                    viewModel.EmployerStartedByEnabled = false;
                    viewModel.EmployerStartedVisible = false;
                    viewModel.Holistic = false;
                    viewModel.HolisticEnabled = false;
                    viewModel.PerCriteria = false;
                    viewModel.PerCriteriaEnabled = false;
                    // Puts the selected method's name back into the just-cleared title when a
                    // method is selected.
                    UpdateMethodSelected(viewModel.SelectedPrimaryMethod);
                }
                else
                {
                    // Switching off only reloads the list; the switch values and the written
                    // question state keep the values they had.
                    viewModel.PrimaryMethodsUI = viewModel.GetPrimaryMethodsForPicker();
                }
            }
        }
        #endregion

        #region Written Question Selected Index Changed
        /// <summary>
        /// Handles a pick in the written question picker; only the context type is checked, not the
        /// sender.
        /// </summary>
        private void WrittenQuestionSelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (BindingContext is PlanAssessmentTaskViewModel viewModel)
            {
                viewModel.LearnerStartedVisible = false;
                viewModel.AssessorStartedVisible = false;
                // SelectedWrittenQuestion is set before this event runs, because its Name becomes
                // the picker title; a cleared list leaves no title. Choosing a question also turns
                // off the start and feedback switches, since a written question task uses none of them.
                viewModel.SelectedWrittenQuestionTitle = viewModel.SelectedWrittenQuestion?.Name;
                // Only the values of the holistic and per-criteria switches are cleared. Their
                // visibility flags, and every employer setting, keep whatever the method handler
                // set.
                viewModel.AssessorStartedBy = false;
                viewModel.LearnerStartedBy = false;
                viewModel.Holistic = false;
                viewModel.PerCriteria = false;
            }
        }
        #endregion
    }
}
