// Stand-in for Xam.Plugin.Media (Plugin.Media.CrossMedia): the device's camera and photo gallery.
// The device stand-in is given the image file the user would take or pick (PhotoPath); taking or
// picking returns it as a MediaFile, and null (the user cancelled) when none is given. The image is
// returned as it is: size and quality options are the device camera's part.
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        private static readonly MediaImplementation current = new MediaImplementation();

        public static MediaImplementation Current
        {
            get { return current; }
        }
    }

    public class MediaImplementation
    {
        /// <summary>
        /// The image file the next take or pick returns; null makes them return null.
        /// </summary>
        public string PhotoPath { get; set; }

        public bool IsCameraAvailable
        {
            get { return true; }
        }

        public bool IsTakePhotoSupported
        {
            get { return true; }
        }

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(PhotoPath == null ? null : new MediaFile(PhotoPath));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(PhotoPath == null ? null : new MediaFile(PhotoPath));
        }
    }
}
