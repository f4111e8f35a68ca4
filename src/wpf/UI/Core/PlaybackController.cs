using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using NAudio.Dsp;
using NAudio.Wave;
using ObvoTia.Core;
using ObvoTia.Core.Entities;

namespace ObvoTia.wpf.UI.Core
{
    /// <summary>
    /// Keeps the play lists and plays their tracks: songs through NAudio, videos in the video browser.
    /// </summary>
    public class PlaybackController
    {
        /// <summary>
        /// Lower case only: AddFolder lowers each extension before the lookup.
        /// </summary>
        private static readonly string[] AudioExtensions = { ".mp3", ".wma", ".wav", ".m4a", ".aac", ".flac" };
        private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".wmv", ".avi" };
        private const string PlaylistExtension = ".xml";

        /// <summary>
        /// The WebBrowser that plays videos.
        /// </summary>
        private readonly object _videoBrowser;
        private PlayerState _state = PlayerState.HaveNotPlayed;
        private DispatcherTimer _clock;
        /// <summary>
        /// _reader, _bassBoost and _output are set together for a song and are all null while a
        /// video plays.
        /// </summary>
        private MediaFoundationReader _reader;
        private BassBoostSampleProvider _bassBoost;
        private WaveOutEvent _output;
        private int _volume = 100;
        private int _bassBoostLevel;

        /// <summary>
        /// All lists.
        /// </summary>
        public readonly List<CustomPlayList> PlayLists = new List<CustomPlayList>();
        /// <summary>
        /// The list on show.
        /// </summary>
        public CustomPlayList CurrentPlayList;
        /// <summary>
        /// The track playing.
        /// </summary>
        public TrackInfo CurrentTrack;
        /// <summary>
        /// The following track.
        /// </summary>
        public TrackInfo NextTrack;
        /// <summary>
        /// Shuffle.
        /// </summary>
        public bool RandomMode;
        /// <summary>
        /// Repeat.
        /// </summary>
        public bool RepeatMode;
        /// <summary>
        /// True while a browser page loads.
        /// </summary>
        public bool IsBrowserLoading;

        /// <summary>
        /// A track starts playing.
        /// </summary>
        public event Action<TrackInfo> TrackPlaying;
        /// <summary>
        /// Once a second while playing, and once at the end.
        /// </summary>
        public event Action<TrackInfo> PlayProgress;
        public event Action<ContextMenuEventArgs> PlayListContextMenuOpening;

        /// <summary>
        /// Takes the window's two WebBrowsers as objects: a method whose signature names a WPF type can't run
        /// where WPF is missing, and the lists are worked without WPF.
        /// </summary>
        public PlaybackController(object videoBrowser, object secondBrowser, AppState appState)
        {
            _videoBrowser = videoBrowser;
        }

        /// <summary>
        /// The user play lists.
        /// </summary>
        public IEnumerable<CustomPlayList> UserPlayLists
        {
            get { return PlayLists.Where(p => p.Type == GridType.CustomPlayList); }
        }

        /// <summary>
        /// Volume, 0-100.
        /// </summary>
        public int Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                if (_output != null)
                {
                    // WaveOutEvent takes 0-1, e.g. 50 gives 0.5. Without an output the value waits
                    // in _volume for the next Play.
                    _output.Volume = value/100f;
                }
            }
        }

        /// <summary>
        /// Bass boost, 0-100; 0 is flat.
        /// </summary>
        public int BassBoost
        {
            get { return _bassBoostLevel; }
            set
            {
                _bassBoostLevel = value;
                if (_bassBoost != null)
                {
                    // Rebuilds the filters of the playing chain; otherwise the next Play picks up
                    // the stored level.
                    _bassBoost.Level = value;
                }
            }
        }

        public CustomPlayList AddPlayList(GridType type, string friendId, string name, string colour, string caption)
        {
            // Names are not checked for duplicates; Find returns the first list with a name.
            var playList = new CustomPlayList {Name = name, Type = type, Tracks = new ObservableCollection<TrackInfo>()};
            PlayLists.Add(playList);
            return playList;
        }

        public void ShowPlayList(string name)
        {
            CurrentPlayList = Find(name);
        }

        /// <summary>
        /// Adds the tracks to the list named name, skipping the sources it holds.
        /// </summary>
        public void AddTracks(string name, IEnumerable<TrackInfo> tracks)
        {
            ObservableCollection<TrackInfo> listTracks = Find(name).Tracks;
            foreach (TrackInfo track in tracks)
            {
                // Source is the key. A track whose Source the list already holds is skipped even
                // with other tags, and so is a repeat within tracks, since each one added is seen
                // by the next check.
                if (!listTracks.Any(t => t.Source == track.Source))
                {
                    listTracks.Add(track);
                }
            }
        }

        /// <summary>
        /// Adds every audio and video file under folder to the list on show; null adds nothing.
        /// </summary>
        public void AddFolder(string folder)
        {
            if (folder == null)
            {
                return;
            }
            var tracks = new List<TrackInfo>();
            // AllDirectories walks every subfolder. An unreadable one throws before AddTracks, so
            // nothing is added.
            foreach (string path in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                // Lowered so ".MP3" matches ".mp3".
                string extension = Path.GetExtension(path).ToLowerInvariant();
                bool isVideo = VideoExtensions.Contains(extension);
                if (isVideo || AudioExtensions.Contains(extension))
                {
                    tracks.Add(ReadTrack(path, isVideo));
                }
            }
            // The tracks join the list on show, so CurrentPlayList must be set.
            AddTracks(CurrentPlayList.Name, tracks);
        }

        private static TrackInfo ReadTrack(string path, bool isVideo)
        {
            // Type 1 marks a video and 0 a song; the file name stands as title until a tag gives
            // one.
            var track = new TrackInfo {Source = path, Title = Path.GetFileNameWithoutExtension(path), Type = isVideo ? 1 : 0};
            try
            {
                using (TagLib.File file = TagLib.File.Create(path))
                {
                    if (!String.IsNullOrEmpty(file.Tag.Title))
                    {
                        track.Title = file.Tag.Title;
                    }
                    track.Artist = file.Tag.FirstPerformer;
                    track.Album = file.Tag.Album;
                    // Cut to whole seconds, e.g. 185.9 becomes 185.
                    track.TotalSeconds = (int) file.Properties.Duration.TotalSeconds;
                    track.Quality = file.Properties.AudioBitrate;
                }
            }
            catch (TagLib.CorruptFileException)
            {
                // the file joins under its name
            }
            return track;
        }

        /// <summary>
        /// Fills the Search list with the tracks of All Music and My History whose title, artist or album holds text.
        /// </summary>
        public void Search(string text)
        {
            // Blank text leaves Search as it was. AddTracks only adds, so earlier results stay and
            // Search collects across searches.
            if (String.IsNullOrWhiteSpace(text))
            {
                return;
            }
            // ListOf throws when no list of type Search exists.
            AddTracks(ListOf(GridType.Search).Name, PlayLists.Where(p => p.Type == GridType.Main || p.Type == GridType.History)
                                                  .SelectMany(p => p.Tracks)
                                                  .Where(t => t.Matches(text)));
        }

        /// <summary>
        /// Writes every list but Search and the friends' lists to folder, a file each.
        /// </summary>
        public void SavePlayLists(string folder)
        {
            // File names are the list names, so a name that a path can't hold throws.
            foreach (CustomPlayList playList in PlayLists.Where(p => p.Type != GridType.Search && p.Type != GridType.Friends))
            {
                ConfigStorage.Save(PlaylistPath(folder, playList.Name), playList.Tracks);
            }
        }

        /// <summary>
        /// Reads the lists of folder: a file named after a list refills it, any other becomes a user play list.
        /// </summary>
        public void LoadPlayLists(string folder)
        {
            // Only the top folder is read. A file named like a list of any type, Main or History
            // too, adds to that list rather than replacing it.
            foreach (string path in Directory.GetFiles(folder, "*" + PlaylistExtension))
            {
                string name = Path.GetFileNameWithoutExtension(path);
                if (!PlayLists.Any(p => p.Name == name))
                {
                    AddPlayList(GridType.CustomPlayList, "", name, "", "");
                }
                // AddTracks skips known sources, so loading the same folder twice adds nothing
                // new.
                AddTracks(name, ConfigStorage.Load<ObservableCollection<TrackInfo>>(path));
            }
        }

        public void RenamePlayList(string folder, string oldName, string newName)
        {
            // The list is renamed first, even when no file exists; File.Move throws when a file of
            // the new name is there, with the new name already in place.
            Find(oldName).Name = newName;
            if (File.Exists(PlaylistPath(folder, oldName)))
            {
                File.Move(PlaylistPath(folder, oldName), PlaylistPath(folder, newName));
            }
        }

        public void DeletePlayList(string folder, string name)
        {
            // Find throws when no list has the name. File.Delete does nothing for a missing file,
            // so a list never saved is removed without error.
            PlayLists.Remove(Find(name));
            File.Delete(PlaylistPath(folder, name));
        }

        private CustomPlayList Find(string name)
        {
            // First throws InvalidOperationException when no list has the name.
            return PlayLists.First(p => p.Name == name);
        }

        private CustomPlayList ListOf(GridType type)
        {
            return PlayLists.First(p => p.Type == type);
        }

        private static string PlaylistPath(string folder, string name)
        {
            return Path.Combine(folder, name + PlaylistExtension);
        }

        /// <summary>
        /// The following track.
        /// </summary>
        public TrackInfo GetNextTrack()
        {
            return NextTrack;
        }

        /// <summary>
        /// Plays the track playing again.
        /// </summary>
        public void Play()
        {
            Play(CurrentTrack);
        }

        public void Play(TrackInfo track)
        {
            if (track == null)
            {
                return;
            }
            // Read before CurrentTrack changes: the browser is blanked only when a video is left.
            bool wasVideo = CurrentTrack != null && CurrentTrack.Type == 1;
            if (_output != null)
            {
                // The audio chain is freed before a new track so two outputs never play at once.
                _output.Dispose();
                _reader.Dispose();
                _output = null;
                _reader = null;
                _bassBoost = null;
            }

            CurrentTrack = track;
            CurrentTrack.CurrentSecond = 0;
            if (track.Type == 1)
            {
                // GetState reports buffering until IsBrowserLoading is cleared, and the clock
                // counts no seconds meanwhile.
                IsBrowserLoading = true;
                ((WebBrowser) _videoBrowser).Navigate(new Uri(track.Source));
            }
            else
            {
                if (wasVideo)
                {
                    ((WebBrowser) _videoBrowser).Navigate("about:blank");
                }
                _reader = new MediaFoundationReader(track.Source);
                // The file's own length replaces the tag's, cut to whole seconds.
                track.TotalSeconds = (int) _reader.TotalTime.TotalSeconds;
                // Reader, samples, bass filter, output: the stored BassBoost level applies from
                // the first sample.
                _bassBoost = new BassBoostSampleProvider(_reader.ToSampleProvider(), BassBoost);
                _output = new WaveOutEvent();
                _output.Init(_bassBoost);
                _output.Volume = Volume/100f;
                _output.Play();
            }
            _state = PlayerState.IsPlaying;
            // Every Play, a replay after the end included, counts as one more play in history.
            AddToHistory(track);
            if (TrackPlaying != null)
            {
                TrackPlaying(track);
            }

            // One timer for the life of the controller, made once so Tick is hooked once.
            if (_clock == null)
            {
                _clock = new DispatcherTimer {Interval = TimeSpan.FromSeconds(1)};
                _clock.Tick += Clock_Tick;
            }
            _clock.Start();
        }

        /// <summary>
        /// Puts the track on top of My History once per source with one more play, and orders Popular by plays.
        /// </summary>
        private void AddToHistory(TrackInfo track)
        {
            ObservableCollection<TrackInfo> history = ListOf(GridType.History).Tracks;
            // Source identifies the entry. The stored entry, not the object passed, gets the
            // count, so the same file from another list adds to one entry.
            TrackInfo entry = history.FirstOrDefault(t => t.Source == track.Source) ?? track;
            history.Remove(entry);
            entry.PlayCount++;
            history.Insert(0, entry);

            ObservableCollection<TrackInfo> popular = ListOf(GridType.Popular).Tracks;
            popular.Clear();
            // OrderByDescending is stable, so equal counts keep history order, latest first.
            foreach (TrackInfo t in history.OrderByDescending(t => t.PlayCount))
            {
                popular.Add(t);
            }
        }

        private void Clock_Tick(object sender, EventArgs e)
        {
            // While a video loads, no second counts and the track can't end.
            if (GetState() != PlayerState.IsBuffering)
            {
                if (_output != null)
                {
                    // Songs read the position from the reader; videos count one second per tick.
                    CurrentTrack.CurrentSecond = (int) _reader.CurrentTime.TotalSeconds;
                    if (_output.PlaybackState == PlaybackState.Stopped)
                    {
                        _state = PlayerState.IsEnded;
                    }
                }
                else if (++CurrentTrack.CurrentSecond >= CurrentTrack.TotalSeconds && CurrentTrack.TotalSeconds > 0)
                {
                    _state = PlayerState.IsEnded;
                }
            }
            if (_state == PlayerState.IsEnded)
            {
                _clock.Stop();
            }
            // Progress fires on the ending tick too, after the clock stops.
            if (PlayProgress != null)
            {
                PlayProgress(CurrentTrack);
            }
        }

        /// <summary>
        /// Resumes the track playing, or when nothing has played yet plays the following track or the first of the list on show.
        /// </summary>
        public void Resume()
        {
            if (_state == PlayerState.IsPaused)
            {
                if (_output != null)
                {
                    _output.Play();
                }
                _state = PlayerState.IsPlaying;
                _clock.Start();
            }
            else if (CurrentTrack == null)
            {
                // CurrentPlayList must be set. With no NextTrack and an empty list nothing plays,
                // since Play ignores null.
                Play(NextTrack ?? CurrentPlayList.Tracks.FirstOrDefault());
            }
            else if (_state != PlayerState.IsPlaying)
            {
                // Replays from the start when stopped or ended.
                Play(CurrentTrack);
            }
        }

        public void Pause()
        {
            if (_state != PlayerState.IsPlaying)
            {
                return;
            }
            if (_output != null)
            {
                _output.Pause();
            }
            _state = PlayerState.IsPaused;
            // The clock stops with the sound, so a paused video counts no seconds.
            _clock.Stop();
        }

        /// <summary>
        /// Seeks the song playing.
        /// </summary>
        public void Seek(int seconds)
        {
            // Only songs seek; a video ignores it.
            if (_reader != null)
            {
                _reader.CurrentTime = TimeSpan.FromSeconds(seconds);
                CurrentTrack.CurrentSecond = seconds;
            }
        }

        public PlayerState GetState()
        {
            return _state == PlayerState.IsPlaying && CurrentTrack.Type == 1 && IsBrowserLoading ? PlayerState.IsBuffering : _state;
        }

        /// <summary>
        /// A low shelf filter a channel, raising the bass by up to 12 dB.
        /// </summary>
        private sealed class BassBoostSampleProvider : ISampleProvider
        {
            private const float CutoffFrequency = 200;
            private readonly ISampleProvider _source;
            private BiQuadFilter[] _filters;

            public BassBoostSampleProvider(ISampleProvider source, int level)
            {
                _source = source;
                // Setting Level builds the filters, so they exist before the first Read.
                Level = level;
            }

            public WaveFormat WaveFormat
            {
                get { return _source.WaveFormat; }
            }

            public int Level
            {
                set
                {
                    // A new set for every change, one per channel, swapped in whole; their history
                    // starts over. Level 100 gives 100*0.12 = 12 dB, 50 gives 6 dB.
                    var filters = new BiQuadFilter[WaveFormat.Channels];
                    for (int i = 0; i < filters.Length; i++)
                    {
                        filters[i] = BiQuadFilter.LowShelf(WaveFormat.SampleRate, CutoffFrequency, 1, value*0.12f);
                    }
                    _filters = filters;
                }
            }

            public int Read(float[] buffer, int offset, int count)
            {
                int read = _source.Read(buffer, offset, count);
                // Taken once per buffer, so a Level change during Read can't switch filters
                // midway.
                BiQuadFilter[] filters = _filters;
                for (int i = 0; i < read; i++)
                {
                    // Samples are interleaved, so i%Channels picks the channel's filter, e.g. in
                    // stereo even samples go left and odd ones right. This holds while every read
                    // starts on a whole frame.
                    buffer[offset + i] = filters[i%filters.Length].Transform(buffer[offset + i]);
                }
                return read;
            }
        }
    }
}
