using ObvoTia.Core;

namespace ObvoTia.wpf.UI.Core
{
    /// <summary>
    /// The settings kept in AppConfig.ltc beside the program.
    /// </summary>
    public class ApplicationConfiguration
    {
        public string LastFolderAccessed { get; set; }
        public bool MusicManagerRandomMode { get; set; }
        public bool MusicManagerRepeatMode { get; set; }
        public UserLogin UserLogin { get; set; }
        /// <summary>
        /// The favourite slots 1-6 (0 unused); an empty slot holds a TrackInfo without Source.
        /// </summary>
        public TrackInfo[] FavoriteTracks { get; set; }

        public ApplicationConfiguration()
        {
            FavoriteTracks = new TrackInfo[7];
            for (int i = 0; i < FavoriteTracks.Length; i++)
            {
                FavoriteTracks[i] = new TrackInfo();
            }
        }
    }

    public class UserLogin
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
