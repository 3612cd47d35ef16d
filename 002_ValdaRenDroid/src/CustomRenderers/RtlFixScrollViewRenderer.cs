using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValdaRen.Droid.CustomRenderers;


[assembly: ExportRenderer(typeof(Xamarin.Forms.ScrollView), typeof(RtlFixScrollViewRenderer))]
namespace ValdaRen.Droid.CustomRenderers
{
    /// <summary>
    /// Registered for every ScrollView. It keeps the native layout direction in step with the
    /// element's effective flow direction and corrects horizontal content placement in RTL.
    /// </summary>
    public class RtlFixScrollViewRenderer : ScrollViewRenderer
    {
        /// <summary>
        /// The last direction acted on in OnLayout. A difference from the current direction
        /// triggers the scroll jump.
        /// </summary>
        internal LayoutDirection currentDirection;
        public RtlFixScrollViewRenderer(Context context) : base(context)
        {
            //By default, used to check that the direction of the layout changed later in OnLayour
            currentDirection = LayoutDirection;
        }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);
            UpdateFlowDirection();

            // Handlers are swapped so only the current element drives flow-direction updates.
            if (e.OldElement != null) // Clear old element event
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;

            if (e.NewElement != null) // Add event handler for property changes
                e.NewElement.PropertyChanged += OnElementPropertyChanged;
        }

        private void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.FlowDirectionProperty.PropertyName)
            {
                UpdateFlowDirection();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        internal void UpdateFlowDirection()
        {
            IVisualElementController element = Element;
            if (element != null)
                LayoutDirection = element.EffectiveFlowDirection.IsLeftToRight() ? LayoutDirection.Ltr : LayoutDirection.Rtl;
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            var scrollView = Element as Xamarin.Forms.ScrollView;
            //Determines the current scroll direction of the ScrollView.
            if (scrollView != null)
            {
                // Assumes the first child is a HorizontalScrollView holding one container; the
                // casts throw otherwise.
                if (scrollView.Orientation == ScrollOrientation.Horizontal || scrollView.Orientation == ScrollOrientation.Both)
                {
                    //Determines the first child of the root ViewGroup of the PaltformRenderer of the ScrollView.
                    var horizontalScrollView = (HorizontalScrollView)GetChildAt(0);
                    var uiContainner = (ViewGroup)horizontalScrollView.GetChildAt(0);

                    //If the layout is RTL and the ScrollView changes direction to the child render by AKALayoutDirectionFixer fix its child render wrong postioning
                    if (LayoutDirection == LayoutDirection.Rtl && uiContainner.ChildCount == 1)
                    {
                        var uiChild = uiContainner.GetChildAt(0);

                        // The width is read before the container is re-laid out, so the child
                        // keeps the width it had.
                        var uiChildWidth = uiChild.Width;

                        // Container and child are both pinned at x = 0 with the child's size.
                        uiContainner.Layout(0, 0, uiChild.Width, uiChild.Height);

                        uiChild.Layout(0, 0, uiChildWidth, uiChild.Height);

                    }

                    //Checks whether the direction of the layout was changed.
                    if (LayoutDirection != currentDirection)
                    {
                        // Updates the current direction of the layout.                        
                        currentDirection = LayoutDirection;

                        // For a smooth transition to display content on the other side.    
                        //If the layout is RTL and the ScrollView changes direction will move to (Right) or move to (Left) when LayoutDirection is LTR 
                        horizontalScrollView.ScrollX = LayoutDirection == LayoutDirection.Ltr ? 0 : uiContainner.Right;
                    }
                }

            }

        }
    }
}
