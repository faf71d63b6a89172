/*
 * Lists the rules of one element. OnAppearing clears the selection and reads Parameter as an
 * Element. If it is one, LearningAimRuleUI is refilled with that element's rules; any other
 * Parameter leaves the list as it was.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Meldaro.Models.Database;
using Xamarin.Forms;
using Element = Meldaro.Models.Database.Element;

namespace JalraTo.ViewModels
{
    public class ProgressLearningAimRuleViewModel : BaseViewModel
    {
        private object _selectedLearningAimRule;
        private IList<Rule> _learningAimRuleList;
        private ObservableCollection<Rule> _learningAimRuleUI;
        private int _learningAimID;

        /// <summary>
        /// A new command is built on every read of this property.
        /// </summary>
        public ICommand SelectionChangedCommand => new Command<Rule>(OnSelectionChangedCommand);

        public object SelectedLearningAimRule
        {
            get => _selectedLearningAimRule;
            set => SetProperty(ref _selectedLearningAimRule, value);
        }

        public IList<Rule> LearningAimRuleList
        {
            get => _learningAimRuleList;
            set => SetProperty(ref _learningAimRuleList, value);
        }

        public ObservableCollection<Rule> LearningAimRuleUI
        {
            get => _learningAimRuleUI;
            set => SetProperty(ref _learningAimRuleUI, value);
        }

        public int LearningAimID
        {
            get => _learningAimID;
            set => SetProperty(ref _learningAimID, value);
        }

        public ProgressLearningAimRuleViewModel()
        {
        }

        ~ProgressLearningAimRuleViewModel()
        {
        }

        public void OnAppearing()
        {
            //cleanup
            SelectedLearningAimRule = null;

            // A null Parameter, or one that is not an Element, skips the refill.
            var element = Parameter as Element;
            if (element != null)
            {
                // An existing collection is cleared rather than replaced, so the view stays bound
                // to the same instance.
                if (LearningAimRuleUI == null)
                {
                    LearningAimRuleUI = new ObservableCollection<Rule>();
                }
                else
                {
                    LearningAimRuleUI.Clear();
                }

                // Null entries in the element's rules are skipped, so the list holds only real
                // rules.
                foreach (var rule in element.Rules)
                {
                    if (rule != null)
                    {
                        LearningAimRuleUI.Add(rule);
                    }
                }
            }
        }

        public void OnDisappearing()
        {
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        public void OnSelectionChangedCommand(object obj)
        {
            var item = (Rule) obj;
        }
    }
}
