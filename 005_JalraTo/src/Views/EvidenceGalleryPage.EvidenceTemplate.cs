/*
 * Builds in code the view for one evidence gallery cell. The view is a three-row, one-column grid
 * whose children bind by relative path to the item they display. LoadDataTemplate creates a new
 * grid on each call. FindResource resolves named styles and converters, first from the elements in
 * parentValues and then from the application. ResourceImage turns resource URIs into image sources
 * for the fixed badges. Several children share row 1, and later-added children draw on top, so the
 * order in which they are added decides what is visible and what receives touches.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using JalraTo.Behaviours;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
    public partial class EvidenceGalleryView : ContentPage
    {
        private sealed partial class EvidenceTemplateLoader
        {
            /// <summary>
            /// FindResource searches these in array order and uses the first element that holds the
            /// key. The array must be assigned before LoadDataTemplate runs, because a foreach over
            /// a null array throws.
            /// </summary>
            internal object[] parentValues;
            internal EvidenceGalleryView root;

            /// <summary>
            /// Returns a fresh grid on every call, so no views are shared between cells. The
            /// bindings stay unresolved until a binding context is assigned to the grid or one of
            /// its ancestors.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var ViewCellGrid = new Grid {RowSpacing = 0, ColumnSpacing = 0, Padding = new Thickness(5)};
                // The style is applied after the spacing and padding are set locally. Local values
                // outrank style setters, so the style cannot change those three. A missing key or
                // a non-Style value throws here.
                ViewCellGrid.Style = (Style)FindResource("ViewCellGrid");

                // Row 0 is a fixed 30-unit strip for the two badges. Row 1 sizes itself to the
                // 100x100 picture views plus their margins. Row 2 sizes itself to the description.
                ViewCellGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });

                ViewCellGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                ViewCellGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                ViewCellGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star
                });

                // This is the cell background. It spans all three rows and is added first, so
                // every other child draws over it.
                var boxView = new BoxView
                {
                    BackgroundColor = new Xamarin.Forms.Color(0.9725490212440491, 0.9725490212440491, 0.9725490212440491, 1.0)
                };
                boxView.SetValue(Xamarin.Forms.Grid.RowProperty, 0);
                boxView.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
                boxView.SetValue(Xamarin.Forms.Grid.RowSpanProperty, 3);
                boxView.SetValue(Xamarin.Forms.Grid.ColumnSpanProperty, 1);
                ViewCellGrid.Children.Add(boxView);

                // The frame covers the same span to draw a black border. Its transparent
                // background lets the box colour show through.
                var frame = new Frame
                {
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                    CornerRadius = 1,
                    BorderColor = Xamarin.Forms.Color.Black
                };
                frame.SetValue(Xamarin.Forms.Grid.RowProperty, 0);
                frame.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
                frame.SetValue(Xamarin.Forms.Grid.RowSpanProperty, 3);
                frame.SetValue(Xamarin.Forms.Grid.ColumnSpanProperty, 1);
                ViewCellGrid.Children.Add(frame);

                // This badge sits right-aligned in the 30-unit strip and shows only while
                // ShowOnline is true. Its image is fixed, not bound.
                var sourceCachedImage4 = new SvgCachedImage
                {
                    Margin = new Thickness(5, 0),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 25
                };
                sourceCachedImage4.SetValue(Xamarin.Forms.Grid.RowProperty, 0);
                sourceCachedImage4.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
                sourceCachedImage4.SetBinding(VisualElement.IsVisibleProperty, "ShowOnline");
                sourceCachedImage4.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.End);
                sourceCachedImage4.SetValue(Xamarin.Forms.VisualElement.BackgroundColorProperty,
                    Xamarin.Forms.Color.Transparent);
                sourceCachedImage4.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, ResourceImage("resource://JalraTo.Resources.Svgs.new.online.svg?assembly=JalraTo"));
                ViewCellGrid.Children.Add(sourceCachedImage4);

                // The availability tick sits at the top-left of row 0, opposite the online badge,
                // so both can show at once.
                var sourceCachedImage = new SvgCachedImage
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    BackgroundColor = Xamarin.Forms.Color.Transparent
                };
                sourceCachedImage.SetValue(Xamarin.Forms.Grid.RowProperty, 0);
                sourceCachedImage.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
                sourceCachedImage.SetBinding(VisualElement.IsVisibleProperty, "Available");
                sourceCachedImage.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, ResourceImage("resource://JalraTo.Resources.Svgs.new.tick_icon_button.svg?assembly=JalraTo"));
                ViewCellGrid.Children.Add(sourceCachedImage);

                // The icon and the photo below share row 1 and depend on ShowIcon and ShowPhoto to
                // show one at a time. If both are true, the photo is added later and covers the
                // icon.
                var icon = new SvgCachedImage
                {
                    Margin = new Thickness(5),
                    WidthRequest = 100,
                    HeightRequest = 100,
                    BackgroundColor = Xamarin.Forms.Color.Transparent
                };
                icon.SetValue(Xamarin.Forms.Grid.RowProperty, 1);
                icon.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
                icon.SetBinding(VisualElement.IsVisibleProperty, "ShowIcon");

                icon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "SvgImageSource");
                ViewCellGrid.Children.Add(icon);

                var image = new Image
                {
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                    Margin = new Thickness(5),
                    WidthRequest = 100,
                    HeightRequest = 100
                };
                image.SetValue(Xamarin.Forms.Grid.RowProperty, 1);
                image.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
                image.SetBinding(VisualElement.IsVisibleProperty, "ShowPhoto");

                image.SetBinding(Image.SourceProperty, "ImageSource");
                ViewCellGrid.Children.Add(image);

                // The label reserves 50 units and at most three lines, so long descriptions are
                // cut by MaxLines as well as by the converter.
                var label = new Label
                {
                    Margin = new Thickness(3),
                    FontSize = 12,
                    HeightRequest = 50,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                    HorizontalOptions = LayoutOptions.Center,
                    MaxLines = 3,
                };
                label.SetValue(Xamarin.Forms.Grid.RowProperty, 2);
                label.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
                // The dotted path reads Description from the item's Evidence property, and the
                // text passes through the converter found by key.
                label.SetBinding(Label.TextProperty, new Binding("Evidence.Description",
                    converter: (IValueConverter)FindResource("LabelMaxLengthConverter")));
                ViewCellGrid.Children.Add(label);

                // The check mark is added after the icon and the photo, so when Selected is true
                // it overlays whichever picture is showing.
                var imageSelected = new SvgCachedImage
                {
                    Margin = new Thickness(5),
                    WidthRequest = 100,
                    HeightRequest = 100,
                    BackgroundColor = Xamarin.Forms.Color.Transparent
                };
                imageSelected.SetValue(Xamarin.Forms.Grid.RowProperty, 1);
                imageSelected.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
                imageSelected.SetBinding(VisualElement.IsVisibleProperty, "Selected");
                imageSelected.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty,
                    ResourceImage("resource://JalraTo.Resources.Svgs.new.ic_check.svg?assembly=JalraTo"));
                ViewCellGrid.Children.Add(imageSelected);

                // The empty, transparent button is added last, so it is topmost in row 1 and takes
                // touches across the whole 100x100 picture area.
                var button = new Button
                {
                    Margin = new Thickness(5),
                    WidthRequest = 100,
                    HeightRequest = 100,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Text = ""
                };

                // Short and long presses run separate commands, both found by name on the binding
                // context. The "." path passes the whole context object as the command parameter.
                var longPressBehavior = new LongPressBehavior();
                longPressBehavior.SetBinding(LongPressBehavior.CommandProperty, "ShortPressCommand");
                longPressBehavior.SetBinding(LongPressBehavior.CommandLongProperty, "LongPressCommand");
                longPressBehavior.SetBinding(LongPressBehavior.CommandParameterProperty, ".");
                button.Behaviors.Add(longPressBehavior);

                button.SetValue(Xamarin.Forms.Grid.RowProperty, 1);
                button.SetValue(Xamarin.Forms.Grid.ColumnProperty, 0);
                ViewCellGrid.Children.Add(button);
                return ViewCellGrid;
            }

            /// <summary>
            /// Entries that are not VisualElements are skipped. If no element in parentValues holds
            /// the key, the application dictionary's indexer is used, and it throws when the key is
            /// absent there too.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                return Application.Current.Resources[key];
            }

            /// <summary>
            /// Parses a resource URI that names an embedded SVG and its assembly. It uses a new
            /// FFImageLoading converter on each call and returns the resulting image source for a
            /// fixed, unbound Source value.
            /// </summary>
            private static object ResourceImage(string source)
            {
                return new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source);
            }
        }
    }
}
