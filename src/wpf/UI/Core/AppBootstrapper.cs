using System;
using System.IO;

namespace ObvoTia.wpf.UI.Core
{
    public static class AppBootstrapper
    {
        /// <summary>
        /// Creates the Playlists folder beside the program when missing.
        /// </summary>
        public static void CreatePlaylistsFolder()
        {
            // CreateDirectory leaves an existing folder untouched, so repeated calls change
            // nothing.
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + TextResolver.Decode("oS^FSVLKLc"));
        }
    }
}
