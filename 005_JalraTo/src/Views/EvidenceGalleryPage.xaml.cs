/*
 * Builds the evidence gallery page in code: a filter row, a three-column collection of evidence
 * items, floating action buttons, footer tab bars and an upload overlay, all bound to an
 * EvidenceGalleryViewModel created during construction and told each time the page appears.
 */
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalraTo.ViewModels;
using FFImageLoading.Forms;
using JalraTo.Services;
using FFImageLoading.Svg.Forms;
using Plugin.Media;

namespace JalraTo.Views
{
    public partial class EvidenceGalleryView : ContentPage
    {
		private EvidenceGalleryView EvidenceGallery;
		private CollectionView EvidenceCV;
		private Button filterPhotoButton;
		private Button filterVideoButton;
		private Button filterAudioButton;
		private Button filterAllButton;
		private SvgCachedImage SyncAllEvidenceSvg;
		private Button SyncAllEvidenceButton;
		private SvgCachedImage SyncEvidenceSvg;
		private Button SyncEvidenceButton;
		private SvgCachedImage AddEvidenceSvg;
		private Button AddEvidenceButton;
		private SvgCachedImage ClearEvidenceSvg;
		private Button ClearEvidenceButton;

		public EvidenceGalleryView()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			// The cast needs BindingContext to still be an EvidenceGalleryViewModel, as set in
			// InitializeComponent; any other type throws here.
			base.OnAppearing();
			((EvidenceGalleryViewModel)BindingContext).OnAppearing();
		}

		private void InitializeComponent()
		{
			var imageSourceConverter = new FFImageLoading.Forms.ImageSourceConverter();
			ImageSource Svg(string name) => (ImageSource)imageSourceConverter.ConvertFromInvariantString("resource://JalraTo.Resources.Svgs.new." + name + ".svg?assembly=JalraTo");

			EvidenceGallery = this;
			SetBinding(TitleProperty, new Binding("PageTitle"));
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					IconImageSource = "evidence_image_icon";
					break;
				case Device.iOS:
					IconImageSource = "evidence_image_icon.svg";
					break;
			}
			Style = (Style)Application.Current.Resources["ContentPageGlobal"];
			Resources.Add("LabelMaxLengthConverter", new JalraTo.Converter.LabelMaxLengthConverter());
			BindingContext = new EvidenceGalleryViewModel();

			var rootGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0) };
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = 0 });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = 80 });
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition());
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition());
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition());

			// Gallery with filter buttons and floating actions
			var contentGrid = new Grid();
			Grid.SetRow(contentGrid, 1);
			Grid.SetColumn(contentGrid, 0);
			Grid.SetColumnSpan(contentGrid, 3);
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = 0 });
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition());
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition());
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition());
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition());

			EvidenceCV = new CollectionView
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				SelectionMode = SelectionMode.None,
				BackgroundColor = Color.Transparent
			};
			Grid.SetRow(EvidenceCV, 2);
			Grid.SetColumn(EvidenceCV, 0);
			Grid.SetColumnSpan(EvidenceCV, 4);
			EvidenceCV.SetBinding(ItemsView.ItemsSourceProperty, new Binding("EvidencesUI"));
			EvidenceCV.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedEvidence", BindingMode.TwoWay));
			EvidenceCV.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, new Binding("EvidenceSelectedCommand"));
			EvidenceCV.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, new Binding("EvidencesUI"));

			var emptyViewGrid = new Grid { RowSpacing = 0, BackgroundColor = Color.Transparent };
			emptyViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			emptyViewGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
			emptyViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			emptyViewGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			var emptyStateImage = new SvgCachedImage
			{
				Source = Svg("empty_state_illustration"),
				WidthRequest = 246,
				HeightRequest = 217,
				HorizontalOptions = LayoutOptions.Center,
				BackgroundColor = Color.Transparent
			};
			Grid.SetRow(emptyStateImage, 0);
			Grid.SetColumn(emptyStateImage, 0);
			emptyViewGrid.Children.Add(emptyStateImage);
			var noFilesImage = new SvgCachedImage
			{
				Source = Svg("no_files_yet_text"),
				WidthRequest = 283,
				HeightRequest = 41,
				HorizontalOptions = LayoutOptions.Center,
				BackgroundColor = Color.Transparent
			};
			Grid.SetRow(noFilesImage, 2);
			Grid.SetColumn(noFilesImage, 0);
			emptyViewGrid.Children.Add(noFilesImage);
			EvidenceCV.EmptyView = emptyViewGrid;

			EvidenceCV.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 3 };

			var itemTemplate = new DataTemplate();
			var templateLoader = new EvidenceTemplateLoader();
			templateLoader.parentValues = new object[] { itemTemplate, EvidenceCV, contentGrid, rootGrid, this };
			templateLoader.root = this;
			((Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
			EvidenceCV.ItemTemplate = itemTemplate;
			contentGrid.Children.Add(EvidenceCV);

			Button CreateFilterButton(int column, string text, string textColourPath, string commandPath)
			{
				var button = new Button
				{
					Margin = new Thickness(0),
					Text = text,
					TextTransform = TextTransform.None,
					FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Button)),
					BackgroundColor = Color.Transparent,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				Grid.SetRow(button, 1);
				Grid.SetColumn(button, column);
				button.SetBinding(Button.TextColorProperty, new Binding(textColourPath));
				button.SetBinding(Button.CommandProperty, new Binding(commandPath));
				contentGrid.Children.Add(button);
				return button;
			}

			filterPhotoButton = CreateFilterButton(0, "Photos", "TextColourPhoto", "PhotoButtonCommand");
			filterVideoButton = CreateFilterButton(1, "Videos", "TextColourVideo", "VideoButtonCommand");
			filterAudioButton = CreateFilterButton(2, "Audio", "TextColourAudio", "AudioButtonCommand");
			filterAllButton = CreateFilterButton(3, "All", "TextColourAll", "FileButtonCommand");

			var actionButtonsGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End
			};
			Grid.SetRow(actionButtonsGrid, 2);
			Grid.SetColumn(actionButtonsGrid, 3);
			Grid.SetRowSpan(actionButtonsGrid, 1);
			Grid.SetColumnSpan(actionButtonsGrid, 1);
			actionButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = 70 });
			actionButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = 70 });
			actionButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = 70 });
			actionButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });

			SvgCachedImage CreateActionImage(int row, string imageName, string visiblePath)
			{
				var image = new SvgCachedImage
				{
					Source = Svg(imageName),
					HeightRequest = 70,
					WidthRequest = 70,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand,
					BackgroundColor = Color.Transparent
				};
				Grid.SetRow(image, row);
				Grid.SetColumn(image, 0);
				image.SetBinding(IsVisibleProperty, new Binding(visiblePath));
				actionButtonsGrid.Children.Add(image);
				return image;
			}

			Button CreateActionButton(int row, string commandPath, string visiblePath)
			{
				var button = new Button
				{
					BackgroundColor = Color.Transparent,
					BorderColor = Color.Transparent,
					HeightRequest = 70,
					WidthRequest = 70,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				Grid.SetRow(button, row);
				Grid.SetColumn(button, 0);
				button.SetBinding(Button.CommandProperty, new Binding(commandPath));
				button.SetBinding(IsVisibleProperty, new Binding(visiblePath));
				actionButtonsGrid.Children.Add(button);
				return button;
			}

			SyncAllEvidenceSvg = CreateActionImage(0, "sync_all_icon_button", "SyncAllVisible");
			SyncAllEvidenceButton = CreateActionButton(0, "SyncAllEvidenceButtonCommand", "SyncAllVisible");
			SyncEvidenceSvg = CreateActionImage(1, "sync_Icon_button", "SyncVisible");
			SyncEvidenceButton = CreateActionButton(1, "SyncAllEvidenceButtonCommand", "SyncVisible");
			AddEvidenceSvg = CreateActionImage(2, "add_button", "AddVisible");
			AddEvidenceButton = CreateActionButton(2, "AddEvidenceButtonCommand", "AddVisible");
			ClearEvidenceSvg = CreateActionImage(2, "cancel_button_icon", "ClearSelectedVisible");
			ClearEvidenceButton = CreateActionButton(2, "ClearSelectedButtonCommand", "ClearSelectedVisible");

			contentGrid.Children.Add(actionButtonsGrid);
			rootGrid.Children.Add(contentGrid);

			// Footer and role-specific tab bars
			var footerFrame = new Frame { HasShadow = false, BackgroundColor = Color.White };
			Grid.SetRow(footerFrame, 2);
			Grid.SetColumn(footerFrame, 0);
			Grid.SetColumnSpan(footerFrame, 3);
			rootGrid.Children.Add(footerFrame);

			Grid CreateTabBar(string visiblePath, int columnCount, int iconColumn)
			{
				var tabBar = new Grid { RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0) };
				Grid.SetRow(tabBar, 2);
				Grid.SetColumn(tabBar, 0);
				Grid.SetColumnSpan(tabBar, 3);
				tabBar.SetBinding(IsVisibleProperty, new Binding(visiblePath));
				tabBar.RowDefinitions.Add(new RowDefinition { Height = 80 });
				for (int i = 0; i < columnCount; i++)
				{
					tabBar.ColumnDefinitions.Add(new ColumnDefinition());
				}
				var evidenceIcon = new SvgCachedImage
				{
					WidthRequest = 80,
					HeightRequest = 80,
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Source = Svg("evidence_icon_blue")
				};
				Grid.SetRow(evidenceIcon, 0);
				Grid.SetColumn(evidenceIcon, iconColumn);
				tabBar.Children.Add(evidenceIcon);
				return tabBar;
			}

			rootGrid.Children.Add(CreateTabBar("AssessorTabBar", 3, 2));
			rootGrid.Children.Add(CreateTabBar("LearnerTabBar", 2, 1));

			// Upload progress overlay
			var uploadingGrid = new Grid
			{
				BackgroundColor = Color.White,
				Opacity = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(uploadingGrid, 0);
			Grid.SetColumn(uploadingGrid, 0);
			Grid.SetRowSpan(uploadingGrid, 3);
			Grid.SetColumnSpan(uploadingGrid, 3);
			uploadingGrid.SetBinding(IsVisibleProperty, new Binding("Busy"));
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = 5 });
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = 80 });
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = 56 });
			uploadingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			uploadingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			uploadingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			uploadingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var uploadingLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Text = "Uploading",
				FontAttributes = FontAttributes.Bold
			};
			Grid.SetRow(uploadingLabel, 1);
			Grid.SetColumn(uploadingLabel, 0);
			Grid.SetRowSpan(uploadingLabel, 1);
			Grid.SetColumnSpan(uploadingLabel, 3);
			uploadingGrid.Children.Add(uploadingLabel);

			var evidenceLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Text = "Evidence"
			};
			Grid.SetRow(evidenceLabel, 3);
			Grid.SetColumn(evidenceLabel, 0);
			Grid.SetRowSpan(evidenceLabel, 1);
			Grid.SetColumnSpan(evidenceLabel, 3);
			uploadingGrid.Children.Add(evidenceLabel);

			var progressLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				TextColor = Color.Blue,
				FontAttributes = FontAttributes.Bold,
				FontSize = 58
			};
			Grid.SetRow(progressLabel, 5);
			Grid.SetColumn(progressLabel, 0);
			Grid.SetRowSpan(progressLabel, 1);
			Grid.SetColumnSpan(progressLabel, 3);
			progressLabel.SetBinding(Label.TextProperty, new Binding("ProgressString"));
			uploadingGrid.Children.Add(progressLabel);

			var progressBar = new ProgressBar
			{
				Margin = new Thickness(20, 0),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				ScaleY = 3,
				WidthRequest = 280,
				IsVisible = true,
				HeightRequest = 30,
				ProgressColor = Color.Blue
			};
			Grid.SetRow(progressBar, 7);
			Grid.SetColumn(progressBar, 0);
			Grid.SetRowSpan(progressBar, 1);
			Grid.SetColumnSpan(progressBar, 3);
			progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("Progress"));
			uploadingGrid.Children.Add(progressBar);

			var cancelUploadImage = new SvgCachedImage
			{
				WidthRequest = 56,
				HeightRequest = 56,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.Transparent,
				Source = Svg("cancel_button_icon")
			};
			Grid.SetRow(cancelUploadImage, 9);
			Grid.SetColumn(cancelUploadImage, 1);
			Grid.SetRowSpan(cancelUploadImage, 1);
			Grid.SetColumnSpan(cancelUploadImage, 1);
			uploadingGrid.Children.Add(cancelUploadImage);

			var cancelUploadButton = new Button
			{
				WidthRequest = 64,
				HeightRequest = 64,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(cancelUploadButton, 9);
			Grid.SetColumn(cancelUploadButton, 1);
			Grid.SetRowSpan(cancelUploadButton, 1);
			Grid.SetColumnSpan(cancelUploadButton, 1);
			cancelUploadButton.SetBinding(Button.CommandProperty, new Binding("CancelUploadButtonCommand"));
			uploadingGrid.Children.Add(cancelUploadButton);

			rootGrid.Children.Add(uploadingGrid);

			Content = rootGrid;
		}
	}
}
