/*
 * Exercises PlaybackController's playlist handling with no player, passing null for its first two
 * constructor arguments. Each test builds a controller holding the five fixed lists, fills lists
 * with tracks or by scanning a folder, and checks adding, saving, loading, renaming, deleting and
 * searching. Files go to a temp folder made per test and removed by Dispose.
 */
using System;
using System.IO;
using System.Linq;
using ObvoTia.Core;
using ObvoTia.wpf.UI.Core;
using Xunit;

namespace ObvoTia.Tests
{
    /// <summary>
    /// The list side of PlaybackController, with its lists made as the window makes them.
    /// </summary>
    public class PlaybackControllerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own random folder; Dispose
        /// deletes it recursively with any playlist files written there.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static PlaybackController NewController()
        {
            var controller = new PlaybackController(null, null, new AppState());
            // Each fixed list is named after its type, so tests find lists by names such as Main
            // or Favorites.
            foreach (GridType type in new[] {GridType.History, GridType.Main, GridType.Search, GridType.Favorites, GridType.Popular})
            {
                controller.AddPlayList(type, "", type.ToString(), "#111111", "");
            }
            return controller;
        }

        private static TrackInfo Track(string source, string title, string artist = null, string album = null)
        {
            return new TrackInfo {Source = source, Title = title, Artist = artist, Album = album};
        }

        /// <summary>
        /// A two-second 8 kHz 16-bit mono WAV file, tagged when a title is given.
        /// </summary>
        private static void WriteWav(string path, string title, string artist, string album)
        {
            // Two seconds of 8000 samples at 2 bytes each: 2*8000*2 = 32000 bytes of silence.
            const int dataSize = 2*8000*2;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after this field: 36 bytes for WAVE, the fmt
                // chunk and the data header, plus the samples.
                writer.Write(36 + dataSize);
                writer.Write("WAVEfmt ".ToCharArray());
                // A 16-byte fmt chunk: format 1 (PCM), one channel, 8000 Hz, byte rate 16000,
                // block align 2, 16 bits per sample.
                writer.Write(16);
                writer.Write((short) 1);
                writer.Write((short) 1);
                writer.Write(8000);
                writer.Write(8000*2);
                writer.Write((short) 2);
                writer.Write((short) 16);
                writer.Write("data".ToCharArray());
                writer.Write(dataSize);
                writer.Write(new byte[dataSize]);
            }
            if (title != null)
            {
                // Tags are added with TagLib once the raw file exists, so an untagged file has no
                // title.
                using (TagLib.File file = TagLib.File.Create(path))
                {
                    file.Tag.Title = title;
                    file.Tag.Performers = new[] {artist};
                    file.Tag.Album = album;
                    file.Save();
                }
            }
        }

        [Fact]
        public void AddingAFolderFillsTheListOnShowWithItsTaggedFiles()
        {
            string music = Directory.CreateDirectory(Path.Combine(_folder, "music")).FullName;
            string sub = Directory.CreateDirectory(Path.Combine(music, "sub")).FullName;
            WriteWav(Path.Combine(music, "one.wav"), "First", "Ann", "Early");
            WriteWav(Path.Combine(sub, "untitled.wav"), null, null, null);
            File.WriteAllText(Path.Combine(music, "notes.txt"), "not music");
            PlaybackController controller = NewController();
            controller.ShowPlayList("Favorites");

            controller.AddFolder(null);
            Assert.Empty(controller.CurrentPlayList.Tracks);

            controller.AddFolder(music);
            // Adding the same folder twice still yields two tracks, since sources the list already
            // holds are skipped.
            controller.AddFolder(music);

            // Both WAV files are found, including the one in the subfolder, so the scan recurses,
            // and the text file is left out.
            Assert.Equal(2, controller.CurrentPlayList.Tracks.Count);
            TrackInfo first = controller.CurrentPlayList.Tracks.Single(t => t.Source == Path.Combine(music, "one.wav"));
            Assert.Equal("First", first.Title);
            Assert.Equal("Ann", first.Artist);
            Assert.Equal("Early", first.Album);
            // Two seconds matches 32000 data bytes at 16000 bytes per second; 128 matches 8000
            // samples per second at 16 bits, 128 kbit/s.
            Assert.Equal(2, first.TotalSeconds);
            Assert.Equal(128, first.Quality);
            Assert.Equal(0, first.Type);
            // With no title tag, the file name without its extension becomes the title.
            Assert.Equal("untitled", controller.CurrentPlayList.Tracks.Single(t => t.Source == Path.Combine(sub, "untitled.wav")).Title);
            // The scanned tracks went to the shown Favorites list, not to Main.
            Assert.Empty(controller.PlayLists.Single(p => p.Name == "Main").Tracks);
        }

        [Fact]
        public void AddingTracksToAListSkipsTheSourcesItHolds()
        {
            PlaybackController controller = NewController();
            controller.AddTracks("Favorites", new[] {Track("/a.mp3", "A")});

            // The repeated /a.mp3 is dropped and its first title kept, while /b.mp3 is appended
            // after it.
            controller.AddTracks("Favorites", new[] {Track("/a.mp3", "A again"), Track("/b.mp3", "B")});

            Assert.Equal(new[] {"A", "B"}, controller.PlayLists.Single(p => p.Name == "Favorites").Tracks.Select(t => t.Title));
        }

        [Fact]
        public void SavedListsComeBackByLoadPlayLists()
        {
            PlaybackController controller = NewController();
            controller.AddTracks("Main", new[] {Track("/a.mp3", "A", "Ann"), Track("/b.mp3", "B")});
            controller.AddPlayList(GridType.CustomPlayList, "", "Road", "", "");
            controller.AddTracks("Road", new[] {Track("/c.mp3", "C")});
            controller.AddTracks("Search", new[] {Track("/a.mp3", "A")});
            controller.AddPlayList(GridType.Friends, "bob@example.org", "bob@example.org", "", "");
            controller.AddTracks("bob@example.org", new[] {Track("/d.mp3", "D")});

            // A new controller loading from the same folder shows that the lists came back from
            // the saved files.
            controller.SavePlayLists(_folder);
            PlaybackController reopened = NewController();
            reopened.LoadPlayLists(_folder);

            Assert.Equal(new[] {"A", "B"}, reopened.PlayLists.Single(p => p.Name == "Main").Tracks.Select(t => t.Title));
            Assert.Equal("Ann", reopened.PlayLists.Single(p => p.Name == "Main").Tracks[0].Artist);
            Assert.Equal("Road", reopened.UserPlayLists.Single().Name);
            Assert.Equal("C", reopened.UserPlayLists.Single().Tracks.Single().Title);
            // The Search and friend lists are not restored, while Main and custom lists are.
            Assert.Empty(reopened.PlayLists.Single(p => p.Name == "Search").Tracks);
            Assert.DoesNotContain(reopened.PlayLists, p => p.Name == "bob@example.org");
        }

        [Fact]
        public void RenamingAndRemovingAPlaylistTakeItsFileAlong()
        {
            PlaybackController controller = NewController();
            controller.AddPlayList(GridType.CustomPlayList, "", "1", "", "");
            controller.AddTracks("1", new[] {Track("/c.mp3", "C")});
            controller.SavePlayLists(_folder);

            // Renaming after a save moves the saved list too, as the reopened controller finds it
            // under the new name with its track.
            controller.RenamePlayList(_folder, "1", "Road");
            PlaybackController reopened = NewController();
            reopened.LoadPlayLists(_folder);
            Assert.Equal("Road", controller.UserPlayLists.Single().Name);
            Assert.Equal("Road", reopened.UserPlayLists.Single().Name);
            Assert.Equal("C", reopened.UserPlayLists.Single().Tracks.Single().Title);

            // Deleting also removes the saved list, so a fresh load finds no custom list.
            controller.DeletePlayList(_folder, "Road");
            reopened = NewController();
            reopened.LoadPlayLists(_folder);
            Assert.Empty(controller.UserPlayLists);
            Assert.Empty(reopened.UserPlayLists);
        }

        [Fact]
        public void SearchFindsAllMusicAndHistoryByArtistOrAlbumInAnyCase()
        {
            PlaybackController controller = NewController();
            controller.AddTracks("Main", new[] {Track("/a.mp3", "Rain", "The Waves"), Track("/b.mp3", "Sun", "Ann", "Summer")});
            controller.AddTracks("History", new[] {Track("/a.mp3", "Rain", "The Waves"), Track("/c.mp3", "Wind", "Bo", "Storm Waves")});
            controller.AddTracks("Favorites", new[] {Track("/d.mp3", "Waves", "Cy")});
            var search = controller.PlayLists.Single(p => p.Name == "Search").Tracks;

            // A blank query leaves the search list empty.
            controller.Search(" ");
            Assert.Empty(search);

            controller.Search("waves");
            // Matches come from Main and History by artist or album in any case; /a.mp3, held by
            // both, appears once, and the Favorites track whose title alone holds the word is not
            // found.
            Assert.Equal(new[] {"/a.mp3", "/c.mp3"}, search.Select(t => t.Source));
        }
    }
}
