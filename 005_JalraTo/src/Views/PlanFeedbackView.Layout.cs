/*
 * Builds the Plan Feedback page in code rather than from markup, with a PlanFeedbackViewModel as
 * its binding context. InitializeComponent sets the binding context first, then fills a root grid:
 * a NavigationView on top and, below it, a three-row main grid. That grid holds the header from
 * CreateHeader, the scrollable assessor and learner sections from CreateFeedbackContent, and a
 * BackNextNavigationView. The small static factories each create one control with its grid row or
 * column preset, so callers only set what differs. Text, commands, visibility and enabled state
 * come from bindings given as string paths, so the view model must expose those exact property
 * names.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using JalraTo.Converter;
using JalraTo.ViewModels;
using JalraTo.ViewTemplates;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    public partial class PlanFeedbackView : ContentPage
    {
        /// <summary>
        /// Refers back to the page itself; InitializeComponent assigns it before building anything
        /// else.
        /// </summary>
        private PlanFeedbackView PlanFeedbackViewPage;
        /// <summary>
        /// Collapse chevron whose IsVisible follows ShowAssessorFeedback; the expand chevron and
        /// the assessor feedback grid bind to this IsVisible, so it acts as the open or closed flag
        /// for the assessor section.
        /// </summary>
        private SvgCachedImage AssessorChevron;
        /// <summary>
        /// Held as a field rather than a local, so the assessor editor stays reachable after
        /// InitializeComponent returns.
        /// </summary>
        private RadRichTextEditor assessorFeedbackRichTextEditor;
        /// <summary>
        /// Toolbar linked to the assessor editor, kept as a field for the same reason as the
        /// editor.
        /// </summary>
        private RadRichTextEditorToolbar assessorFeedbackTextToolbar;
        /// <summary>
        /// Learner counterpart of AssessorChevron, following ShowLearnerFeedback and driving the
        /// learner expand chevron and learner feedback grid.
        /// </summary>
        private SvgCachedImage LearnerChevron;
        private RadRichTextEditor learnerFeedbackRichTextEditor;
        private RadRichTextEditorToolbar learnerFeedbackTextToolbar;

        /// <summary>
        /// BindingContext is set before any child is created, so every string-path binding below
        /// resolves against that view model. The same BoolInvertorConverter instance is registered
        /// as the InvertBool resource and passed straight to CreateFeedbackContent. The root grid's
        /// Auto row takes the NavigationView at the default row 0, and its Star row takes the main
        /// grid. The main grid's rows are 70, Star and 60 high, holding the header, the scroll view
        /// and the back/next bar.
        /// </summary>
        private void InitializeComponent()
        {
            PlanFeedbackViewPage = this;
            StyleId = "PlanFeedbackViewPage";

            var invertBool = new BoolInvertorConverter();
            Resources = new ResourceDictionary();
            Resources.Add("InvertBool", invertBool);

            Title = "Plan Feedback";
            Style = (Style)Application.Current.Resources["ContentPageNoNavigationBarGlobal"];
            BindingContext = new PlanFeedbackViewModel();

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            rootGrid.Children.Add(new NavigationView());

            var mainGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(70) },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(60) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(mainGrid, 1);
            Grid.SetColumn(mainGrid, 0);

            mainGrid.Children.Add(CreateHeader());

            var scrollView = new ScrollView { Content = CreateFeedbackContent(invertBool) };
            Grid.SetRow(scrollView, 1);
            Grid.SetColumn(scrollView, 0);
            mainGrid.Children.Add(scrollView);

            var backNextNavigationView = new BackNextNavigationView();
            Grid.SetRow(backNextNavigationView, 2);
            Grid.SetColumn(backNextNavigationView, 0);
            mainGrid.Children.Add(backNextNavigationView);

            rootGrid.Children.Add(mainGrid);
            Content = rootGrid;
        }

        /// <summary>
        /// The grid is three rows of 30, 30 and 10, totalling 70, which matches the main grid's
        /// fixed first row. Its columns are 20, 60, 10, Star, 80 and 20 wide: outer margins, an
        /// image column, a gap, a text column and a button column.
        /// </summary>
        private View CreateHeader()
        {
            var headerGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = new GridLength(10) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(20) },
                    new ColumnDefinition { Width = new GridLength(60) },
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(80) },
                    new ColumnDefinition { Width = new GridLength(20) }
                }
            };

            // The 60 by 60 image spans both 30-high rows, so it fills the 60-wide column 1
            // exactly. Its source comes from the CircleValue binding through
            // CachedImage.SourceProperty.
            var circleImage = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 60,
                HeightRequest = 60
            };
            circleImage.SetBinding(CachedImage.SourceProperty, "CircleValue");
            Grid.SetRow(circleImage, 0);
            Grid.SetRowSpan(circleImage, 2);
            Grid.SetColumn(circleImage, 1);
            headerGrid.Children.Add(circleImage);

            // The top line of the text column shows the bound CircleOutOfValue.
            var circleOutOfLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            circleOutOfLabel.SetBinding(Label.TextProperty, "CircleOutOfValue");
            Grid.SetRow(circleOutOfLabel, 0);
            Grid.SetColumn(circleOutOfLabel, 3);
            headerGrid.Children.Add(circleOutOfLabel);

            // A fixed bold "Feedback" caption sits under the bound value, in the second 30-high
            // row.
            var feedbackLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Text = "Feedback",
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(feedbackLabel, 1);
            Grid.SetColumn(feedbackLabel, 3);
            headerGrid.Children.Add(feedbackLabel);

            // The rounded button has a corner radius of 20 on a height of 40, giving pill ends.
            // Its text, visibility and command are all bound, so the view model alone decides
            // whether it shows and what it does.
            var editUnlockButton = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                WidthRequest = 90,
                Margin = new Thickness(0, 0, 5, 0),
                TextColor = Color.White,
                BackgroundColor = Color.Blue,
                CornerRadius = 20,
                FontSize = 12
            };
            editUnlockButton.SetBinding(Button.TextProperty, "EditUnlockText");
            editUnlockButton.SetBinding(IsVisibleProperty, "ShowEditUnlockButton");
            editUnlockButton.SetBinding(Button.CommandProperty, "UnlockButtonCommand");
            // The button spans both text rows and the last two columns, 80 + 20 = 100 wide, with a
            // width request of 90 and a right margin of 5.
            Grid.SetRow(editUnlockButton, 0);
            Grid.SetRowSpan(editUnlockButton, 2);
            Grid.SetColumn(editUnlockButton, 4);
            Grid.SetColumnSpan(editUnlockButton, 2);
            headerGrid.Children.Add(editUnlockButton);

            // The progress strip gets its own grid of six equal Star columns, so each square takes
            // one sixth of the header width.
            var progressGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(10) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // The strip sits in the 10-high third header row and spans all six header columns.
            Grid.SetRow(progressGrid, 2);
            Grid.SetColumn(progressGrid, 0);
            Grid.SetColumnSpan(progressGrid, 6);

            // The background is added first so the squares added after it draw on top of it in the
            // same cells.
            var progressBackground = CreateProgressImage("circle_progress_background.svg");
            Grid.SetColumn(progressBackground, 0);
            Grid.SetColumnSpan(progressBackground, 6);
            progressGrid.Children.Add(progressBackground);

            // Squares go into columns 0 to 4, five of the six, so column 5 shows only the
            // background.
            for (int column = 0; column < 5; column++)
            {
                var progressSquare = CreateProgressImage("circle_progress_bar_square.svg");
                Grid.SetColumn(progressSquare, column);
                progressGrid.Children.Add(progressSquare);
            }

            // The strip is attached only after its row and column span are set.
            headerGrid.Children.Add(progressGrid);
            return headerGrid;
        }

        /// <summary>
        /// Each image is 10 high and fixed to row 0, matching the strip's single 10-high row;
        /// callers set the column.
        /// </summary>
        private static SvgCachedImage CreateProgressImage(string fileName)
        {
            var image = new SvgCachedImage
            {
                HeightRequest = 10,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Source = SvgResource(fileName)
            };
            Grid.SetRow(image, 0);
            return image;
        }

        /// <summary>
        /// Nine Auto rows and five columns are laid out: 20 margin, two Star columns, a 60-wide
        /// chevron column and 20 margin. The assessor section uses rows 0 to 2 (header row, body,
        /// divider) and the learner section rows 3 to 5. Each header row stacks a title, two
        /// chevrons and a transparent button in the same cells.
        /// </summary>
        private View CreateFeedbackContent(IValueConverter invertBool)
        {
            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(20) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(60) },
                    new ColumnDefinition { Width = new GridLength(20) }
                }
            };

            // Assessor section
            var assessorTitle = CreateSectionTitle("Assessor feedback");
            // The assessor title, show button and body stack all hide when AssessorFeedbackActive
            // is false; the learner section has no such switch.
            assessorTitle.SetBinding(IsVisibleProperty, "AssessorFeedbackActive");
            Grid.SetRow(assessorTitle, 0);
            contentGrid.Children.Add(assessorTitle);

            AssessorChevron = CreateChevron("chevron_collapse.svg");
            AssessorChevron.StyleId = "AssessorChevron";
            AssessorChevron.SetBinding(IsVisibleProperty, "ShowAssessorFeedback");

            var assessorExpand = CreateChevron("chevron_icon_expand.svg");
            // The inverting converter shows this image exactly when AssessorChevron is hidden. For
            // example, if ShowAssessorFeedback is false, the collapse chevron hides and the expand
            // chevron shows. Both occupy row 0, column 3.
            assessorExpand.SetBinding(IsVisibleProperty, new Binding("IsVisible", converter: invertBool, source: AssessorChevron));
            Grid.SetRow(assessorExpand, 0);
            contentGrid.Children.Add(assessorExpand);

            Grid.SetRow(AssessorChevron, 0);
            contentGrid.Children.Add(AssessorChevron);

            // The transparent button covers columns 1 to 3, including the title and chevron cell.
            // Because it is added last in row 0, it sits on top and takes taps anywhere on that
            // row.
            var assessorShowButton = CreateShowButton();
            assessorShowButton.Padding = new Thickness(0);
            assessorShowButton.SetBinding(Button.CommandProperty, "AssessorShowButtonCommand");
            assessorShowButton.SetBinding(IsVisibleProperty, "AssessorFeedbackActive");
            Grid.SetRow(assessorShowButton, 0);
            contentGrid.Children.Add(assessorShowButton);

            // The body stack sits in row 1 under columns 1 to 3, matching the title's span.
            var assessorStack = new StackLayout();
            assessorStack.SetBinding(IsVisibleProperty, "AssessorFeedbackActive");
            Grid.SetRow(assessorStack, 1);
            Grid.SetColumn(assessorStack, 1);
            Grid.SetRowSpan(assessorStack, 1);
            Grid.SetColumnSpan(assessorStack, 3);

            var assessorGrid = CreateFeedbackGrid();
            assessorGrid.Padding = new Thickness(0);
            // Visibility here follows AssessorChevron rather than the view model, so
            // ShowAssessorFeedback collapses the body while AssessorFeedbackActive, on the stack,
            // hides the whole section.
            assessorGrid.SetBinding(IsVisibleProperty, new Binding("IsVisible", source: AssessorChevron));

            var assessorHint = CreateHintLabel("Please leave feedback for your learner about this plan.");
            // The hint appears, and is enabled, only while EnableAssessorFeedback is true.
            assessorHint.SetBinding(IsEnabledProperty, "EnableAssessorFeedback", BindingMode.TwoWay);
            assessorHint.SetBinding(IsVisibleProperty, "EnableAssessorFeedback", BindingMode.TwoWay);
            assessorGrid.Children.Add(assessorHint);

            // The editor grid lands in row 3 of the feedback grid, below the hint in row 1.
            var assessorEditorGrid = CreateEditorGrid();

            assessorFeedbackRichTextEditor = CreateEditor();
            assessorFeedbackRichTextEditor.StyleId = "assessorFeedbackRichTextEditor";
            // With EnableAssessorFeedback false, the editor stays visible but disabled.
            assessorFeedbackRichTextEditor.SetBinding(IsEnabledProperty, "EnableAssessorFeedback", BindingMode.TwoWay);
            assessorEditorGrid.Children.Add(assessorFeedbackRichTextEditor);

            // AutoGenerateItems builds the toolbar's buttons for the linked editor. It sits in row
            // 1 of the editor grid, under the editor.
            assessorFeedbackTextToolbar = new RadRichTextEditorToolbar
            {
                StyleId = "assessorFeedbackTextToolbar",
                RichTextEditor = assessorFeedbackRichTextEditor,
                AutoGenerateItems = true
            };
            Grid.SetRow(assessorFeedbackTextToolbar, 1);
            // The toolbar both hides and disables with EnableAssessorFeedback, so a disabled
            // section shows the editor without formatting controls.
            assessorFeedbackTextToolbar.SetBinding(IsEnabledProperty, "EnableAssessorFeedback", BindingMode.TwoWay);
            assessorFeedbackTextToolbar.SetBinding(IsVisibleProperty, "EnableAssessorFeedback", BindingMode.TwoWay);
            assessorEditorGrid.Children.Add(assessorFeedbackTextToolbar);

            assessorGrid.Children.Add(assessorEditorGrid);
            assessorStack.Children.Add(assessorGrid);
            contentGrid.Children.Add(assessorStack);

            // The divider binds to ShowAssessorFeedback directly, the same value that drives the
            // chevron, so it hides whenever the body collapses.
            var assessorLine = CreateLine();
            assessorLine.SetBinding(IsVisibleProperty, "ShowAssessorFeedback");
            Grid.SetRow(assessorLine, 2);
            contentGrid.Children.Add(assessorLine);

            // Learner section
            var learnerTitle = CreateSectionTitle("Learner feedback");
            // Unlike the assessor title, this title has no visibility binding and always shows.
            Grid.SetRow(learnerTitle, 3);
            contentGrid.Children.Add(learnerTitle);

            LearnerChevron = CreateChevron("chevron_collapse.svg");
            LearnerChevron.StyleId = "LearnerChevron";
            LearnerChevron.SetBinding(IsVisibleProperty, "ShowLearnerFeedback");

            var learnerExpand = CreateChevron("chevron_icon_expand.svg");
            // Same inversion as the assessor pair: exactly one of the two learner chevrons shows
            // in row 3, column 3.
            learnerExpand.SetBinding(IsVisibleProperty, new Binding("IsVisible", converter: invertBool, source: LearnerChevron));
            Grid.SetRow(learnerExpand, 3);
            contentGrid.Children.Add(learnerExpand);

            Grid.SetRow(LearnerChevron, 3);
            contentGrid.Children.Add(LearnerChevron);

            // This button keeps the button's default padding and has no visibility binding, unlike
            // the assessor one.
            var learnerShowButton = CreateShowButton();
            learnerShowButton.SetBinding(Button.CommandProperty, "LearnerShowButtonCommand");
            Grid.SetRow(learnerShowButton, 3);
            contentGrid.Children.Add(learnerShowButton);

            // With no binding on the stack, only LearnerChevron's visibility, through the learner
            // grid, shows or hides the learner body.
            var learnerStack = new StackLayout();
            Grid.SetRow(learnerStack, 4);
            Grid.SetColumn(learnerStack, 1);
            Grid.SetRowSpan(learnerStack, 1);
            Grid.SetColumnSpan(learnerStack, 3);

            var learnerGrid = CreateFeedbackGrid();
            learnerGrid.SetBinding(IsVisibleProperty, new Binding("IsVisible", source: LearnerChevron));

            // Only IsVisible is bound here, not IsEnabled as on the assessor hint.
            var learnerHint = CreateHintLabel("Please leave feedback for your assessor about this plan.");
            learnerHint.SetBinding(IsVisibleProperty, "EnableLearnerFeedback", BindingMode.TwoWay);
            learnerGrid.Children.Add(learnerHint);

            var learnerEditorGrid = CreateEditorGrid();

            learnerFeedbackRichTextEditor = CreateEditor();
            learnerFeedbackRichTextEditor.StyleId = "learnerFeedbackRichTextEditor";
            // The learner editor is disabled, not hidden, while EnableLearnerFeedback is false.
            learnerFeedbackRichTextEditor.SetBinding(IsEnabledProperty, "EnableLearnerFeedback", BindingMode.TwoWay);
            learnerEditorGrid.Children.Add(learnerFeedbackRichTextEditor);

            learnerFeedbackTextToolbar = new RadRichTextEditorToolbar
            {
                StyleId = "learnerFeedbackTextToolbar",
                RichTextEditor = learnerFeedbackRichTextEditor,
                AutoGenerateItems = true
            };
            Grid.SetRow(learnerFeedbackTextToolbar, 1);
            // The learner toolbar hides and disables with EnableLearnerFeedback, as the assessor
            // toolbar does with its flag.
            learnerFeedbackTextToolbar.SetBinding(IsEnabledProperty, "EnableLearnerFeedback", BindingMode.TwoWay);
            learnerFeedbackTextToolbar.SetBinding(IsVisibleProperty, "EnableLearnerFeedback", BindingMode.TwoWay);
            learnerEditorGrid.Children.Add(learnerFeedbackTextToolbar);

            learnerGrid.Children.Add(learnerEditorGrid);
            learnerStack.Children.Add(learnerGrid);
            contentGrid.Children.Add(learnerStack);

            var learnerLine = CreateLine();
            // The learner divider in row 5 tracks ShowLearnerFeedback, the same source as
            // LearnerChevron.
            learnerLine.SetBinding(IsVisibleProperty, "ShowLearnerFeedback");
            Grid.SetRow(learnerLine, 5);
            contentGrid.Children.Add(learnerLine);

            return contentGrid;
        }

        /// <summary>
        /// The title spans columns 1 to 3 and sits beneath the show button placed over the same
        /// span. The font uses the platform's Large named size.
        /// </summary>
        private static Label CreateSectionTitle(string text)
        {
            var label = new Label
            {
                WidthRequest = 150,
                HeightRequest = 30,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                Text = text,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            Grid.SetColumn(label, 1);
            Grid.SetColumnSpan(label, 3);
            return label;
        }

        /// <summary>
        /// The chevron is 30 by 30, centred in column 3, which is 60 wide in the content grid.
        /// Callers set the row.
        /// </summary>
        private static SvgCachedImage CreateChevron(string fileName)
        {
            var image = new SvgCachedImage
            {
                Margin = new Thickness(0),
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Source = SvgResource(fileName)
            };
            Grid.SetColumn(image, 3);
            return image;
        }

        /// <summary>
        /// The button has a transparent background and fills columns 1 to 3, so it only adds a tap
        /// target over the title and chevron.
        /// </summary>
        private static Button CreateShowButton()
        {
            var button = new Button
            {
                Margin = new Thickness(0),
                HeightRequest = 30,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(button, 1);
            Grid.SetColumnSpan(button, 3);
            return button;
        }

        /// <summary>
        /// The columns are 0, Star, Star, 60 and 0, the content grid's columns 1 to 3 with
        /// zero-width margins. Placed in a stack spanning those three columns, it lines up with the
        /// outer layout. Rows are 0, Auto, Auto, Auto and 10; callers use row 1 for the hint and
        /// row 3 for the editor grid, and the last row leaves 10 of space under the editor.
        /// </summary>
        private static Grid CreateFeedbackGrid()
        {
            return new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(10) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(60) },
                    new ColumnDefinition { Width = new GridLength(0) }
                }
            };
        }

        /// <summary>
        /// The hint spans columns 1 to 4 of the feedback grid; column 4 is zero wide, so this
        /// covers the same width as columns 1 to 3. It word-wraps within that width.
        /// </summary>
        private static Label CreateHintLabel(string text)
        {
            var label = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                TextType = TextType.Text,
                Text = text
            };
            Grid.SetRow(label, 1);
            Grid.SetColumn(label, 1);
            Grid.SetColumnSpan(label, 4);
            return label;
        }

        /// <summary>
        /// Row 0 uses the default Star height for the editor and row 1 sizes to the toolbar. The
        /// grid is placed in row 3, spanning columns 1 to 3 of the feedback grid.
        /// </summary>
        private static Grid CreateEditorGrid()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(grid, 3);
            Grid.SetColumn(grid, 1);
            Grid.SetColumnSpan(grid, 3);
            return grid;
        }

        /// <summary>
        /// The editor requests 150 of height and sits in row 0 above its toolbar.
        /// </summary>
        private static RadRichTextEditor CreateEditor()
        {
            var editor = new RadRichTextEditor
            {
                HeightRequest = 150,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(editor, 0);
            return editor;
        }

        /// <summary>
        /// The divider is 5 high and stretched across columns 1 to 3, with AspectFill making the
        /// image fill that width.
        /// </summary>
        private static SvgCachedImage CreateLine()
        {
            var image = new SvgCachedImage
            {
                HeightRequest = 5,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Source = SvgResource("line.svg")
            };
            Grid.SetColumn(image, 1);
            Grid.SetColumnSpan(image, 3);
            return image;
        }

        /// <summary>
        /// Builds an embedded-resource URI for FFImageLoading, so fileName must match an SVG
        /// embedded under JalraTo.Resources.Svgs.new in the JalraTo assembly; a name that does not
        /// match gives an image that never loads instead of a build error.
        /// </summary>
        private static ImageSource SvgResource(string fileName)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(
                "resource://JalraTo.Resources.Svgs.new." + fileName + "?assembly=JalraTo");
        }
    }
}
