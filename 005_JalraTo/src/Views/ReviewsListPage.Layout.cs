/*
 * Builds the reviews page's view tree in code: a three-row grid with a status menu on top, a
 * multi-select reviews list in the middle, floating action buttons at the bottom, and a sync
 * progress dialog over all three rows. The ReviewsListViewModel is set as BindingContext before
 * any control is made, and the controls bind to it by property path. The helpers build the
 * repeated pieces: menu buttons with colour triggers, icon-and-button action pairs, and embedded
 * SVG sources.
 */
using FFImageLoading.Svg.Forms;
using JalraTo.ButtonEventTriggers;
using JalraTo.Converter;
using JalraTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalraTo.Views
{
    public partial class ReviewsListView : ContentPage
    {
        private ReviewsListView ReviewsListViewPage;
        private Grid xShowAssessorMenu;
        private Button AssessorScheduled;
        private Button AssessorPending;
        private Button AssessorSyncReady;
        private Button LearnerPending;
        private Button LearnerSyncReady;
        private CollectionView ReviewsListCollectionView;
        private SvgCachedImage SyncSpinner;

        /// <summary>
        /// Both status menus sit in row 0, but only one shows at a time. The learner menu's
        /// visibility is bound through InvertBool to the assessor menu's IsVisible, so a false
        /// ShowAssessorMenu shows the two-button learner menu instead. The sync dialog is added
        /// last so it draws over the list and the action buttons.
        /// </summary>
        private void InitializeComponent()
        {
            ReviewsListViewPage = this;
            StyleId = "ReviewsListViewPage";
            // The cards' buttons find the page by this name (ReviewItemTemplate.FindReference).
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("ReviewsListViewPage", this);

            var invertBool = new BoolInvertorConverter();
            Resources = new ResourceDictionary { { "InvertBool", invertBool } };
            Title = "Reviews";
            Style = (Style)Application.Current.Resources["ContentPageGlobal"];
            BindingContext = new ReviewsListViewModel();

            var pageGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 70 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            // Assessor status menu
            xShowAssessorMenu = new Grid
            {
                StyleId = "xShowAssessorMenu",
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = 50 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(xShowAssessorMenu, 0);
            Grid.SetColumn(xShowAssessorMenu, 0);
            xShowAssessorMenu.SetBinding(VisualElement.IsVisibleProperty, "ShowAssessorMenu");

            AssessorScheduled = CreateMenuButton("AssessorScheduled", "Scheduled", 0, "ScheduledButtonCommand");
            xShowAssessorMenu.Children.Add(AssessorScheduled);
            AssessorPending = CreateMenuButton("AssessorPending", "Pending", 1, "PendingButtonCommand");
            xShowAssessorMenu.Children.Add(AssessorPending);
            AssessorSyncReady = CreateMenuButton("AssessorSyncReady", "Sync Ready", 2, "SyncReadyButtonCommand");
            xShowAssessorMenu.Children.Add(AssessorSyncReady);
            pageGrid.Children.Add(xShowAssessorMenu);

            // Learner status menu, shown when the assessor menu is hidden
            var learnerMenu = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = 50 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(learnerMenu, 0);
            Grid.SetColumn(learnerMenu, 0);
            learnerMenu.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsVisible", converter: invertBool, source: xShowAssessorMenu));

            LearnerPending = CreateMenuButton("LearnerPending", "Pending", 0, "PendingButtonCommand");
            learnerMenu.Children.Add(LearnerPending);
            LearnerSyncReady = CreateMenuButton("LearnerSyncReady", "Sync Ready", 1, "SyncReadyButtonCommand");
            learnerMenu.Children.Add(LearnerSyncReady);
            pageGrid.Children.Add(learnerMenu);

            // Reviews list
            ReviewsListCollectionView = new CollectionView
            {
                StyleId = "ReviewsListCollectionView",
                VerticalOptions = LayoutOptions.EndAndExpand,
                SelectionMode = SelectionMode.Multiple
            };
            Grid.SetRow(ReviewsListCollectionView, 1);
            Grid.SetColumn(ReviewsListCollectionView, 0);
            ReviewsListCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "ReviewsUI");
            ReviewsListCollectionView.SetBinding(SelectableItemsView.SelectedItemsProperty, "SelectedReviews", BindingMode.TwoWay);
            ReviewsListCollectionView.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "SelectionChangedCommand");
            ReviewsListCollectionView.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty, "SelectedReviews");

            var emptyView = new Grid
            {
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 20 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            var emptyImage = new SvgCachedImage
            {
                Source = SvgResource("new.empty_state_illustration.svg"),
                WidthRequest = 246,
                HeightRequest = 217,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(emptyImage, 1);
            Grid.SetColumn(emptyImage, 0);
            emptyView.Children.Add(emptyImage);
            ReviewsListCollectionView.EmptyView = emptyView;

            var itemTemplateLoader = new ReviewItemTemplate { root = this };
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { itemTemplate, ReviewsListCollectionView, pageGrid, this };
            ReviewsListCollectionView.ItemTemplate = itemTemplate;
            pageGrid.Children.Add(ReviewsListCollectionView);

            // Floating action buttons
            AddActionButton(pageGrid, "new.add_button.svg", "CreateReviewButtonCommand", "ShowCreateButton");
            AddActionButton(pageGrid, "new.delete_icon_button_blue.svg", "DeleteReviewButtonCommand", "ShowDeleteButton");
            AddActionButton(pageGrid, "new.sync_Icon_button.svg", "SyncButtonCommand", "ShowSyncButton");
            AddActionButton(pageGrid, "new.sync_all_icon_button.svg", "SyncAllButtonCommand", "ShowSyncAllButton");

            // Sync progress dialog
            var syncDialog = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(syncDialog, 0);
            Grid.SetColumn(syncDialog, 0);
            Grid.SetRowSpan(syncDialog, 3);
            syncDialog.SetBinding(VisualElement.IsVisibleProperty, "ShowSyncDialogue");

            var dialogGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 20 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 20 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 20 },
                    new ColumnDefinition { Width = 320 },
                    new ColumnDefinition { Width = 20 }
                }
            };

            var dialogFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                BorderColor = Color.Black,
                CornerRadius = 15
            };
            Grid.SetColumn(dialogFrame, 1);
            Grid.SetRow(dialogFrame, 1);
            dialogGrid.Children.Add(dialogFrame);

            var dialogBody = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(dialogBody, 1);
            Grid.SetRow(dialogBody, 1);

            var dialogContent = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 10 },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 120 },
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 10 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 20 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 20 }
                }
            };

            var syncMessage = new Label
            {
                Margin = new Thickness(10, 5),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "We are syncing your review(s), please wait"
            };
            Grid.SetRow(syncMessage, 1);
            Grid.SetColumn(syncMessage, 1);
            dialogContent.Children.Add(syncMessage);

            SyncSpinner = new SvgCachedImage
            {
                StyleId = "SyncSpinner",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100,
                HeightRequest = 100,
                Source = SvgResource("menu.sync_charcoal.svg")
            };
            Grid.SetRow(SyncSpinner, 2);
            Grid.SetColumn(SyncSpinner, 1);
            dialogContent.Children.Add(SyncSpinner);

            var progressLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                TextColor = Color.Black
            };
            Grid.SetRow(progressLabel, 3);
            Grid.SetColumn(progressLabel, 1);
            progressLabel.SetBinding(Label.TextProperty, "ProgressLabel");
            dialogContent.Children.Add(progressLabel);

            var progressBar = new ProgressBar
            {
                ProgressColor = Color.Black,
                WidthRequest = 200,
                HeightRequest = 50
            };
            Grid.SetRow(progressBar, 4);
            Grid.SetColumn(progressBar, 1);
            progressBar.SetBinding(ProgressBar.ProgressProperty, "ProgressValue");
            dialogContent.Children.Add(progressBar);

            dialogContent.Children.Add(new Button());

            dialogBody.Children.Add(dialogContent);
            dialogGrid.Children.Add(dialogBody);
            syncDialog.Children.Add(dialogGrid);
            pageGrid.Children.Add(syncDialog);

            Content = pageGrid;
        }

        /// <summary>
        /// The column must exist in the menu grid the button joins: 0–2 for the assessor menu and
        /// 0–1 for the learner menu.
        /// </summary>
        private static Button CreateMenuButton(string name, string text, int column, string commandPath)
        {
            var button = new Button
            {
                StyleId = name,
                Margin = new Thickness(5),
                Text = text,
                CornerRadius = 15,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(button, 0);
            Grid.SetColumn(button, column);
            button.SetBinding(Button.CommandProperty, commandPath);

            // Each event gets its own trigger, which hands its colour pair to
            // ReviewButtonTriggerAction. For example, Clicked passes a background of RGB 229, 234,
            // 251 with blue text.
            AddButtonTrigger(button, "Clicked", Color.FromRgb(229, 234, 251), Color.Blue);
            AddButtonTrigger(button, "Pressed", Color.White, Color.Transparent);
            AddButtonTrigger(button, "Released", Color.White, Color.Black);
            return button;
        }

        private static void AddButtonTrigger(Button button, string eventName, Color backgroundColor, Color textColor)
        {
            var trigger = new EventTrigger { Event = eventName };
            trigger.Actions.Add(new ReviewButtonTriggerAction
            {
                BackgroundColor = backgroundColor,
                TextColor = textColor
            });
            button.Triggers.Add(trigger);
        }

        /// <summary>
        /// All four action pairs share the bottom-right corner of row 2, so their visibility
        /// bindings decide which one shows. The button is added after the icon so it sits on top
        /// and takes the taps.
        /// </summary>
        private static void AddActionButton(Grid grid, string iconName, string commandPath, string visibilityPath)
        {
            var icon = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Source = SvgResource(iconName),
                HeightRequest = 70,
                WidthRequest = 70
            };
            Grid.SetRow(icon, 2);
            Grid.SetColumn(icon, 0);
            Grid.SetRowSpan(icon, 1);
            icon.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            grid.Children.Add(icon);

            var button = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                HeightRequest = 70,
                WidthRequest = 70
            };
            Grid.SetRow(button, 2);
            Grid.SetColumn(button, 0);
            Grid.SetRowSpan(button, 1);
            button.SetBinding(Button.CommandProperty, commandPath);
            button.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            grid.Children.Add(button);
        }

        /// <summary>
        /// Resolves an embedded SVG from the JalraTo assembly under Resources.Svgs. The name
        /// includes the subfolder, for example "new.add_button.svg".
        /// </summary>
        private static ImageSource SvgResource(string name)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(
                "resource://JalraTo.Resources.Svgs." + name + "?assembly=JalraTo");
        }
    }
}
