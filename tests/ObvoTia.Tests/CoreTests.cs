/*
 * Unit tests for three helpers: a settings round trip through a temporary file, decoding of an
 * encoded literal against its expected text, and millisecond formatting. The tests share no state.
 */
using System.IO;
using ObvoTia.Core;
using ObvoTia.wpf.UI.Core;
using Xunit;

namespace ObvoTia.Tests
{
    public class CoreTests
    {
        [Fact]
        public void SettingsSavedComeBackByLoad()
        {
            // A random name under the temp folder gives each run its own file, and the finally
            // block deletes it even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var settings = new ApplicationConfiguration
                               {
                                   MusicManagerRandomMode = true,
                                   MusicManagerRepeatMode = true,
                                   UserLogin = new UserLogin {Email = "ann@example.org", Password = "secret"}
                               };
            settings.FavoriteTracks[3] = new TrackInfo {Source = "/music/a.mp3", Artist = "Ann", Title = "Song"};
            try
            {
                ConfigStorage.Save(path, settings);
                var read = ConfigStorage.Load<ApplicationConfiguration>(path);

                Assert.True(read.MusicManagerRandomMode);
                Assert.True(read.MusicManagerRepeatMode);
                Assert.Equal("ann@example.org", read.UserLogin.Email);
                Assert.Equal("secret", read.UserLogin.Password);
                // The loaded array has seven slots though only index 3 was set, and an unset slot
                // comes back with a null Source.
                Assert.Equal(7, read.FavoriteTracks.Length);
                Assert.Equal("/music/a.mp3", read.FavoriteTracks[3].Source);
                Assert.Equal("Song", read.FavoriteTracks[3].Title);
                Assert.Null(read.FavoriteTracks[4].Source);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DecodeReadsTheWindowsTexts()
        {
            Assert.Equal("Login Failed", TextResolver.Decode("sPXVQ\u001Fy^VSZ["));
        }

        [Fact]
        public void FormatGivesMinutesAndSeconds()
        {
            // 125000 ms is 2 minutes 5 seconds, and the seconds are padded to two digits.
            Assert.Equal("2:05", TimeFormatter.Format(125*1000));
        }
    }
}
