/*
 * Builds the tablet lesson-list row as a ViewCell holding a one-row, four-column grid: a selection
 * bar, a status badge, a thumbnail with an optional play overlay, and two stacked text labels.
 * Every visual change is driven by bindings on the row's item (IsHighlightSelectedItem,
 * CompletionPercentage, CourseMenuItem, IconSource, Title), mostly through converters fetched by
 * key. FindLessonResource resolves those keys, first from this view's Resources and then from the
 * application's, and throws when neither has the key. Because the lookups run inside the template
 * factory, a missing key surfaces when a row is created, not when the template is built.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using ValdaRen.Helpers;
using ValdaRen.Resource;
using Xamarin.Forms;

namespace ValdaRen.View
{
    public partial class CourseContentTablet : BaseContentView, ITrackEventListener, IViewUpdateListener
    {
        private DataTemplate CreateLessonItemTemplate()
        {
            // The factory runs once per cell the list realises, so each row gets its own views,
            // bindings and event subscription; nothing here is shared between rows.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                // Every new cell is hooked to ViewCellBindingContextChanged, so that handler runs
                // each time a row is given a new item, including when recycled rows are rebound.
                cell.BindingContextChanged += ViewCellBindingContextChanged;

                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnSpacing = 10,
                    RowSpacing = 0,
                    HeightRequest = 80
                };
                // The row background follows IsHighlightSelectedItem through the converter keyed
                // highlightSelectedLessonItem, so it restyles itself whenever that flag changes on
                // the item.
                grid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsHighlightSelectedItem", BindingMode.Default, (IValueConverter)FindLessonResource("highlightSelectedLessonItem")));
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Column 0 is Auto and holds only the two 8-wide bars, so it ends up about 8 wide.
                // Columns 1 and 2 are fixed at 30 and 80 to match the badge and thumbnail sizes,
                // and column 3 takes the remaining width for text.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var unselectedBar = new BoxView
                {
                    WidthRequest = 8,
                    VerticalOptions = LayoutOptions.Fill,
                    Color = (Color)FindLessonResource("LessonListBackgroundColor")
                };
                Grid.SetRow(unselectedBar, 0);
                Grid.SetColumn(unselectedBar, 0);
                // The two bars share cell (0,0) and swap on the same flag. This one goes through
                // the converter keyed inverse, while the selected bar binds the flag directly.
                unselectedBar.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsHighlightSelectedItem", BindingMode.Default, (IValueConverter)FindLessonResource("inverse")));
                grid.Children.Add(unselectedBar);

                var selectedBar = new BoxView
                {
                    WidthRequest = 8,
                    VerticalOptions = LayoutOptions.Fill,
                    Color = (Color)FindLessonResource("SelectedItemBarColor")
                };
                Grid.SetRow(selectedBar, 0);
                Grid.SetColumn(selectedBar, 0);
                selectedBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHighlightSelectedItem"));
                grid.Children.Add(selectedBar);

                // The completed tick, the number background and the number label all sit in column
                // 1. CompletionPercentage picks between them: the tick uses
                // ShowLessonCompletedTick, and the other two share ShowLessonNumber so they appear
                // and vanish together.
                var completedIcon = new SvgCachedImage
                {
                    Source = "resource://ValdaRen.Images.lesson_completed_icon.svg",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    AutomationId = "LessonCompleted"
                };
                Grid.SetRow(completedIcon, 0);
                Grid.SetColumn(completedIcon, 1);
                completedIcon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("CompletionPercentage", BindingMode.Default, (IValueConverter)FindLessonResource("ShowLessonCompletedTick")));
                grid.Children.Add(completedIcon);

                var lessonNumberBackground = new SvgCachedImage
                {
                    Source = "resource://ValdaRen.Images.lesson_no_bg.svg",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30
                };
                Grid.SetRow(lessonNumberBackground, 0);
                Grid.SetColumn(lessonNumberBackground, 1);
                lessonNumberBackground.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("CompletionPercentage", BindingMode.Default, (IValueConverter)FindLessonResource("ShowLessonNumber")));
                grid.Children.Add(lessonNumberBackground);

                var lessonNumber = new Label
                {
                    TextColor = (Color)FindLessonResource("WhiteColor"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Path "." hands the whole item to LessonToString, and the fourth argument passes
                // CourseLessonsListView as the converter parameter. The label text can therefore
                // draw on the list as well as the item.
                lessonNumber.SetBinding(Label.TextProperty,
                    new Binding(".", BindingMode.Default, (IValueConverter)FindLessonResource("LessonToString"), CourseLessonsListView));
                Grid.SetRow(lessonNumber, 0);
                Grid.SetColumn(lessonNumber, 1);
                lessonNumber.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("CompletionPercentage", BindingMode.Default, (IValueConverter)FindLessonResource("ShowLessonNumber")));
                grid.Children.Add(lessonNumber);

                // The Frame with zero padding and a 4 corner radius gives the thumbnail its
                // rounded corners without insetting the image.
                var thumbnailFrame = new Frame
                {
                    CornerRadius = 4f,
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetRow(thumbnailFrame, 0);
                Grid.SetColumn(thumbnailFrame, 2);
                // DownsampleToViewSize decodes the image at roughly the 80×60 requested size
                // rather than full resolution. The SVG placeholder shows until IconSource has
                // loaded.
                var thumbnail = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    AutomationId = "LessonThumbAutomationID",
                    LoadingPlaceholder = "resource://ValdaRen.Images.lesson_fallback_Img.svg",
                    HeightRequest = 60,
                    WidthRequest = 80
                };
                // IconSource is converted by SvgImageSourceConverter before loading, so the bound
                // value need not already be an ImageSource.
                thumbnail.SetBinding(CachedImage.SourceProperty,
                    new Binding("IconSource", BindingMode.Default, (IValueConverter)FindLessonResource("SvgImageSourceConverter")));
                thumbnailFrame.Content = thumbnail;
                grid.Children.Add(thumbnailFrame);

                // The play overlay shares column 2 with the thumbnail and is added after it, so it
                // draws on top. Its visibility reads the nested path CourseMenuItem.LessonData,
                // which becomes null if CourseMenuItem is null.
                var playIconFrame = new Frame
                {
                    CornerRadius = 4f,
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetRow(playIconFrame, 0);
                Grid.SetColumn(playIconFrame, 2);
                playIconFrame.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("CourseMenuItem.LessonData", BindingMode.Default, (IValueConverter)FindLessonResource("showPlayIcon")));
                var playIcon = new SvgCachedImage
                {
                    Source = "resource://ValdaRen.Images.lesson_play_icon.svg",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 40,
                    WidthRequest = 60,
                    Margin = new Thickness(3, 0, 0, 0)
                };
                playIconFrame.Content = playIcon;
                grid.Children.Add(playIconFrame);

                // At HeightRequest 40 with a top margin of 10, the text block sits in the upper
                // part of the 80-high row rather than being centred.
                var textStack = new StackLayout
                {
                    HeightRequest = 40,
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 10, 10, 0),
                    Spacing = 2
                };
                Grid.SetRow(textStack, 0);
                Grid.SetColumn(textStack, 3);

                var lessonTypeLabel = new Label
                {
                    AutomationId = "LessonName",
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)FindLessonResource("WhiteColor"),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    BackgroundColor = (Color)FindLessonResource("QuizLabelBackgroundColor"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0)
                };
                // The header text is derived from the whole CourseMenuItem by
                // LessonTypeToHeaderString, not from a single property.
                lessonTypeLabel.SetBinding(Label.TextProperty,
                    new Binding("CourseMenuItem", BindingMode.Default, (IValueConverter)FindLessonResource("LessonTypeToHeaderString")));
                textStack.Children.Add(lessonTypeLabel);

                var lessonTitleLabel = new Label
                {
                    AutomationId = "LessonName",
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0)
                };
                lessonTitleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                // Font attributes and text colour both follow IsHighlightSelectedItem through
                // separate converters, so the title restyles along with the bar and background.
                lessonTitleLabel.SetBinding(Label.FontAttributesProperty,
                    new Binding("IsHighlightSelectedItem", BindingMode.Default, (IValueConverter)FindLessonResource("highlightSelectedLessonFont")));
                lessonTitleLabel.SetBinding(Label.TextColorProperty,
                    new Binding("IsHighlightSelectedItem", BindingMode.Default, (IValueConverter)FindLessonResource("highlightSelectedLesson")));
                textStack.Children.Add(lessonTitleLabel);

                grid.Children.Add(textStack);

                // The grid becomes the cell's only view, and the cell is what the list displays
                // and rebinds.
                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// Lookup order is local first, so a key defined in this view's Resources overrides an
        /// application-level key of the same name. For example, WhiteColor missing locally but
        /// present in the application dictionary returns the application value. Callers cast the
        /// returned object directly, so a value of the wrong type fails at the cast.
        /// </summary>
        private object FindLessonResource(string key)
        {
            object value;
            // Each dictionary is tested for null before use, so a view without local resources or
            // a missing Application.Current falls through to the next source instead of failing.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // Throwing here names the missing key, instead of letting callers unbox or cast a null
            // result with no hint of which key was missing.
            throw new KeyNotFoundException("Resource not found: " + key);
        }
    }
}
