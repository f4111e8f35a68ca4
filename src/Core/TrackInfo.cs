using System;
using System.IO;

namespace ObvoTia.Core
{
    /// <summary>
    /// A song or video of a play list; stored as XML with the play lists and settings.
    /// </summary>
    public class TrackInfo
    {
        /// <summary>
        /// File path or address of the track.
        /// </summary>
        public string Source { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public int TotalSeconds { get; set; }
        public int CurrentSecond { get; set; }
        /// <summary>
        /// Bit rate in kbps.
        /// </summary>
        public int Quality { get; set; }
        /// <summary>
        /// 0 song, 1 video.
        /// </summary>
        public int Type { get; set; }
        public int PlayCount { get; set; }

        /// <summary>
        /// The Folder.jpg beside a local file, else empty.
        /// </summary>
        public string GetAlbumArtUrl()
        {
            if (!File.Exists(Source))
            {
                return "";
            }
            string art = Path.Combine(Path.GetDirectoryName(Source), "Folder.jpg");
            return File.Exists(art) ? art : "";
        }

        /// <summary>
        /// Whether the title, artist or album contains text, in any case.
        /// </summary>
        internal bool Matches(string text)
        {
            return Contains(Title, text) || Contains(Artist, text) || Contains(Album, text);
        }

        private static bool Contains(string value, string text)
        {
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
