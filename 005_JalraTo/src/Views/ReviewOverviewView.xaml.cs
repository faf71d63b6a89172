/*
 * Builds the review overview page in code. InitializeComponent sets a new ReviewOverviewViewModel
 * as the binding context, then builds a root grid with a NavigationView above a three-row main
 * grid: a learner header, a scrolling details area and a bottom action row. Each Create/Add helper
 * returns a view already positioned through Place, so its caller only adds it to a parent grid.
 * Text, visibility, picker items and commands all come from bindings to view-model property names
 * given as strings. The page forwards its appearing and disappearing events to the view model.
 */
using System;
using FFImageLoading.Svg.Forms;
using JalraTo.ViewModels;
using JalraTo.ViewTemplates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iOsSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace JalraTo.Views
{
    [QueryProperty(nameof(ReviewId), nameof(ReviewId))]
    [QueryProperty(nameof(AssessmentId), nameof(AssessmentId))]
    [QueryProperty(nameof(ShowUnlockButton), nameof(ShowUnlockButton))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReviewOverviewView : ContentPage
    {
        private const string UserSvg = "resource://JalraTo.Resources.Svgs.new.user.svg?assembly=JalraTo";
        private const string LineSvg = "resource://JalraTo.Resources.Svgs.new.line.svg?assembly=JalraTo";
        private const string ChevronRightSvg = "resource://JalraTo.Resources.Svgs.new.chevron_icon_right.svg?assembly=JalraTo";
        private const string NextSvg = "resource://JalraTo.Resources.Svgs.new.next.svg?assembly=JalraTo";

        /// <summary>
        /// Shared by the Achievements heading and every section caption built by CreateSectionGrid.
        /// </summary>
        private static readonly Color CaptionColor = Color.FromHex("#5D6673");

        private ReviewOverviewView ReviewOverviewViewPage;
        /// <summary>
        /// Assigned inside CreateLearnerStatusFrame while InitializeComponent runs, so it is null
        /// until that call has finished.
        /// </summary>
        private Picker LearnerStatus;

        public ReviewOverviewView()
        {
            InitializeComponent();

            // This must follow InitializeComponent, because that call assigns LearnerStatus. Index
            // -1 means no item is selected.
            LearnerStatus.SelectedIndex = -1;
        }

        /// <summary>
        /// Shell's query parameters. The app navigates on a NavigationPage, which hands the review's
        /// mobile ID to the view model instead, so these are only kept.
        /// </summary>
        public string ReviewId { get; set; }

        public string AssessmentId { get; set; }

        public string ShowUnlockButton { get; set; }

        /// <summary>
        /// The cast assumes BindingContext is still the ReviewOverviewViewModel set in
        /// InitializeComponent. Any other type makes it throw InvalidCastException, and null makes
        /// the call throw NullReferenceException.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ReviewOverviewViewModel)BindingContext).OnAppearing();
        }

        /// <summary>
        /// Has the same cast rule as OnAppearing, and the view model is notified after the base
        /// handler runs.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ReviewOverviewViewModel)BindingContext).OnDisappearing();
        }

        /// <summary>
        /// The Style is read from application resources by key, and the ResourceDictionary indexer
        /// throws KeyNotFoundException if that key is absent. All bindings in the tree resolve
        /// against the view model created here, which child views inherit once they are added.
        /// </summary>
        private void InitializeComponent()
        {
            ReviewOverviewViewPage = this;
            Title = "Review Overview";
            Style = (Style)Application.Current.Resources["ContentPageNoNavigationBarGlobal"];
            BindingContext = new ReviewOverviewViewModel();

            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rootGrid.Children.Add(new NavigationView());

            var mainGrid = Place(new Grid { RowSpacing = 0, ColumnSpacing = 0 }, 1, 0);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            mainGrid.Children.Add(CreateHeader());
            mainGrid.Children.Add(CreateDetails());
            mainGrid.Children.Add(CreateStartButton());
            mainGrid.Children.Add(CreateNextButtonGrid());
            mainGrid.Children.Add(CreateEditUnlockButton());

            rootGrid.Children.Add(mainGrid);
            Content = rootGrid;
        }

        /// <summary>
        /// The header has two 30-unit rows and three columns: 60 for the avatar, a 20-unit gap, and
        /// the rest for the name. The avatar and the name each span both rows.
        /// </summary>
        private static Grid CreateHeader()
        {
            var headerGrid = Place(new Grid
            {
                Margin = new Thickness(10, 5),
                VerticalOptions = LayoutOptions.Center
            }, 0, 0);
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // The placeholder avatar is added first, so it lies underneath.
            var defaultImage = new SvgCachedImage
            {
                WidthRequest = 60,
                HeightRequest = 60,
                BackgroundColor = Color.Transparent,
                Source = SvgSource(UserSvg),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Both avatar layouts land in the same cell, so the profile image added next covers
            // this placeholder once it has a source.
            headerGrid.Children.Add(CreateAvatarLayout(defaultImage));

            var profileImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 60,
                HeightRequest = 60
            };
            // ProfileImagePath is bound, so the image source follows that view-model property.
            profileImage.SetBinding(Image.SourceProperty, "ProfileImagePath");
            headerGrid.Children.Add(CreateAvatarLayout(profileImage));

            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            // Spanning both 30-unit rows lets CenterAndExpand centre the name against the full
            // 60-unit avatar height.
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 2);
            Grid.SetRowSpan(nameLabel, 2);
            nameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#2C333F"), Color.FromHex("#2C333F"));
            nameLabel.SetBinding(Label.TextProperty, "UserFullName");
            headerGrid.Children.Add(nameLabel);

            return headerGrid;
        }

        /// <summary>
        /// Wraps an image in a 60x60 frame positioned at column 0 across both header rows. Callers
        /// only add the result.
        /// </summary>
        private static StackLayout CreateAvatarLayout(View image)
        {
            var layout = new StackLayout
            {
                WidthRequest = 60,
                HeightRequest = 60,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(layout, 0);
            Grid.SetRowSpan(layout, 2);
            Grid.SetColumn(layout, 0);
            Grid.SetColumnSpan(layout, 1);

            // A corner radius of half the 60-unit size, plus clipping, crops the content to a
            // circle with a grey border.
            var frame = new Frame
            {
                WidthRequest = 60,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 30f,
                IsClippedToBounds = true,
                Padding = new Thickness(0),
                HasShadow = false,
                BorderColor = Color.Gray,
                BackgroundColor = Color.Transparent,
                Content = image
            };
            layout.Children.Add(frame);
            return layout;
        }

        /// <summary>
        /// Builds the scrolling details grid. Its columns are a 10-unit margin, two equal Star
        /// columns for caption and value, a 50-unit column for chevrons, and another 10-unit
        /// margin.
        /// </summary>
        private ScrollView CreateDetails()
        {
            var scrollView = Place(new ScrollView(), 1, 0);

            var detailsGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            // Rows 0-8 are Auto. Row 0 gets no child and collapses. Rows 1-6 hold detail pairs,
            // row 7 the review type frame, and row 8 the learner status frame.
            for (int i = 0; i < 9; i++)
            {
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            // Row 9 is fixed at zero height and holds nothing, so the rows from 10 on keep their
            // numbers.
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            // Rows 10-13 hold the divider line, the Achievements heading and the two link rows.
            for (int i = 0; i < 4; i++)
            {
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            // A final empty 50-unit row leaves space under the last link when the view is scrolled
            // to the end.
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            AddDetailRow(detailsGrid, 1, "Start Date", "StartDateString");
            AddDetailRow(detailsGrid, 2, "Start Time", "StartTimeString");
            AddDetailRow(detailsGrid, 3, "End Date", "EndDateString");

            // End Time is built by hand instead of with AddDetailRow. Its value label passes
            // fixedHeight false, so its height follows the content and is not fixed at 30.
            var endTimeCaption = CreateDetailLabel(4, 1, true);
            endTimeCaption.Text = "End Time";
            detailsGrid.Children.Add(endTimeCaption);
            var endTimeValue = CreateDetailLabel(4, 2, false);
            endTimeValue.FontAttributes = FontAttributes.Bold;
            endTimeValue.SetBinding(Label.TextProperty, "EndTimeString");
            detailsGrid.Children.Add(endTimeValue);

            AddDetailRow(detailsGrid, 5, "Visit Type", "VisitTypeString");

            // The caption and value share the ShowLocation binding, so both hide or show together.
            var locationCaption = CreateDetailLabel(6, 1, true);
            locationCaption.SetBinding(IsVisibleProperty, "ShowLocation");
            locationCaption.Text = "Location";
            detailsGrid.Children.Add(locationCaption);
            var locationValue = CreateDetailLabel(6, 2, true);
            locationValue.FontAttributes = FontAttributes.Bold;
            locationValue.SetBinding(Label.TextProperty, "Location");
            locationValue.SetBinding(IsVisibleProperty, "ShowLocation");
            detailsGrid.Children.Add(locationValue);

            // These frames take rows 7 and 8, placed inside the helpers by CreateSectionFrame.
            detailsGrid.Children.Add(CreateReviewTypeFrame());
            detailsGrid.Children.Add(CreateLearnerStatusFrame());

            // The divider spans columns 1-3, inside the two 10-unit margins.
            detailsGrid.Children.Add(Place(new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 100,
                HeightRequest = 5,
                Margin = new Thickness(0, 10),
                Source = SvgSource(LineSvg)
            }, 10, 1, 3));

            // The heading spans columns 0-3 and relies on its own 10-unit horizontal margin for
            // indentation.
            detailsGrid.Children.Add(Place(new Label
            {
                Margin = new Thickness(10, 0, 10, 0),
                Padding = new Thickness(0, 5),
                HeightRequest = 30,
                TextColor = CaptionColor,
                Text = "Achievements",
                FontFamily = "OpenSans-Bold",
                FontAttributes = FontAttributes.Bold
            }, 11, 0, 4));

            // Each call fills one whole row with a label, a chevron and a transparent button that
            // takes taps for that row.
            AddLinkRow(detailsGrid, 12, "Completed assessments", "CompletedAssessmentButtonCommand");
            AddLinkRow(detailsGrid, 13, "Units signed off", "UnitsSignedOffButtonCommand");

            scrollView.Content = detailsGrid;
            return scrollView;
        }

        /// <summary>
        /// Adds a caption in column 1 and a bold value in column 2 on the given row. The value's
        /// Text is bound to valuePath on the view model.
        /// </summary>
        private static void AddDetailRow(Grid grid, int row, string caption, string valuePath)
        {
            var captionLabel = CreateDetailLabel(row, 1, true);
            captionLabel.Text = caption;
            grid.Children.Add(captionLabel);

            var valueLabel = CreateDetailLabel(row, 2, true);
            valueLabel.FontAttributes = FontAttributes.Bold;
            valueLabel.SetBinding(Label.TextProperty, valuePath);
            grid.Children.Add(valueLabel);
        }

        /// <summary>
        /// Every detail label gets 10 units of vertical margin and 5 of padding. Only when
        /// fixedHeight is true is the height pinned to 30.
        /// </summary>
        private static Label CreateDetailLabel(int row, int column, bool fixedHeight)
        {
            var label = new Label
            {
                Margin = new Thickness(0, 10),
                Padding = new Thickness(5)
            };
            if (fixedHeight)
            {
                label.HeightRequest = 30;
            }
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        /// <summary>
        /// A rounded, black-bordered frame on the given row, spanning columns 1-3 like the divider
        /// line.
        /// </summary>
        private static Frame CreateSectionFrame(int row)
        {
            return Place(new Frame
            {
                Margin = new Thickness(0, 10),
                Padding = new Thickness(5),
                CornerRadius = 15f,
                BorderColor = Color.Black,
                HasShadow = false
            }, row, 1, 3);
        }

        /// <summary>
        /// Two Auto rows over four equal columns. The caption fills row 0 across all four columns,
        /// leaving row 1 for the caller's control.
        /// </summary>
        private static Grid CreateSectionGrid(string caption)
        {
            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (int i = 0; i < 4; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            grid.Children.Add(Place(new Label
            {
                Margin = new Thickness(10, 5),
                Padding = new Thickness(0),
                HeightRequest = 30,
                TextColor = CaptionColor,
                Text = caption
            }, 0, 0, 4));
            return grid;
        }

        /// <summary>
        /// Row 7 is always visible, and the picker's enabled state follows CanChangeReviewType.
        /// </summary>
        private static Frame CreateReviewTypeFrame()
        {
            var frame = CreateSectionFrame(7);
            frame.IsVisible = true;

            var grid = CreateSectionGrid("Review type");
            grid.IsVisible = true;

            // The picker occupies row 1 of the section grid across its four columns.
            var reviewTypePicker = Place(new Picker
            {
                Margin = new Thickness(10, 5),
                HeightRequest = 30,
                FontFamily = "OpenSans-Bold",
                FontAttributes = FontAttributes.Bold,
                Title = "Select review type"
            }, 1, 0, 4);
            // Items come from ReviewTypesUI, and each is shown by its Description property. The
            // selected item is bound to SelectedReviewType.
            reviewTypePicker.SetBinding(Picker.ItemsSourceProperty, "ReviewTypesUI");
            reviewTypePicker.ItemDisplayBinding = new Binding("Description");
            reviewTypePicker.SetBinding(Picker.SelectedItemProperty, "SelectedReviewType");
            reviewTypePicker.SetValue(iOsSpecific.DatePicker.UpdateModeProperty, iOsSpecific.UpdateMode.Immediately);
            reviewTypePicker.SetBinding(IsEnabledProperty, "CanChangeReviewType");
            grid.Children.Add(reviewTypePicker);

            frame.Content = grid;
            return frame;
        }

        /// <summary>
        /// This method is not static because it stores the picker in the LearnerStatus field for
        /// the constructor to reset.
        /// </summary>
        private Frame CreateLearnerStatusFrame()
        {
            var frame = CreateSectionFrame(8);
            // The whole frame, row 8, is shown only while HideFromLearner is true on the view
            // model.
            frame.SetBinding(IsVisibleProperty, "HideFromLearner");

            var grid = CreateSectionGrid("Learners Status");

            LearnerStatus = Place(new Picker
            {
                FontFamily = "OpenSans-Bold",
                FontAttributes = FontAttributes.Bold
            }, 1, 0, 4);
            LearnerStatus.SetBinding(IsEnabledProperty, "CanChangeLearnerStatus");
            LearnerStatus.Title = "Select learner status";
            LearnerStatus.TextColor = Color.Black;
            LearnerStatus.HorizontalOptions = LayoutOptions.FillAndExpand;
            LearnerStatus.Margin = new Thickness(10, 5);
            LearnerStatus.HeightRequest = 30;
            // Items come from LearnerStatusUI and are displayed by their Title property. The
            // selection is bound to SelectedLearnerStatus.
            LearnerStatus.SetBinding(Picker.ItemsSourceProperty, "LearnerStatusUI");
            LearnerStatus.ItemDisplayBinding = new Binding("Title");
            LearnerStatus.SetBinding(Picker.SelectedItemProperty, "SelectedLearnerStatus");
            grid.Children.Add(LearnerStatus);

            frame.Content = grid;
            return frame;
        }

        /// <summary>
        /// The label spans columns 0-3, and the chevron sits in the 50-unit column 3. The button,
        /// added last, spans all five columns and lies on top of both, so a tap anywhere in the row
        /// runs the command bound at commandPath.
        /// </summary>
        private static void AddLinkRow(Grid grid, int row, string text, string commandPath)
        {
            grid.Children.Add(Place(new Label
            {
                HeightRequest = 50,
                Margin = new Thickness(10, 0, 10, 0),
                Padding = new Thickness(0),
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                Text = text,
                FontFamily = "OpenSans-Bold",
                FontAttributes = FontAttributes.Bold
            }, row, 0, 4));

            grid.Children.Add(Place(new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 30,
                HeightRequest = 30,
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Source = SvgSource(ChevronRightSvg)
            }, row, 3));

            // The button is transparent with empty text, so only the label and chevron beneath it
            // are seen.
            var button = Place(new Button
            {
                HeightRequest = 50,
                Margin = new Thickness(0, 10),
                Padding = new Thickness(0),
                CornerRadius = 15,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                Text = ""
            }, row, 0, 5);
            button.SetBinding(Button.CommandProperty, commandPath);
            grid.Children.Add(button);
        }

        /// <summary>
        /// The start button sits in row 2 of the main grid and is pinned to the bottom. Its command
        /// and visibility come from the view model.
        /// </summary>
        private static Button CreateStartButton()
        {
            var startButton = Place(new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0),
                WidthRequest = 100,
                HeightRequest = 40,
                Text = "Start Review",
                CornerRadius = 15,
                BackgroundColor = Color.Blue,
                TextColor = Color.White
            }, 2, 0);
            startButton.SetBinding(Button.CommandProperty, "StartButtonCommand");
            startButton.SetBinding(IsVisibleProperty, "ShowStartButtonVisible");
            return startButton;
        }

        /// <summary>
        /// Columns 20, Star, 5, Star and 20 split the row into two halves with small gaps. Only the
        /// right-hand half, column 3, is used.
        /// </summary>
        private static Grid CreateNextButtonGrid()
        {
            var nextGrid = Place(new Grid { RowSpacing = 0, ColumnSpacing = 0 }, 2, 0);
            nextGrid.SetBinding(IsVisibleProperty, "ShowNextButtonVisible");
            nextGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            nextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            nextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            nextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
            nextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            nextGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

            // The SVG provides the look of the next button.
            nextGrid.Children.Add(Place(new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100,
                HeightRequest = 40,
                Source = SvgSource(NextSvg)
            }, 0, 3, 1));

            // This transparent button shares column 3 with the SVG and is added after it, so it
            // lies on top and takes the taps.
            var nextButton = Place(new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100,
                HeightRequest = 40,
                BackgroundColor = Color.Transparent
            }, 0, 3, 1);
            nextButton.SetBinding(Button.CommandProperty, "NextButtonCommand");
            nextGrid.Children.Add(nextButton);

            return nextGrid;
        }

        /// <summary>
        /// The label, visibility and command are all bound, so the same button serves whichever
        /// action the view model's EditUnlockText describes. It is anchored to the top-right of
        /// header row 0.
        /// </summary>
        private static Button CreateEditUnlockButton()
        {
            var editUnlockButton = Place(new Button
            {
                Margin = new Thickness(0, 10, 5, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 40,
                WidthRequest = 90,
                TextColor = Color.White,
                BackgroundColor = Color.Blue,
                CornerRadius = 20,
                FontSize = 12
            }, 0, 0);
            editUnlockButton.SetBinding(Button.TextProperty, "EditUnlockText");
            editUnlockButton.SetBinding(IsVisibleProperty, "ShowEditUnlockButton");
            editUnlockButton.SetBinding(Button.CommandProperty, "UnlockButtonCommand");
            return editUnlockButton;
        }

        /// <summary>
        /// Sets the attached Grid row and column and returns the same view, so creation and
        /// placement fit in one expression. A columnSpan of 0, the default, leaves the span
        /// untouched at 1. For example, Place(x, 10, 1, 3) puts x in row 10 across columns 1 to 3.
        /// </summary>
        private static T Place<T>(T view, int row, int column, int columnSpan = 0) where T : View
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            if (columnSpan > 0)
            {
                Grid.SetColumnSpan(view, columnSpan);
            }
            return view;
        }

        /// <summary>
        /// Turns a resource URI string into an ImageSource using FFImageLoading's converter. The
        /// result is cast to ImageSource because the converter returns object.
        /// </summary>
        private static ImageSource SvgSource(string path)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(path);
        }
    }
}
