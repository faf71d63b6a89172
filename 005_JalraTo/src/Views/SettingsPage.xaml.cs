/*
 * Builds the settings page in code. InitializeComponent sets a new SettingsViewModel as the
 * binding context, then places a scrolling settings grid above a divider line and the Switch
 * Account and Log Out buttons. Helper factories build the repeated parts: SVG dividers and
 * chevrons, assessor checkboxes and labels, menu buttons and review labels. Their properties bind
 * by path to the view model, and Place sets their grid cells. Appearing and disappearing events
 * are passed on to that view model, so the constructor must set BindingContext first.
 */
#nullable enable
using FFImageLoading.Svg.Forms;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        private const string LineSource = "resource://JalraTo.Resources.Svgs.new.line.svg?assembly=JalraTo";
        private const string ChevronSource = "resource://JalraTo.Resources.Svgs.new.chevron_icon_right.svg?assembly=JalraTo";

        public SettingsView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The cast throws InvalidCastException if BindingContext is later replaced by an
            // object of another type.
            base.OnAppearing();
            ((SettingsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((SettingsViewModel)BindingContext).OnDisappearing();
        }

        /// <summary>
        /// The settings grid has 27 rows: one 50-unit row, 13 star rows and 13 auto rows, of which
        /// rows 0–23 are used. Its columns are 80, star, 50 and 10 units wide. In each menu row the
        /// label spans columns 0–1 and the chevron columns 2–3. The transparent button, added last,
        /// covers the whole row and takes the taps.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Settings";
            Style = (Style)Application.Current.Resources["ContentPageGlobal"];
            BindingContext = new SettingsViewModel();

            var pageGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0)
            };
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var scrollView = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always
            };
            Place(scrollView, 0, 0);

            var settingsGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0)
            };
            settingsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            for (var i = 0; i < 13; i++)
            {
                settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            }
            for (var i = 0; i < 13; i++)
            {
                settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            // Assessor roles used to choose which learners are synced
            var syncLearnersLabel = CreateAssessorLabel("Sync learners in which I am the:");
            syncLearnersLabel.Margin = new Thickness(10, 0, 0, 0);
            Place(syncLearnersLabel, 0, 0, 3);
            settingsGrid.Children.Add(syncLearnersLabel);

            var additionalCheckBox = CreateAssessorCheckBox("IncludeAdditional");
            additionalCheckBox.WidthRequest = 40;
            additionalCheckBox.HeightRequest = 40;
            Place(additionalCheckBox, 1, 0, 1);
            settingsGrid.Children.Add(additionalCheckBox);

            var additionalLabel = CreateAssessorLabel("Additional assessor");
            Place(additionalLabel, 1, 1, 3);
            settingsGrid.Children.Add(additionalLabel);

            var unitCheckBox = CreateAssessorCheckBox("IncludeUnit");
            Place(unitCheckBox, 2, 0, 1);
            settingsGrid.Children.Add(unitCheckBox);

            var unitLabel = CreateAssessorLabel("Unit assessor");
            Place(unitLabel, 2, 1, 3);
            settingsGrid.Children.Add(unitLabel);

            var standardCheckBox = CreateAssessorCheckBox("IncludeStandard");
            Place(standardCheckBox, 3, 0, 1);
            settingsGrid.Children.Add(standardCheckBox);

            var standardLabel = CreateAssessorLabel("Learning aim assessor");
            Place(standardLabel, 3, 1, 3);
            settingsGrid.Children.Add(standardLabel);

            var roleLine = CreateLine();
            Place(roleLine, 4, 0, 4);
            settingsGrid.Children.Add(roleLine);

            // Archive learners
            var archiveSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            archiveSwitch.SetAppThemeColor(Switch.OnColorProperty, Color.Blue, Color.Blue);
            archiveSwitch.SetAppThemeColor(Switch.ThumbColorProperty, Color.Blue, Color.Blue);
            archiveSwitch.SetBinding(Switch.IsToggledProperty, "ShowArchive");
            archiveSwitch.SetBinding(IsVisibleProperty, "ShowHideArchive");
            Place(archiveSwitch, 5, 0);
            settingsGrid.Children.Add(archiveSwitch);

            var archiveLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                FontSize = 18,
                Text = "Hide Archive learners"
            };
            archiveLabel.SetBinding(IsVisibleProperty, "ShowHideArchive");
            Place(archiveLabel, 5, 1);
            settingsGrid.Children.Add(archiveLabel);

            var archiveLine = CreateLine();
            Place(archiveLine, 6, 0, 4);
            settingsGrid.Children.Add(archiveLine);

            // Help
            var helpLabel = CreateMenuLabel("Help");
            Place(helpLabel, 7, 0, 2);
            settingsGrid.Children.Add(helpLabel);

            var helpChevron = CreateChevron(LayoutOptions.CenterAndExpand);
            Place(helpChevron, 7, 2, 2);
            settingsGrid.Children.Add(helpChevron);

            var helpButton = CreateMenuButton("ShowTutorialButtonCommand");
            Place(helpButton, 7, 0, 4);
            settingsGrid.Children.Add(helpButton);

            var syncLine = CreateLine();
            Place(syncLine, 8, 0, 4);
            settingsGrid.Children.Add(syncLine);

            // Sync settings
            var syncSettingsLabel = CreateMenuLabel("Sync settings");
            syncSettingsLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            Place(syncSettingsLabel, 9, 0, 2);
            settingsGrid.Children.Add(syncSettingsLabel);

            var syncSettingsChevron = CreateChevron(LayoutOptions.Center);
            Place(syncSettingsChevron, 9, 2, 2);
            settingsGrid.Children.Add(syncSettingsChevron);

            var syncSettingsButton = CreateMenuButton("SyncSettingsButtonCommand");
            syncSettingsButton.VerticalOptions = LayoutOptions.Center;
            Place(syncSettingsButton, 9, 0, 3);
            settingsGrid.Children.Add(syncSettingsButton);

            var syncSettingsLine = CreateLine();
            Place(syncSettingsLine, 10, 0, 4);
            settingsGrid.Children.Add(syncSettingsLine);

            // Support
            var supportLabel = CreateMenuLabel("Support");
            Place(supportLabel, 11, 0, 2);
            settingsGrid.Children.Add(supportLabel);

            var supportChevron = CreateChevron(LayoutOptions.CenterAndExpand);
            Place(supportChevron, 11, 2, 2);
            settingsGrid.Children.Add(supportChevron);

            var supportButton = CreateMenuButton("SupportButtonCommand");
            Place(supportButton, 11, 0, 4);
            settingsGrid.Children.Add(supportButton);

            var supportLine = CreateLine();
            Place(supportLine, 12, 0, 4);
            settingsGrid.Children.Add(supportLine);

            // Visits
            var visitsLabel = CreateMenuLabel("Visits");
            visitsLabel.IsVisible = true;
            Place(visitsLabel, 13, 0, 2);
            settingsGrid.Children.Add(visitsLabel);

            var visitsChevron = CreateChevron(LayoutOptions.CenterAndExpand);
            visitsChevron.IsVisible = true;
            Place(visitsChevron, 13, 2, 2);
            settingsGrid.Children.Add(visitsChevron);

            var visitsButton = CreateMenuButton("VisitsButtonCommand");
            visitsButton.IsVisible = true;
            Place(visitsButton, 13, 0, 4);
            settingsGrid.Children.Add(visitsButton);

            var visitsLine = CreateLine();
            Place(visitsLine, 14, 0, 4);
            settingsGrid.Children.Add(visitsLine);

            // Tasks
            var tasksLabel = CreateMenuLabel("Tasks");
            tasksLabel.IsVisible = true;
            Place(tasksLabel, 15, 0, 2);
            settingsGrid.Children.Add(tasksLabel);

            var tasksChevron = CreateChevron(LayoutOptions.CenterAndExpand);
            tasksChevron.IsVisible = true;
            Place(tasksChevron, 15, 2, 2);
            settingsGrid.Children.Add(tasksChevron);

            var tasksButton = CreateMenuButton("TasksButtonCommand");
            tasksButton.IsVisible = true;
            Place(tasksButton, 15, 0, 4);
            settingsGrid.Children.Add(tasksButton);

            var hiddenChevron = CreateChevron(LayoutOptions.CenterAndExpand);
            hiddenChevron.IsVisible = false;
            Place(hiddenChevron, 16, 2, 2);
            settingsGrid.Children.Add(hiddenChevron);

            var tasksLine = CreateLine();
            Place(tasksLine, 17, 0, 4);
            settingsGrid.Children.Add(tasksLine);

            // Centre settings review
            var reviewTitleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                Padding = new Thickness(0),
                FontAttributes = FontAttributes.Bold,
                TextDecorations = TextDecorations.Underline,
                FontSize = 18,
                Text = "Review centre settings information.",
                IsVisible = true
            };
            Place(reviewTitleLabel, 18, 0, 2);
            settingsGrid.Children.Add(reviewTitleLabel);

            var reviewSingleUnitLabel = CreateReviewLabel("ReviewSingleUnit");
            Place(reviewSingleUnitLabel, 19, 0, 2);
            settingsGrid.Children.Add(reviewSingleUnitLabel);

            var reviewAllUnitsLabel = CreateReviewLabel("ReviewAllUnits");
            Place(reviewAllUnitsLabel, 20, 0, 2);
            settingsGrid.Children.Add(reviewAllUnitsLabel);

            var reviewAttachmentsLabel = CreateReviewLabel("ReviewAttachments");
            Place(reviewAttachmentsLabel, 21, 0, 2);
            settingsGrid.Children.Add(reviewAttachmentsLabel);

            var reviewActionsLabel = CreateReviewLabel("ReviewActions");
            Place(reviewActionsLabel, 22, 0, 2);
            settingsGrid.Children.Add(reviewActionsLabel);

            var reviewFeedbackLabel = CreateReviewLabel("ReviewFeedback");
            Place(reviewFeedbackLabel, 23, 0, 2);
            settingsGrid.Children.Add(reviewFeedbackLabel);

            scrollView.Content = settingsGrid;
            pageGrid.Children.Add(scrollView);

            var footerLine = CreateLine();
            Place(footerLine, 1, 0);
            pageGrid.Children.Add(footerLine);

            var switchAccountButton = new Button
            {
                Style = (Style)Application.Current.Resources["ButtonBlueLongText"],
                Text = "Switch Account"
            };
            switchAccountButton.SetBinding(Button.CommandProperty, "SwitchAccountButtonCommand");
            Place(switchAccountButton, 2, 0);
            pageGrid.Children.Add(switchAccountButton);

            var logOutButton = new Button
            {
                Style = (Style)Application.Current.Resources["ButtonWhiteLongText"],
                Text = "Log Out"
            };
            logOutButton.SetBinding(Button.CommandProperty, "LogOutButtonCommand");
            Place(logOutButton, 3, 0);
            pageGrid.Children.Add(logOutButton);

            Content = pageGrid;
        }

        /// <summary>
        /// Sets only the Grid attached properties. Callers still add the view to a grid's Children
        /// themselves.
        /// </summary>
        private static void Place(View view, int row, int column, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnSpan);
        }

        private static ImageSource SvgSource(string path)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(path);
        }

        private static SvgCachedImage CreateLine()
        {
            return new SvgCachedImage
            {
                WidthRequest = 100,
                HeightRequest = 40,
                Margin = new Thickness(10, 0, 10, 0),
                Source = SvgSource(LineSource)
            };
        }

        private static SvgCachedImage CreateChevron(LayoutOptions options)
        {
            return new SvgCachedImage
            {
                Margin = new Thickness(0, 0, 10, 0),
                WidthRequest = 30,
                HeightRequest = 30,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = options,
                VerticalOptions = options,
                Source = SvgSource(ChevronSource)
            };
        }

        private static Label CreateAssessorLabel(string text)
        {
            var label = new Label
            {
                Text = text,
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Light and dark themes get the same colour, so the text stays black in both.
            label.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.Black);
            // Every assessor label and checkbox binds IsVisible to AssessorMenu, so the whole role
            // block shows or hides as one.
            label.SetBinding(IsVisibleProperty, "AssessorMenu");
            return label;
        }

        private static CheckBox CreateAssessorCheckBox(string checkedPath)
        {
            var checkBox = new CheckBox
            {
                Margin = new Thickness(10, 0, 0, 0)
            };
            checkBox.SetAppThemeColor(CheckBox.ColorProperty, Color.Blue, Color.Blue);
            checkBox.SetBinding(CheckBox.IsCheckedProperty, checkedPath);
            checkBox.SetBinding(IsVisibleProperty, "AssessorMenu");
            return checkBox;
        }

        private static Label CreateMenuLabel(string text)
        {
            return new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = 18,
                Text = text
            };
        }

        private static Button CreateMenuButton(string commandPath)
        {
            var button = new Button
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The button has no text, so it acts as an invisible tap target over its row.
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        private static Label CreateReviewLabel(string textPath)
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0),
                Padding = new Thickness(5),
                FontSize = 16,
                IsVisible = true
            };
            // All the text comes from the binding, so the label is empty until the view model
            // supplies a value.
            label.SetBinding(Label.TextProperty, textPath);
            return label;
        }
    }
}
