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
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static PlaybackController NewController()
        {
            var controller = new PlaybackController(null, null, new AppState());
            foreach (GridType type in new[] {GridType.History, GridType.Main, GridType.Search, GridType.Favorites, GridType.Popular})
            {
                controller.tl(type, "", type.ToString(), "#111111", "");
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
            const int dataSize = 2*8000*2;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + dataSize);
                writer.Write("WAVEfmt ".ToCharArray());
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
            controller.tm("Favorites");

            controller.uc(null);
            Assert.Empty(controller.bY.Tracks);

            controller.uc(music);
            controller.uc(music);

            Assert.Equal(2, controller.bY.Tracks.Count);
            TrackInfo first = controller.bY.Tracks.Single(t => t.Source == Path.Combine(music, "one.wav"));
            Assert.Equal("First", first.Title);
            Assert.Equal("Ann", first.Artist);
            Assert.Equal("Early", first.Album);
            Assert.Equal(2, first.TotalSeconds);
            Assert.Equal(128, first.Quality);
            Assert.Equal(0, first.Type);
            Assert.Equal("untitled", controller.bY.Tracks.Single(t => t.Source == Path.Combine(sub, "untitled.wav")).Title);
            Assert.Empty(controller.pr.Single(p => p.Name == "Main").Tracks);
        }

        [Fact]
        public void AddingTracksToAListSkipsTheSourcesItHolds()
        {
            PlaybackController controller = NewController();
            controller.tx("Favorites", new[] {Track("/a.mp3", "A")});

            controller.tx("Favorites", new[] {Track("/a.mp3", "A again"), Track("/b.mp3", "B")});

            Assert.Equal(new[] {"A", "B"}, controller.pr.Single(p => p.Name == "Favorites").Tracks.Select(t => t.Title));
        }

        [Fact]
        public void ListsWrittenByUdComeBackByUg()
        {
            PlaybackController controller = NewController();
            controller.tx("Main", new[] {Track("/a.mp3", "A", "Ann"), Track("/b.mp3", "B")});
            controller.tl(GridType.CustomPlayList, "", "Road", "", "");
            controller.tx("Road", new[] {Track("/c.mp3", "C")});
            controller.tx("Search", new[] {Track("/a.mp3", "A")});
            controller.tl(GridType.Friends, "bob@example.org", "bob@example.org", "", "");
            controller.tx("bob@example.org", new[] {Track("/d.mp3", "D")});

            controller.ud(_folder);
            PlaybackController reopened = NewController();
            reopened.ug(_folder);

            Assert.Equal(new[] {"A", "B"}, reopened.pr.Single(p => p.Name == "Main").Tracks.Select(t => t.Title));
            Assert.Equal("Ann", reopened.pr.Single(p => p.Name == "Main").Tracks[0].Artist);
            Assert.Equal("Road", reopened.bO.Single().Name);
            Assert.Equal("C", reopened.bO.Single().Tracks.Single().Title);
            Assert.Empty(reopened.pr.Single(p => p.Name == "Search").Tracks);
            Assert.DoesNotContain(reopened.pr, p => p.Name == "bob@example.org");
        }

        [Fact]
        public void RenamingAndRemovingAPlaylistTakeItsFileAlong()
        {
            PlaybackController controller = NewController();
            controller.tl(GridType.CustomPlayList, "", "1", "", "");
            controller.tx("1", new[] {Track("/c.mp3", "C")});
            controller.ud(_folder);

            controller.ue(_folder, "1", "Road");
            PlaybackController reopened = NewController();
            reopened.ug(_folder);
            Assert.Equal("Road", controller.bO.Single().Name);
            Assert.Equal("Road", reopened.bO.Single().Name);
            Assert.Equal("C", reopened.bO.Single().Tracks.Single().Title);

            controller.uf(_folder, "Road");
            reopened = NewController();
            reopened.ug(_folder);
            Assert.Empty(controller.bO);
            Assert.Empty(reopened.bO);
        }

        [Fact]
        public void SearchFindsAllMusicAndHistoryByArtistOrAlbumInAnyCase()
        {
            PlaybackController controller = NewController();
            controller.tx("Main", new[] {Track("/a.mp3", "Rain", "The Waves"), Track("/b.mp3", "Sun", "Ann", "Summer")});
            controller.tx("History", new[] {Track("/a.mp3", "Rain", "The Waves"), Track("/c.mp3", "Wind", "Bo", "Storm Waves")});
            controller.tx("Favorites", new[] {Track("/d.mp3", "Waves", "Cy")});
            var search = controller.pr.Single(p => p.Name == "Search").Tracks;

            controller.ub(" ");
            Assert.Empty(search);

            controller.ub("waves");
            Assert.Equal(new[] {"/a.mp3", "/c.mp3"}, search.Select(t => t.Source));
        }
    }
}
