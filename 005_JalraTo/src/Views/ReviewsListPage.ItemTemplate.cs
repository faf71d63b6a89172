/*
 * Builds, in code, the view for one row of the reviews list. It makes a Grid with a rounded Frame
 * border, caption and value labels bound to the row item's dates, learner name and location, a
 * chevron SVG, and a transparent LongPressButton laid over the chevron column. Labels bind to the
 * row's own BindingContext, while the button's commands bind to the BindingContext of the element
 * named by PageReferenceName, found through parentValues. Both lookup helpers read parentValues,
 * so it must be set before LoadDataTemplate runs.
 */
namespace JalraTo.Views
{
    using FFImageLoading.Svg.Forms;
    using JalraTo.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class ReviewsListView
    {
        private sealed partial class ReviewItemTemplate
        {
            /// <summary>
            /// Used as a Binding StringFormat with the value as argument 0: two-digit day,
            /// abbreviated month, comma, year, two spaces, then 12-hour hour and minute followed
            /// directly by the AM/PM designator; the backslash makes the colon literal in the
            /// custom format.
            /// </summary>
            private const string DateFormat = "{0:dd MMM, yyyy  hh\\:mmtt}";
            /// <summary>
            /// Looked up by FindReference; if no name scope in parentValues holds this name, the
            /// command bindings get a null source.
            /// </summary>
            private const string PageReferenceName = "ReviewsListViewPage";

            /// <summary>
            /// The template, the list, the page's grid and the page, searched in turn for resources
            /// and names.
            /// </summary>
            internal object[] parentValues;
            internal ReviewsListView root;

            /// <summary>
            /// Each call builds and returns a new Grid, so rows share no controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    MinimumHeightRequest = 170
                };
                // Each row gets its own empty name scope, separate from the page's.
                NameScope.SetNameScope(grid, new NameScope());
                // If the key is found nowhere, FindStaticResource returns null, the cast gives
                // null and the grid keeps no style.
                grid.Style = (Style)FindStaticResource("ViewCellGrid");

                // Seven rows: 10-unit padding at top and bottom around five 30-unit content rows
                // (1 to 5), so 10 + 5 × 30 + 10 = 170, matching MinimumHeightRequest.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

                // Six columns: 10-unit margins at both edges, an Auto column sized to the
                // captions, two star columns sharing the remaining width equally, and a 30-unit
                // column for the chevron and button.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var frame = new Frame
                {
                    Margin = new Thickness(5),
                    CornerRadius = 15f,
                    BorderColor = Color.Black,
                    HasShadow = false
                };
                // Spanning rows 0–5 and columns 0–5 leaves the last 10-unit row and column outside
                // the border; added first, so later children are drawn above it.
                Grid.SetRow(frame, 0);
                Grid.SetColumn(frame, 0);
                Grid.SetRowSpan(frame, 6);
                Grid.SetColumnSpan(frame, 6);
                grid.Children.Add(frame);

                var createdOnCaption = new Label { Text = "Created On:" };
                Grid.SetRow(createdOnCaption, 1);
                Grid.SetColumn(createdOnCaption, 1);
                Grid.SetColumnSpan(createdOnCaption, 1);
                grid.Children.Add(createdOnCaption);

                var createdOnLabel = new Label();
                Grid.SetRow(createdOnLabel, 1);
                Grid.SetColumn(createdOnLabel, 2);
                Grid.SetColumnSpan(createdOnLabel, 3);
                // The value spans columns 2 to 4, running into the chevron column.
                createdOnLabel.SetBinding(Label.TextProperty, new Binding("CreatedOn", stringFormat: DateFormat));
                grid.Children.Add(createdOnLabel);

                var scheduledForCaption = new Label { Text = "Scheduled For:", IsVisible = true };
                Grid.SetRow(scheduledForCaption, 2);
                Grid.SetColumn(scheduledForCaption, 1);
                Grid.SetColumnSpan(scheduledForCaption, 1);
                grid.Children.Add(scheduledForCaption);

                var scheduledForLabel = new Label();
                Grid.SetRow(scheduledForLabel, 2);
                Grid.SetColumn(scheduledForLabel, 2);
                Grid.SetColumnSpan(scheduledForLabel, 3);
                scheduledForLabel.SetBinding(Label.TextProperty, new Binding("ScheduledFor", stringFormat: DateFormat));
                scheduledForLabel.IsVisible = true;
                grid.Children.Add(scheduledForLabel);

                var startedOnCaption = new Label { Text = "Started On:", IsVisible = true };
                Grid.SetRow(startedOnCaption, 3);
                Grid.SetColumn(startedOnCaption, 1);
                Grid.SetColumnSpan(startedOnCaption, 1);
                grid.Children.Add(startedOnCaption);

                var startedOnLabel = new Label();
                Grid.SetRow(startedOnLabel, 3);
                Grid.SetColumn(startedOnLabel, 2);
                // Unlike the other two date values, this one spans only columns 2 and 3, stopping
                // short of the chevron column.
                Grid.SetColumnSpan(startedOnLabel, 2);
                startedOnLabel.SetBinding(Label.TextProperty, new Binding("StartedOn", stringFormat: DateFormat));
                startedOnLabel.IsVisible = true;
                grid.Children.Add(startedOnLabel);

                // Learner name and location have no caption and start in column 1, spanning
                // columns 1 to 3.
                var learnerNameLabel = new Label();
                Grid.SetRow(learnerNameLabel, 4);
                Grid.SetColumn(learnerNameLabel, 1);
                Grid.SetColumnSpan(learnerNameLabel, 3);
                learnerNameLabel.SetBinding(Label.TextProperty, new Binding("LearnerName"));
                grid.Children.Add(learnerNameLabel);

                var locationLabel = new Label();
                Grid.SetRow(locationLabel, 5);
                Grid.SetColumn(locationLabel, 1);
                Grid.SetColumnSpan(locationLabel, 3);
                locationLabel.SetBinding(Label.TextProperty, new Binding("Location"));
                grid.Children.Add(locationLabel);

                // The converter parses the resource URI into an ImageSource while the row is
                // built, naming the embedded SVG and the assembly that holds it.
                var chevronImage = new SvgCachedImage
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    BackgroundColor = Color.Transparent,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://JalraTo.Resources.Svgs.new.chevron_icon_right.svg?assembly=JalraTo"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(chevronImage, 1);
                Grid.SetRowSpan(chevronImage, 5);
                Grid.SetColumn(chevronImage, 4);
                grid.Children.Add(chevronImage);

                // Placed in the same cells as the chevron but added after it, so it is drawn on
                // top and takes the taps while its transparent background leaves the chevron
                // visible.
                var selectButton = new LongPressButton
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(selectButton, 1);
                Grid.SetRowSpan(selectButton, 5);
                Grid.SetColumn(selectButton, 4);
                // With the named page element as source, the path reads the page's view model
                // instead of the row item; FindReference runs once for each of the two command
                // bindings.
                selectButton.SetBinding(LongPressButton.LongPressCommandProperty, new Binding("BindingContext.LongPressButtonCommand", source: FindReference(PageReferenceName)));
                selectButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.SelectReviewButtonCommand", source: FindReference(PageReferenceName)));
                // "." binds the parameter to the row's whole BindingContext, so the command
                // receives the review item itself.
                selectButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(selectButton);

                return grid;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first VisualElement resource dictionary
            /// holding the key, so earlier entries shadow later ones; entries that are not
            /// VisualElements are skipped. Falls back to application resources, then null.
            /// </summary>
            private object FindStaticResource(string key)
            {
                foreach (var value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                    {
                        return resource;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationResource))
                {
                    return applicationResource;
                }

                return null;
            }

            /// <summary>
            /// Checks only the name scope attached directly to each BindableObject in parentValues,
            /// in order, returning the first match; returns null when no entry has a scope
            /// containing the name.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }

                return null;
            }
        }
    }
}
