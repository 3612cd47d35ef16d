/*
 * Builds the tablet course page in code: a header, lesson details, a no-downloads message, a side
 * lesson list with a certificate footer, a loader and an error label, each placed and shown
 * through bindings.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using ValdaRen.Resource;
using ValdaRen.Helpers;
using ValdaRen.View.Converters;

namespace ValdaRen.View
{
    public partial class CourseContentTablet
    {
        private Grid parentLayout;
        private Image softBackButton;
        private Label courseTitle;
        private StackLayout CourseContentLayout;
        private StackLayout DownloadStackLayout;
        private Image NoDownloadsImage;
        private Frame SidePane;
        private ListView CourseLessonsListView;
        private StackLayout CertificateStack;
        private ActivityIndicator Loader;

        /// <summary>
        /// The one inverse converter shows the content, the side pane and the error label only
        /// while EmptyDownloadedCourseItems is false, the opposite of the no-downloads panel.
        /// </summary>
        private void InitializeComponent()
        {
            var inverse = new InverseBooleanConverter();
            var certificateImage = new CertificateImageConverter();

            Resources = new ResourceDictionary
            {
                { "inverse", inverse },
                { "ShowLessonCompletedTick", new ShowTickForCompletedLessons() },
                { "ShowLessonNumber", new ShowLessonNumberForIncompleteLessons() },
                { "LessonToString", new LessonIdToString() },
                { "LessonTypeToHeaderString", new LessonTypeToHeaderText() },
                { "showPlayIcon", new CheckLessonToShowPlayIconFromConverter() },
                { "CertificateImage", certificateImage },
                { "highlightSelectedLesson", new HighLightSelectedLesson() },
                { "highlightSelectedLessonItem", new HighLightSelectedLessonItem() },
                { "highlightSelectedLessonFont", new HighLightSelectedLessonFont() },
                { "SvgImageSourceConverter", new SvgImageSourceConverter() }
            };

            parentLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["TabletGridBgColor"],
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            parentLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            parentLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            parentLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });
            parentLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            parentLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            parentLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            parentLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Header with back button and course title
            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["OverlayBackgroundColor"],
                Padding = new Thickness(25, 0),
                Spacing = 15
            };
            Grid.SetRow(headerLayout, 0);
            Grid.SetColumn(headerLayout, 0);
            headerLayout.SetBinding(Grid.ColumnSpanProperty, "SideBarHeaderColumnSpan");

            softBackButton = new Image
            {
                WidthRequest = 60,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                Source = "navigationBackArrow.png"
            };
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += onTap;
            softBackButton.GestureRecognizers.Add(backTap);
            headerLayout.Children.Add(softBackButton);

            courseTitle = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["TabletLessonViewCourseHeadingColor"],
                LineBreakMode = LineBreakMode.TailTruncation
            };
            headerLayout.Children.Add(courseTitle);
            parentLayout.Children.Add(headerLayout);

            // Lesson details
            CourseContentLayout = new StackLayout { Spacing = 0 };
            // CourseContentModelTablet finds this layout by name, so it is registered in the
            // page's name scope.
            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("CourseContentLayout", CourseContentLayout);
            CourseContentLayout.SetBinding(Grid.RowProperty, "ContentViewRow");
            CourseContentLayout.SetBinding(Grid.RowSpanProperty, "ContentViewRowSpan");
            CourseContentLayout.SetBinding(Grid.ColumnProperty, "ContentViewColumn");
            CourseContentLayout.SetBinding(Grid.ColumnSpanProperty, "ContentViewColumnSpan");
            CourseContentLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("EmptyDownloadedCourseItems", converter: inverse));
            CourseContentLayout.Children.Add(new LessonDetailsView());
            parentLayout.Children.Add(CourseContentLayout);

            // Shown when there are no downloads
            DownloadStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            DownloadStackLayout.SetBinding(Grid.RowProperty, "NoDownloadStackRow");
            DownloadStackLayout.SetBinding(Grid.RowSpanProperty, "NoDownloadStackRowSpan");
            DownloadStackLayout.SetBinding(Grid.ColumnProperty, "NoDownloadStackColumn");
            DownloadStackLayout.SetBinding(Grid.ColumnSpanProperty, "NoDownloadStackColumnSpan");
            DownloadStackLayout.SetBinding(VisualElement.IsVisibleProperty, "EmptyDownloadedCourseItems");

            NoDownloadsImage = new Image
            {
                Source = "background_image_no_download.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 50, 0, 0)
            };
            NoDownloadsImage.SetBinding(VisualElement.IsVisibleProperty, "ErrorMessageVisible");
            DownloadStackLayout.Children.Add(NoDownloadsImage);

            var noDownloadsHeaderLabel = new Label
            {
                Text = (string)new TranslateExtension { Text = "NoDownloadsHeaderMessage" }.ProvideValue(null),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            noDownloadsHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, "ErrorMessageVisible");
            DownloadStackLayout.Children.Add(noDownloadsHeaderLabel);

            var noDownloadsMessageLabel = new Label
            {
                Text = (string)new TranslateExtension { Text = "NoDownloadLongMessage" }.ProvideValue(null),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 5, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 300,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            noDownloadsMessageLabel.SetBinding(VisualElement.IsVisibleProperty, "ErrorMessageVisible");
            DownloadStackLayout.Children.Add(noDownloadsMessageLabel);
            parentLayout.Children.Add(DownloadStackLayout);

            // Side pane with the lesson list
            SidePane = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["OverlayBackgroundColor"],
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0)
            };
            SidePane.SetBinding(Grid.RowProperty, "ListViewRow");
            SidePane.SetBinding(Grid.RowSpanProperty, "ListViewRowSpan");
            SidePane.SetBinding(Grid.ColumnProperty, "ListViewColumn");
            SidePane.SetBinding(Grid.ColumnSpanProperty, "ListViewColumnSpan");
            SidePane.SetBinding(VisualElement.IsVisibleProperty, new Binding("EmptyDownloadedCourseItems", converter: inverse));

            var sidePaneGrid = new Grid { RowSpacing = 0 };
            sidePaneGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5) });
            sidePaneGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var separator = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["TabletLessonListSeperatorColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(separator, 0);
            sidePaneGrid.Children.Add(separator);

            CourseLessonsListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                Margin = new Thickness(0),
                AutomationId = "LessonsList",
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = (Color)Application.Current.Resources["TabletLessonListSeperatorColor"],
                BackgroundColor = (Color)Application.Current.Resources["LessonListBackgroundColor"]
            };
            Grid.SetRow(CourseLessonsListView, 1);
            CourseLessonsListView.ItemSelected += CourseLessonsListView_ItemSelected;

            // Certificate footer
            CertificateStack = new StackLayout
            {
                HeightRequest = 80,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = (Color)Application.Current.Resources["WhiteColor"],
                FlowDirection = StringConstants.FlexDirection
            };
            CertificateStack.SetBinding(VisualElement.IsVisibleProperty, "CertificateAvailable");

            var certificateRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 5, 10, 5),
                Spacing = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["TabletGridBgColor"]
            };

            var certificateStatusImage = new SvgCachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                HeightRequest = 30,
                WidthRequest = 30
            };
            certificateStatusImage.SetBinding(CachedImage.SourceProperty, new Binding("CourseCompleted", converter: certificateImage));
            certificateRow.Children.Add(certificateStatusImage);

            var certificateIcon = new SvgCachedImage
            {
                Source = "resource://ValdaRen.Images.certificate_icon.svg",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                HeightRequest = 60,
                WidthRequest = 80
            };
            certificateRow.Children.Add(certificateIcon);

            var certificateLabel = new Label
            {
                Text = (string)new TranslateExtension { Text = "CertificateText" }.ProvideValue(null),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = (Color)Application.Current.Resources["LessonNameLabelColor"],
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0)
            };
            certificateRow.Children.Add(certificateLabel);
            CertificateStack.Children.Add(certificateRow);

            var certificateSeparator = new BoxView
            {
                HeightRequest = 1,
                Opacity = 0.5,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = (Color)Application.Current.Resources["ResultBoxViewColor"]
            };
            CertificateStack.Children.Add(certificateSeparator);

            CourseLessonsListView.Footer = CertificateStack;

            CourseLessonsListView.ItemTemplate = CreateLessonItemTemplate();

            sidePaneGrid.Children.Add(CourseLessonsListView);
            SidePane.Content = sidePaneGrid;
            parentLayout.Children.Add(SidePane);

            // Loading indicator
            Loader = new ActivityIndicator { Margin = new Thickness(12) };
            Loader.SetBinding(Grid.RowProperty, "ContentViewRow");
            Loader.SetBinding(Grid.RowSpanProperty, "ContentViewRowSpan");
            Loader.SetBinding(Grid.ColumnProperty, "ErrorMsgColumn");
            Loader.SetBinding(Grid.ColumnSpanProperty, "ErrorMsgColumnSpan");
            Loader.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            Loader.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            Loader.Style = (Style)Application.Current.Resources["activityIndicatorStyle"];
            parentLayout.Children.Add(Loader);

            // Error message
            var errorLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                AutomationId = "ExamQuizErrorMessageAutomationId",
                VerticalOptions = LayoutOptions.Center
            };
            errorLabel.SetBinding(Grid.RowProperty, "ContentViewRow");
            errorLabel.SetBinding(Grid.RowSpanProperty, "ContentViewRowSpan");
            errorLabel.SetBinding(Grid.ColumnProperty, "ErrorMsgColumn");
            errorLabel.SetBinding(Grid.ColumnSpanProperty, "ErrorMsgColumnSpan");
            errorLabel.SetBinding(Label.TextProperty, "ErrorMessage");
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("EmptyDownloadedCourseItems", converter: inverse));
            parentLayout.Children.Add(errorLabel);

            Content = parentLayout;
        }
    }
}
