// Stand-in for Xam.Plugin.Media (Plugin.Media.Abstractions): the photo file a take or pick returns,
// and the options the app passes.
using System.IO;

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Full path of the image file.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// A new read stream over the image file.
        /// </summary>
        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }

    public enum PhotoSize
    {
        Full,
        /// <summary>A quarter of the full size.</summary>
        Small
    }

    public class StoreCameraMediaOptions
    {
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }
}
