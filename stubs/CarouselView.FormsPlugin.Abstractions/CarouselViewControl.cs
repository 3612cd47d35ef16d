// Stand-in for CarouselView.FormsPlugin (CarouselView.FormsPlugin.Abstractions.CarouselViewControl):
// a paged view of its items, one page per item. It is Xamarin.Forms' own CarouselView (ItemsSource,
// ItemTemplate, Position, CurrentItem, PositionChanged) with the plug-in's layout and page-indicator
// settings; drawing the indicator is the device renderer's part.
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation
    {
        Horizontal,
        Vertical
    }

    public class CarouselViewControl : Xamarin.Forms.CarouselView
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(CarouselViewOrientation), typeof(CarouselViewControl), CarouselViewOrientation.Horizontal,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).UpdateItemsLayout());

        public static readonly BindableProperty InterPageSpacingProperty =
            BindableProperty.Create(nameof(InterPageSpacing), typeof(int), typeof(CarouselViewControl), 0,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).UpdateItemsLayout());

        public static readonly BindableProperty ShowIndicatorsProperty =
            BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);

        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty =
            BindableProperty.Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Color.Default);

        /// <summary>
        /// The direction the pages follow each other in.
        /// </summary>
        public CarouselViewOrientation Orientation
        {
            get { return (CarouselViewOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// The space between two pages.
        /// </summary>
        public int InterPageSpacing
        {
            get { return (int)GetValue(InterPageSpacingProperty); }
            set { SetValue(InterPageSpacingProperty, value); }
        }

        /// <summary>
        /// Whether the page dots are shown.
        /// </summary>
        public bool ShowIndicators
        {
            get { return (bool)GetValue(ShowIndicatorsProperty); }
            set { SetValue(ShowIndicatorsProperty, value); }
        }

        /// <summary>
        /// The colour of the current page's dot.
        /// </summary>
        public Color CurrentPageIndicatorTintColor
        {
            get { return (Color)GetValue(CurrentPageIndicatorTintColorProperty); }
            set { SetValue(CurrentPageIndicatorTintColorProperty, value); }
        }

        private void UpdateItemsLayout()
        {
            ItemsLayout = new LinearItemsLayout(Orientation == CarouselViewOrientation.Horizontal ? ItemsLayoutOrientation.Horizontal : ItemsLayoutOrientation.Vertical)
            {
                ItemSpacing = InterPageSpacing,
                SnapPointsType = SnapPointsType.MandatorySingle,
                SnapPointsAlignment = SnapPointsAlignment.Center
            };
        }
    }
}
