/*
 * Builds, in code, one row for a learner: a checkbox, the learner's name and three status icons.
 * Each control binds to a property of the row's binding context, so the row changes as those
 * values change. The three icons share one column and are told apart only by which visibility flag
 * is true. The grid's style is looked up on the page first, then on the application.
 */
using FFImageLoading.Svg.Forms;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalraTo.Views
{
	public partial class AssessorLearnersSyncView : ContentPage
	{
		/// <summary>
		/// Embedded SVG resource URIs, turned into image sources by the FFImageLoading converter in
		/// CreateStatusImage.
		/// </summary>
		private const string SyncIcon = "resource://JalraTo.Resources.Svgs.menu.sync_charcoal.svg?assembly=JalraTo";
		private const string SuccessIcon = "resource://JalraTo.Resources.Svgs.new.tick_icon_button.svg?assembly=JalraTo";
		private const string FailedIcon = "resource://JalraTo.Resources.Svgs.new.failed_icon.svg?assembly=JalraTo";

		private Grid CreateLearnerSyncCell()
		{
			var grid = new Grid
			{
				RowSpacing = 10,
				ColumnSpacing = 0,
				HeightRequest = 50,
				Style = FindStyle("ViewCellGrid")
			};

			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

			// Seven columns: 10-wide gutters around a 50-wide checkbox column (1), a star column
			// (3) for the name and a 50-wide icon column (5); at 360 wide, column 3 gets 360 - 140
			// = 220.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

			var checkBox = new CheckBox
			{
				WidthRequest = 50,
				HeightRequest = 50
			};
			Grid.SetRow(checkBox, 0);
			Grid.SetColumn(checkBox, 1);
			checkBox.SetAppThemeColor(CheckBox.ColorProperty, Color.Blue, Color.Blue);
			// Two-way, so ticking the box writes back to the context's CheckBox property.
			checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("CheckBox", BindingMode.TwoWay));
			checkBox.SetBinding(VisualElement.IsEnabledProperty, new Binding("Enabled"));
			grid.Children.Add(checkBox);

			var nameLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(nameLabel, 0);
			Grid.SetColumn(nameLabel, 3);
			nameLabel.SetBinding(Label.TextProperty, new Binding("DisplayName", BindingMode.TwoWay));
			nameLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.Black);
			grid.Children.Add(nameLabel);

			// Shown while SyncStarted is true; the spin comes from the bound SyncRotation value
			// changing.
			var syncImage = CreateStatusImage(SyncIcon, 25);
			syncImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("SyncStarted", BindingMode.TwoWay));
			syncImage.SetBinding(VisualElement.RotationProperty, new Binding("SyncRotation", BindingMode.TwoWay));
			grid.Children.Add(syncImage);

			// Success and failed icons sit in the same cell as the sync icon, so if several flags
			// are true they overlap, with later children drawn on top.
			var successImage = CreateStatusImage(SuccessIcon, 30);
			successImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("SyncSuccessful", BindingMode.TwoWay));
			grid.Children.Add(successImage);

			var failedImage = CreateStatusImage(FailedIcon, 25);
			failedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("SyncFailed", BindingMode.TwoWay));
			grid.Children.Add(failedImage);

			return grid;
		}

		/// <summary>
		/// Width stays 30 for every icon; only height differs (25 or 30).
		/// </summary>
		private static SvgCachedImage CreateStatusImage(string source, double height)
		{
			var image = new SvgCachedImage
			{
				WidthRequest = 30,
				HeightRequest = height,
				Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(source),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(image, 0);
			Grid.SetColumn(image, 5);
			return image;
		}

		private Style FindStyle(string key)
		{
			// Returns null if the key is missing or the value isn't a Style.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value as Style;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return value as Style;
			return null;
		}
	}
}
