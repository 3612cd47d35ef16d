using Newtonsoft.Json;

namespace ValdaRen.Model
{
    /// <summary>
    /// A text track (captions or subtitles) of a video lesson, as the server and the video player
    /// name its fields.
    /// </summary>
    public class TextTrack
    {
        [JsonProperty("kind")]
        public string Kind { get; set; }

        /// <summary>
        /// The track file's URL; a local file URI once downloaded.
        /// </summary>
        [JsonProperty("src")]
        public string Src { get; set; }

        [JsonProperty("srclang")]
        public string Srclang { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }
    }
}
