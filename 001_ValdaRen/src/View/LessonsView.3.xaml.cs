/*
 * Builds the lesson list page for one stage and sends taps on its rows to the lesson, track or
 * quiz pages. Each time the page appears, OnAppearing shows either the unlocked controls or the
 * locked-stage controls, reloads the lesson list through the view model and, when a settings flag
 * allows, scrolls back to the last viewed lesson. Each tap handler stores the tapped Module in
 * TappedItem and calls a base-class hook before navigating, and stops early when a VPN connection
 * is needed or when the locked-stage check handles the tap. LoadDataTemplate builds the row layout
 * in code: a five-column grid with a highlight strip, a status icon, a thumbnail, the title text
 * and a download mark.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using ValdaRen.Helpers;
using ValdaRen.ViewModel;
using ValdaRen.CustomExceptions;
using ValdaRen.Model;
using System.Collections.Generic;
using System.Linq;
using Plugin.Settings;
using Xamarin.Forms.Xaml;
using HtmlLabel;
using ValdaRen.Resource;

namespace ValdaRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(Module), "Module")]
    [QueryProperty(nameof(Stage), "Stage")]

    public partial class LessonsView : BaseContentView, ITrackEventListener, IViewUpdateListener
    {
        /// <summary>
        /// View model created in the constructor and kept as the page's BindingContext, so the XAML
        /// bindings and the code here use the same instance.
        /// </summary>
        LessonsViewModel viewModel;
        Module lastViewedLesson;
        TrackEvent trackEvent;
        /// <summary>
        /// Accordion found near the last tapped row; set only when a tap comes with an element to
        /// search from.
        /// </summary>
        AccordionView lastView;

        public LessonsView()
        {
            InitializeComponent();
            viewModel = new LessonsViewModel(this);
            BindingContext = viewModel;
        }

        /// <summary>
        /// Runs on every appearance, and the order matters: the header and stage-specific controls
        /// are set first, then the lesson list is requested, and any scroll to the last lesson is
        /// awaited last.
        /// </summary>
        protected override async void OnAppearing()
        {
            IsTabletTapped = false;
            // A missing key reads as true, so this branch runs unless the setting was stored as
            // false. Removing the key means the next appearance reads the default true again.
            if (CrossSettings.Current.GetValueOrDefault(nameof(ApplicationConstants.CurrentLessonsViewAppeared), true))
            {
                CrossSettings.Current.Remove(nameof(ApplicationConstants.CurrentLessonsViewAppeared));
                this.trackEvent = new TrackEvent(new UserTrackHistorySQLiteModel() { ViewName = nameof(LessonsView) });
            }
            // Read before the stage handlers run, because the unlocked handler needs it to bind
            // the Continue button and scroll to that row.
            var lastViewedLesson = viewModel.GetLastViewedLesson();
            this.TrySetModuleNameInAppHeader(Module);
            IsAppHeaderStatusBarVisible = true;

            // Stage must already be set here. Any value other than UnLocked goes to the locked
            // handler, which decides for itself whether to show the lock overlay.
            if (Stage.ModuleLockOptions == ModuleLockOptions.UnLocked)
            {
                // Not awaited because the handler is async void, so the code below can run while
                // its scroll is still pending.
                this.HandleNavigatedWhenStageIsUnlockedAsync(lastViewedLesson);
            }
            else
            {
                this.HandleNavigatedWhenStageIsLockedAsync();
            }
            base.OnAppearing();
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            if (!tcs.Task.IsCompleted)
            {
                viewModel.GetStageLessonList();
            }

            // Same settings pattern as above: the key is removed once it has been read, and a
            // missing key counts as true.
            if (CrossSettings.Current.GetValueOrDefault(ApplicationConstants.ScrollToLastViewedLesson, true))
            {
                CrossSettings.Current.Remove(ApplicationConstants.ScrollToLastViewedLesson);
                // The pattern match is needed because GetLessonIndex may return a negative value
                // when the lesson is not in the list, and the scroll must then be skipped.
                if (lastViewedLesson != null && viewModel.GetLessonIndex(lastViewedLesson) is int index && index >= 0)
                {
                    // Waits one long fade before scrolling, so the scroll starts once the page's
                    // fade-in animation is over.
                    await Task.Delay(AnimationConstants.LongFadeAnimationTime);
                    await listView.ScrolTo(index);
                }
            }
        }

        /// <summary>
        /// Returns true so that the platform does not handle the back press as well. The pop is
        /// started but not awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _ = Navigation.PopAsync();
            return true;
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is Module module)
            {
                // Passes no element, so lastView stays as it was for selections made through the
                // list.
                this.NavigateToLessonContentViewAsync(module);
            }
        }

        public void OnLessonClicked(object sender, EventArgs e)
        {
            if (sender is Frame frame && frame.BindingContext is Module module)
            {
                // The element two levels above the tapped frame is passed as the starting point
                // for finding that row's AccordionView by name.
                this.NavigateToLessonContentViewAsync(module, frame.Parent.Parent);
            }
        }

        public void TrackCommandTapped(object sender, EventArgs args)
        {
            if (sender is TapGestureRecognizer tapGestureRecognizer)
            {
                _ = this.NavigateToTrackViewAsync(tapGestureRecognizer);
            }
        }

        public void OnIndicationLabelClicked(object sender, EventArgs args)
        {
            if (sender is HtmlLabel.HtmlLabel htmlLabel)
            {
                _ = this.NavigateToQuizViewAsync(htmlLabel.BindingContext as Module);
            }
        }

        /// <summary>
        /// async void because it is called straight from event handlers. TappedItem is set before
        /// OnLessonItemClicked so that the base-class hook can see which module was tapped.
        /// </summary>
        public async void NavigateToLessonContentViewAsync(Module module, Element viewToFindAccordion = null)
        {
            TappedItem = module;
            if (viewToFindAccordion != null)
            {
                // FindByName looks the name up in the element's name scope and yields null when
                // there is no match, which leaves lastView null.
                lastView = viewToFindAccordion.FindByName<AccordionView>(nameof(AccordionView));
            }
            OnLessonItemClicked();
            if (ShouldRequestVPNConnection) { return; }
            // Returns true when it has dealt with a tap on a locked stage. Navigation is then
            // skipped.
            if (TryHandleLessonAvailabilityForLockedStageLessonAsync())
            {
                return;
            }

            await this.NavigateByNavigationParameters(new NavigationParameters()
            {
                {NavigationConstants.Module, module}
            });
        }

        /// <summary>
        /// Sends the module's Track rather than the module itself as the navigation parameter, and
        /// runs the same VPN and locked-stage checks as a lesson tap.
        /// </summary>
        async Task NavigateToTrackViewAsync(TapGestureRecognizer tapGestureRecognizer)
        {
            if (tapGestureRecognizer?.BindingContext is Module module)
            {
                TappedItem = module;
                OnLessonTrackNameClicked();
                if (ShouldRequestVPNConnection) { return; }
                // Built before the locked-stage check, so it is discarded if that check handles
                // the tap.
                var navigationParameters = new NavigationParameters()
                {
                    {NavigationConstants.Track, module?.Track},
                };
                if (TryHandleLessonAvailabilityForLockedStageLessonAsync())
                {
                    return;
                }
                await this.NavigateByNavigationParameters(navigationParameters);
            }
        }
        /// <summary>
        /// Unlike the lesson and track paths, a quiz tap skips the locked-stage check and only
        /// honours the VPN check.
        /// </summary>
        async Task NavigateToQuizViewAsync(Module module)
        {
            if (module != null)
            {
                TappedItem = module;
                OnQuizModuleClicked();
                if (ShouldRequestVPNConnection) { return; }
                await this.NavigateByNavigationParameters(new NavigationParameters()
                {
                    { NavigationConstants.Module, module}
                });
            }
        }

        /// <summary>
        /// Shows the Continue button and binds it to the last viewed lesson when there is one. When
        /// lastViewedLesson is null, only the visibility changes at the end take effect.
        /// </summary>
        async void HandleNavigatedWhenStageIsUnlockedAsync(Module lastViewedLesson)
        {
            if (lastViewedLesson != null)
            {
                btnContinue.IsVisible = true;
                var indentifier = lastViewedLesson.Identifier;
                // Checks that some lesson group holds a lesson with the same Identifier before
                // scrolling, so the scroll never targets a lesson that is not in the list.
                var collections = (viewModel.StageLessonCollections.FirstOrDefault(sl => sl.Any(lesson => lesson.Identifier == indentifier)));
                if (collections != null)
                {
                    await listView.ScrolTo(lastViewedLesson);

                    // Binds the Continue button to the instance in the list's ItemsSource rather
                    // than to the stored module, matching by Identifier, so the button carries the
                    // same object the rows show.
                    var currentViewLesson = (listView.ItemsSource as List<Module>).Where(module => module.Identifier == lastViewedLesson.Identifier)
                       .FirstOrDefault();
                    btnContinue.BindingContext = currentViewLesson;
                }
            }

            // When there was a last lesson, these lines run only after the scroll has been
            // awaited. Either way they leave Continue visible, and hide Pause, Resume and the lock
            // overlay.
            btnPauseLesson.IsVisible = false;
            btnContinue.IsVisible = true;
            btnResume.IsVisible = false;
            lockedPage.IsVisible = false;
        }

        /// <summary>
        /// Handles every stage that is not UnLocked. The lock overlay and its progress ring appear
        /// only for Locked, and any other lock value keeps the Pause and Resume buttons with no
        /// overlay.
        /// </summary>
        async void HandleNavigatedWhenStageIsLockedAsync()
        {
            btnPauseLesson.IsVisible = true;
            btnContinue.IsVisible = false;
            btnResume.IsVisible = true;

            if (Stage.ModuleLockOptions == ModuleLockOptions.Locked)
            {
                lockedPage.IsVisible = true;
                progressRing.IsVisible = true;
                progressRing.Progress = Stage.PercentageComplete;
                // The cast to int truncates, so a PercentageComplete of 67.8 shows as "67%" while
                // the ring gets the full 67.8.
                lblPercentageComplete.Text = $"{(int)Stage.PercentageComplete}%";
            }
            else
            {
                lockedPage.IsVisible = false;
            }
        }

        /// <summary>
        /// Returns a template whose factory builds one ViewCell per item. All paths below resolve
        /// on the row's binding context, and nameof supplies only the member name. Each converter
        /// is looked up by key in the application resources when a cell is created, and the
        /// ResourceDictionary indexer throws KeyNotFoundException if a key is missing.
        /// </summary>
        public DataTemplate LoadDataTemplate()
        {
            var groupDataTemplate = new DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.Margin = new Thickness(0, 0, 0, 0);
                grid.ColumnSpacing = 10;
                grid.RowSpacing = 0;
                grid.IsClippedToBounds = true;
                grid.HeightRequest = 80;
                // The grid is one accessibility element: its name comes from the Title and its
                // help text comes from IsLockedItem through the LockedHelpText converter.
                grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                Binding lockVerbose = new Binding { Path = nameof(Module.Title) };
                Binding isLockedhelp = new Binding { Path = nameof(Module.IsLockedItem), Converter = (IValueConverter)App.Current.Resources["LockedHelpText"] };
                grid.SetBinding(AutomationProperties.NameProperty, lockVerbose);
                grid.SetBinding(AutomationProperties.HelpTextProperty, isLockedhelp);
                // The path is the name IsHighlightSelectedItem, read from the row item, so the
                // item type must expose a property with that name.
                Binding highLightSelectedLesson = new Binding { Path = nameof(BaseViewModel.IsHighlightSelectedItem), Converter = (IValueConverter)App.Current.Resources["highLightSelectedLessonItem"] };
                grid.SetBinding(Grid.BackgroundColorProperty, highLightSelectedLesson);

                // Define 5 columns and 1 row
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Column 0 holds the 6-wide side strips, column 1 the 30-wide status icons, column
                // 2 the 80-wide thumbnail, column 3 takes the remaining width for text, and column
                // 4 sizes to the download mark.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); //local download icon 

                var detectColorChange = new BoxView()
                {
                    Color = (Color)Application.Current.Resources["LessonListBackgroundColor"],
                    WidthRequest = 6,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Fill
                };
                // Bound to the same flag as VerticalIndicator below, but through the inverse
                // resource converter. The plain strip and the header-coloured strip share cell
                // 0,0, so at most one of them is meant to show.
                var inverse = new Binding { Path = nameof(BaseViewModel.IsHighlightSelectedItem), Converter = (IValueConverter)Application.Current.Resources["inverse"] };
                detectColorChange.SetBinding(BoxView.IsVisibleProperty, inverse);
                grid.Children.Add(detectColorChange, 0, 0);

                var VerticalIndicator = new BoxView
                {
                    WidthRequest = 6,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Fill,
                    Color = ColorConstants.AppHeaderColor,
                };
                VerticalIndicator.SetBinding(BoxView.IsVisibleProperty, new Binding { Path = nameof(BaseViewModel.IsHighlightSelectedItem) });
                grid.Children.Add(VerticalIndicator, 0, 0);

                // Column 1 stacks four status elements in the same cell: the completed tick, the
                // lock, the plain lesson image and the lesson label. The bindings below decide
                // which ones are visible for each row.
                var ic_LessonCompleted = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    Source = "resource://ValdaRen.Images.lesson_completed_icon.svg",
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30,
                };
                // Both conditions must hold for the trigger to fire: the ShowLessonCompletedTick
                // converter must give True for CompletionPercentage, and IsLockedItem must be
                // False.
                var trigger1 = new Binding { Path = nameof(Module.CompletionPercentage), Converter = (IValueConverter)Application.Current.Resources["ShowLessonCompletedTick"] };
                var const1 = new BindingCondition { Binding = trigger1, Value = "True" };
                var const2 = new BindingCondition { Binding = new Binding { Path = nameof(Module.IsLockedItem) }, Value = "False" };
                var trig1 = new MultiTrigger(typeof(FFImageLoading.Svg.Forms.SvgCachedImage));
                trig1.Conditions.Add(const1);
                trig1.Conditions.Add(const2);
                trig1.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                ic_LessonCompleted.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                ic_LessonCompleted.SetValue(AutomationProperties.HelpTextProperty, "LessonCompleted");
                ic_LessonCompleted.SetValue(VisualElement.AutomationIdProperty, "LessonCompleted");
                // Hidden by default, so the tick shows only while the MultiTrigger's conditions
                // are met.
                ic_LessonCompleted.IsVisible = false;
                ic_LessonCompleted.Triggers.Add(trig1);
                grid.Children.Add(ic_LessonCompleted, 1, 0);

                var lockedImage = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    Source = "resource://ValdaRen.Images.lock.svg",
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30,
                };
                // The lock icon follows IsLockedItem directly, so locked rows show it whatever
                // their completion state.
                lockedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = nameof(Module.IsLockedItem) });
                grid.Children.Add(lockedImage, 1, 0);
                var ic_LessonNoBackground = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    Source = "resource://ValdaRen.Images.lesson_no_bg.svg",
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    IsVisible = false,
                };
                // Opposite of the tick's trigger: the image shows for rows that are unlocked and
                // not marked complete.
                var trigger2 = new Binding { Path = nameof(Module.CompletionPercentage), Converter = (IValueConverter)Application.Current.Resources["ShowLessonCompletedTick"] };
                var cons1 = new BindingCondition { Binding = trigger2, Value = "False" };
                var cons2 = new BindingCondition { Binding = new Binding { Path = nameof(Module.IsLockedItem) }, Value = "False" };
                var trig2 = new MultiTrigger(typeof(FFImageLoading.Svg.Forms.SvgCachedImage));
                trig2.Conditions.Add(cons1);
                trig2.Conditions.Add(cons2);
                trig2.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                ic_LessonNoBackground.Triggers.Add(trig2);
                grid.Children.Add(ic_LessonNoBackground, 1, 0);

                var LessonTypeToString = Application.Current.Resources["LessonToString"] as IValueConverter;
                // Binds to the whole item with listView as the converter parameter, so the
                // LessonToString converter receives both the row and the list.
                var lessonTypeToString = new Binding { Path = ".", Converter = LessonTypeToString, ConverterParameter = listView };
                Label lbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["WhiteColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                lbl.SetBinding(Label.TextProperty, lessonTypeToString);
                var ShowLessonNumber = Application.Current.Resources["ShowLessonNumber"] as IValueConverter;
                var showNumber = new Binding { Path = nameof(Module.CompletionPercentage), Converter = (IValueConverter)ShowLessonNumber };
                // The label joins the accessibility tree according to the ShowLessonNumber
                // converter applied to CompletionPercentage, separately from its visibility.
                lbl.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, showNumber);
                var lessonTransationBinding = new Binding { Path = ".", Converter = LessonTypeToString, ConverterParameter = listView };
                lbl.SetBinding(AutomationProperties.HelpTextProperty, lessonTransationBinding);
                lbl.IsVisible = false;
                // Same conditions as the plain lesson image. The label is added to the grid after
                // that image, so it is drawn on top of it in the same cell.
                var trigger = new Binding { Path = nameof(Module.CompletionPercentage), Converter = (IValueConverter)Application.Current.Resources["ShowLessonCompletedTick"] };
                var constraint1 = new BindingCondition { Binding = trigger, Value = "False" };
                var constraint2 = new BindingCondition { Binding = new Binding { Path = nameof(Module.IsLockedItem) }, Value = "False" };
                var trig = new MultiTrigger(typeof(Label));
                trig.Conditions.Add(constraint1);
                trig.Conditions.Add(constraint2);
                trig.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                lbl.Triggers.Add(trig);

                grid.Children.Add(lbl, 1, 0);

                var rowView = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    WidthRequest = 80,
                    Margin = new Thickness(0),
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true
                };
                var svgImageSourceConverter = Application.Current.Resources["SvgImageSourceConverter"] as IValueConverter;
                // ThumbUrl is converted by SvgImageSourceConverter. The placeholder below shows
                // until the thumbnail has loaded.
                Binding bindingThumbnailUrl = new Binding { Path = "ThumbUrl", Converter = svgImageSourceConverter };
                var imageOpacity = Application.Current.Resources["ImageOpacity"] as IValueConverter;
                // Locked rows get their thumbnail opacity from the ImageOpacity converter applied
                // to IsLockedItem.
                var imageopacity = new Binding { Path = nameof(Module.IsLockedItem), Converter = imageOpacity };
                rowView.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, bindingThumbnailUrl);
                rowView.LoadingPlaceholder = "resource://ValdaRen.Images.lesson_fallback_Img.svg";
                rowView.HeightRequest = 60;
                rowView.SetBinding(VisualElement.OpacityProperty, imageopacity);
                // The Frame clips the thumbnail to 4-unit rounded corners.
                var lockedView = new Frame
                {
                    CornerRadius = (int)(4),
                    Padding = 0,
                    Content = rowView,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                };

                grid.Children.Add(lockedView, 2, 0);

                // Placed in the same cell as the thumbnail and added after it, so the play icon
                // overlays the image. Its visibility comes from LessonData through the
                // showPlayIcon converter.
                var playIconFrame = new Frame
                {
                    CornerRadius = (int)(4),
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };
                var ShowPlayIcon = Application.Current.Resources["showPlayIcon"] as IValueConverter;
                var showplayIcon = new Binding { Path = "LessonData", Converter = ShowPlayIcon };
                playIconFrame.SetBinding(VisualElement.IsVisibleProperty, showplayIcon);
                var playIcon = new FFImageLoading.Svg.Forms.SvgCachedImage()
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
                grid.Children.Add(playIconFrame, 2, 0);

                StackLayout indicationLayout = new StackLayout
                {
                    Spacing = 2,
                    Orientation = StackOrientation.Vertical, // <- stack vertically
                    HeightRequest = 60,
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // The header label shows a quiz indication for the item. Its text, visibility and
                // accessibility are all derived from the whole item through converters.
                var LessonTypeToHeaderString = (IValueConverter)App.Current.Resources["LessonTypeToHeaderString"];
                var headerText = new Binding { Path = ".", Converter = LessonTypeToHeaderString };

                var lessonQuizHeader = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = (Color)Application.Current.Resources["WhiteColor"],
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // nameof yields only QuizSelectionColor, so this colour is read from the row item
                // and not from a Stage object.
                var backGraphBinding = new Binding { Path = nameof(Stage.QuizSelectionColor) };
                lessonQuizHeader.SetBinding(Label.BackgroundColorProperty, backGraphBinding);
                lessonQuizHeader.SetBinding(Label.TextProperty, headerText);
                var showQuizBinding = (IValueConverter)App.Current.Resources["ShowQuizIndicationLabel"];
                var isVisbleBinding = new Binding { Path = ".", Converter = showQuizBinding };
                lessonQuizHeader.SetBinding(Label.IsVisibleProperty, isVisbleBinding);

                // Uses the same converter as the visibility binding, so the header is exposed to
                // accessibility only when it is shown.
                var isAccessibleBinding = new Binding { Path = ".", Converter = showQuizBinding };
                lessonQuizHeader.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, isAccessibleBinding);
                lessonQuizHeader.LineBreakMode = LineBreakMode.TailTruncation;
                lessonQuizHeader.Margin = new Thickness(0);

                indicationLayout.Children.Add(lessonQuizHeader);

                var lessonTitle = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                lessonTitle.SetBinding(Label.TextProperty, new Binding { Path = nameof(Module.Title) });
                lessonTitle.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                // Font attributes and text colour both follow IsHighlightSelectedItem, so the
                // selected row's title changes style together with the side strip and background.
                var highLightSelectedItemFont = new Binding { Path = nameof(BaseViewModel.IsHighlightSelectedItem), Converter = (IValueConverter)App.Current.Resources["highLightSelectedLessonFont"] };
                lessonTitle.SetBinding(Label.FontAttributesProperty, highLightSelectedItemFont);
                var converter = (IValueConverter)App.Current.Resources["highLightSelectedLesson"];
                var titleColorBinding = new Binding { Path = nameof(BaseViewModel.IsHighlightSelectedItem), Converter = converter };
                lessonTitle.SetBinding(Label.TextColorProperty, titleColorBinding);
                lessonTitle.HorizontalOptions = LayoutOptions.StartAndExpand;
                // A fixed height of 35 with word wrap limits how much of a long title fits under
                // the header.
                lessonTitle.HeightRequest = 35;
                lessonTitle.LineBreakMode = LineBreakMode.WordWrap;
                lessonTitle.Margin = new Thickness(0);
                indicationLayout.Children.Add(lessonTitle);
                grid.Children.Add(indicationLayout, 3, 0);

                var tickToDonwloadedVideo = new FFImageLoading.Svg.Forms.SvgCachedImage()
                {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Margin = new Thickness(0, 0, 20, 0),
                    Aspect = Aspect.AspectFit,
                    Source = "resource://ValdaRen.Images.downloaded_lesson.svg",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Yellow
                };
                // Visibility and accessibility use two bindings through the same
                // showLocalLessonIndicator converter on LessonData, so the mark is exposed only
                // when it is shown.
                var showLocalLessonIndicatorConverter = Application.Current.Resources["showLocalLessonIndicator"] as IValueConverter;
                var showLocalLessonIndicator = new Binding { Path = "LessonData", Converter = showLocalLessonIndicatorConverter };
                tickToDonwloadedVideo.SetBinding(VisualElement.IsVisibleProperty, showLocalLessonIndicator);

                var showLocalLessonIndicatorConverterAccessible = Application.Current.Resources["showLocalLessonIndicator"] as IValueConverter;
                var showLocalLessonIndicatorAccessible = new Binding { Path = "LessonData", Converter = showLocalLessonIndicatorConverterAccessible };
                tickToDonwloadedVideo.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, showLocalLessonIndicatorAccessible);
                // The localized Downloaded text is resolved once, when each cell is built, and set
                // as a fixed help text value.
                var downloadedString = new TranslateExtension { Text = nameof(AppResource.Downloaded) };
                tickToDonwloadedVideo.SetValue(AutomationProperties.HelpTextProperty, downloadedString.ProvideValue(null));
                grid.Children.Add(tickToDonwloadedVideo, 4, 0);

                var viewCell = new ViewCell { View = grid };
                // Each cell subscribes its own handler, which runs whenever that cell's binding
                // context changes, including when a cell is reused for another item.
                viewCell.BindingContextChanged += ViewCellBindingContextChanged;
                return viewCell;
            });
            return groupDataTemplate;
        }
    }
}
