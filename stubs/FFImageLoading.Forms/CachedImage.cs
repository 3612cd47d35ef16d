// Stand-in for Xamarin.FFImageLoading.Forms (FFImageLoading.Forms.CachedImage): an Image whose
// loading the platform's image loader does with placeholders, downsampling and transformations.
// Drawing and loading the image are the device renderer's part; here it is a Forms Image carrying
// those settings.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty DownsampleHeightProperty =
            BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty DownsampleUseDipUnitsProperty =
            BindableProperty.Create(nameof(DownsampleUseDipUnits), typeof(bool), typeof(CachedImage), false);

        /// <summary>
        /// Raised when the image cannot be loaded.
        /// </summary>
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        /// <summary>
        /// Shown while the image loads.
        /// </summary>
        public ImageSource LoadingPlaceholder
        {
            get { return (ImageSource)GetValue(LoadingPlaceholderProperty); }
            set { SetValue(LoadingPlaceholderProperty, value); }
        }

        /// <summary>
        /// Shown when the image cannot be loaded.
        /// </summary>
        public ImageSource ErrorPlaceholder
        {
            get { return (ImageSource)GetValue(ErrorPlaceholderProperty); }
            set { SetValue(ErrorPlaceholderProperty, value); }
        }

        /// <summary>
        /// Decode the image at the view's size instead of its own.
        /// </summary>
        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }

        public double DownsampleHeight
        {
            get { return (double)GetValue(DownsampleHeightProperty); }
            set { SetValue(DownsampleHeightProperty, value); }
        }

        /// <summary>
        /// DownsampleHeight is in device-independent units rather than pixels.
        /// </summary>
        public bool DownsampleUseDipUnits
        {
            get { return (bool)GetValue(DownsampleUseDipUnitsProperty); }
            set { SetValue(DownsampleUseDipUnitsProperty, value); }
        }

        /// <summary>
        /// Applied in order to the loaded image.
        /// </summary>
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }

    public static class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs
        {
        }
    }
}
