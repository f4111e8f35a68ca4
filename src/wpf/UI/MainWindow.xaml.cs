/*
 * Runs the player's main window, connecting a PlaybackController, a single TrackDataGrid, the
 * navigation tree and a MediaServiceClient that share one AppState. The constructor registers a
 * playlist with the controller for most GridType values and stores each playlist's name in its
 * tree node's Tag. ShowTrackList later passes that Tag back to the controller to fill the grid.
 * Window_Loaded restores saved playlists and ApplicationConfiguration, and Window_Closing writes
 * them back. Controller events (TrackPlaying, PlayProgress) drive the labels, sliders, album art
 * and the embedded browser. Service events (sign-in, friend lines) fill the friends node and
 * restart the five-second ping timer, which polls for friend lines again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using ObvoTia.Core;
using ObvoTia.Core.Entities;
using ObvoTia.wpf.UI.Controls;
using ObvoTia.wpf.UI.Core;
using ObvoTia.wpf.UI.WelnoriaServiceReference;

namespace ObvoTia.wpf.UI
{
    /// <summary>
    ///   Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One AppState instance is handed to both the service client and the playback controller
        /// in the constructor; this window reads its IsOnline flag to block friend and login
        /// features while offline.
        /// </summary>
        private readonly AppState _appState = new AppState();
        /// <summary>
        /// Starts with defaults and is replaced in Window_Loaded only when the configuration file
        /// exists; Window_Closing saves it back, so shuffle, repeat, login, favorites and
        /// LastFolderAccessed persist between runs.
        /// </summary>
        private ApplicationConfiguration _appConfig = new ApplicationConfiguration();
        /// <summary>
        /// The application base directory plus a decoded folder name; every load, save, rename and
        /// delete of playlist data is given this folder.
        /// </summary>
        private readonly string _appFolder = AppDomain.CurrentDomain.BaseDirectory + TextResolver.Decode("oS^FSVLKLc");
        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a thread-pool thread rather than the UI
        /// thread; it is enabled after sign-in and after each friend-lines reply, and disabled
        /// before each fetch so only one poll is outstanding.
        /// </summary>
        private readonly Timer _pingTimer = new Timer();
        /// <summary>
        /// Source of the last track reported to the service, used so a track is reported once at
        /// the 30-second mark even if progress passes that second again.
        /// </summary>
        private string _lastPlayedTrackSource = "";
        /// <summary>
        /// Placeholder art built once in the constructor and reused whenever a song has no album
        /// art URL.
        /// </summary>
        private readonly BitmapImage _noAlbumImage = new BitmapImage();
        private MediaServiceClient _musicServiceClient;
        private TrackDataGrid _trackGrid;
        private PlaybackController _player;
        /// <summary>
        /// The state seen on the previous progress event; _player_OnPlay compares against it to
        /// update the state UI only on a change, and the slider handlers ignore input while it is
        /// HaveNotPlayed.
        /// </summary>
        private PlayerState _currentPlayingState;
        /// <summary>
        /// Null while signed out; set only by the sign-in callback, and many menu builders disable
        /// items when it is null.
        /// </summary>
        private UserSession _userSession;
        /// <summary>
        /// True while browserView sits in overlayGrid at full size, false while it sits in
        /// browserHost at its small fixed size.
        /// </summary>
        private bool _isBrowserExpanded;
        /// <summary>
        /// True while a playlist's rename TextBox is shown, so a Delete key typed into that box
        /// does not delete the playlist.
        /// </summary>
        private bool _isRenaming;

        public MainWindow()
        {
            // BeginInit/EndInit let the options and UriSource be set before the image loads;
            // IgnoreImageCache forces a fresh load instead of a cached copy.
            _noAlbumImage.BeginInit();
            _noAlbumImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            _noAlbumImage.UriSource = new Uri("/images/no_album_art.png", UriKind.RelativeOrAbsolute);
            _noAlbumImage.EndInit();

            // Must run before the code below, which uses named XAML elements such as
            // addFriendsControl, the sliders and the tree nodes.
            InitializeComponent();
            InitHtmlWindow();

            // Five seconds between polls; the timer is only wired here and is not started until a
            // sign-in succeeds.
            _pingTimer.Interval = 5*1000;
            _pingTimer.Elapsed += _pingTimer_Elapsed;

            _musicServiceClient = new MediaServiceClient(_appState);
            _musicServiceClient.ServiceSignInReceived += _musicServiceClient_ServiceSignInReceived;
            _musicServiceClient.ServiceMediaMessagesReceived += _musicServiceClient_ServiceMediaMessagesReceived;

            addFriendsControl.ServiceClient = _musicServiceClient;

            // IsBrowserLoading stays true until WebBrowserPlayer_Navigated reports that the
            // browser finished its first navigation.
            _player = new PlaybackController(browserView, helpBrowser, _appState);
            _player.IsBrowserLoading = true;
            _player.TrackPlaying += _player_OnTrackPlaying;
            _player.PlayProgress += _player_OnPlay;
            _player.PlayListContextMenuOpening += _player_OnPlayListContextMenuOpening;

            // Volume and bass boost sliders span 0 to 100 and start from the controller's current
            // values; their handlers forward changes to the controller.
            primarySlider.Maximum = 100;
            primarySlider.Seconds = _player.Volume;
            primarySlider.ValueChanged += _sliderTrackVolume_OnValueChanged;
            secondarySlider.Maximum = 100;
            secondarySlider.Seconds = _player.BassBoost;
            secondarySlider.ValueChanged += _sliderBassBoost_OnValueChanged;
            progressSlider.ValueChanged += _sliderTrackPosition_OnValueChanged;
            // Captured before any track plays, normally HaveNotPlayed, which keeps the slider
            // handlers from acting on startup changes.
            _currentPlayingState = _player.GetState();
            // Needs _player to exist, and it sets the Tags of mainNode, popularNode and the other
            // built-in nodes that Window_Loaded later passes to ShowTrackList.
            GroupTracksDataGridBuild();
            LeftMenuBuild();
            ConnectService();

            var edgeBinder = new EdgeShadowBinder(this);
            edgeBinder.BindLeftEdge(leftEdgeRectangle);
            edgeBinder.BindRightEdge(rightEdgeRectangle);

            // Friend nodes and playlist nodes are kept in ascending order by the decoded property
            // names given to their item views.
            AppBootstrapper.CreatePlaylistsFolder();
            friendsNode.Items.SortDescriptions.Add(new SortDescription(TextResolver.Decode("wZ^[ZM"), ListSortDirection.Ascending));
            playlistsNode.Items.SortDescriptions.Add(new SortDescription(TextResolver.Decode("k^X"), ListSortDirection.Ascending));
        }

        /// <summary>
        /// Also hooked to the grid's double click. When shuffle is on and a next track is already
        /// queued, that queue is kept; otherwise NextTrack is recomputed from the grid before the
        /// first selected track plays.
        /// </summary>
        private void _PlayButton_Click(object sender, MouseButtonEventArgs e)
        {
            if (!_player.RandomMode || _player.NextTrack == null)
            {
                SelectCurrentTrack();
            }
            _player.Play(_trackGrid.SelectedTracks.FirstOrDefault());
        }

        /// <summary>
        /// Hooked to the grid's KeyUp in CreatePlaylistGrid; Escape returns the grid to the main
        /// list.
        /// </summary>
        private void _searchTrackbox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ShowTrackList(mainNode, GridType.Main);
            }
        }

        /// <summary>
        /// Uses the node's Tag as the playlist key. The controller switches CurrentPlayList to it,
        /// and its tracks, saved columns and saved sort are copied into the one shared grid. A node
        /// whose Tag is null throws at the ToString call.
        /// </summary>
        private void ShowTrackList(TreeViewItem item, GridType kind)
        {
            item.Focus();
            string key = item.Tag.ToString();
            _player.ShowPlayList(key);
            // Column headers are hidden for an empty list, so an empty grid shows no header row.
            if (_player.CurrentPlayList.Tracks.Any())
            {
                _trackGrid.HeadersVisibility = DataGridHeadersVisibility.All;
            }
            else
            {
                _trackGrid.HeadersVisibility = DataGridHeadersVisibility.None;
            }
            _trackGrid.Tracks = _player.CurrentPlayList.Tracks;
            _trackGrid.ShowTracks();
            // Columns and sort are applied after ShowTracks and only when the playlist has saved
            // values; otherwise the grid keeps the previous list's layout.
            if (_player.CurrentPlayList.Columns != null)
            {
                _trackGrid.SetColumns(_player.CurrentPlayList.Columns);
            }
            if (_player.CurrentPlayList.SortDescriptions != null)
            {
                _trackGrid.SetSortDescriptions(_player.CurrentPlayList.SortDescriptions);
            }
        }

        /// <summary>
        /// Replaces the _trackGrid field, so the grid built last is the one every other handler in
        /// this window reads and updates.
        /// </summary>
        public TrackDataGrid CreatePlaylistGrid(GridType kind, string color, string name)
        {
            _trackGrid = new TrackDataGrid(kind);
            // The color string is parsed as a WPF brush, for example "#FF000000" for opaque black.
            _trackGrid.Background = new BrushConverter().ConvertFromString(color) as Brush;
            _trackGrid.MouseDoubleClick += _PlayButton_Click;
            _trackGrid.KeyUp += _searchTrackbox_KeyUp;
            _trackGrid.ContextMenuOpening += TrackGrid_ContextMenuOpening;
            return _trackGrid;
        }

        /// <summary>
        /// Starts with the browser collapsed into its small host.
        /// </summary>
        private void InitHtmlWindow()
        {
            _isBrowserExpanded = false;
        }

        private void TrackGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            _player_OnPlayListContextMenuOpening(e);
        }

        /// <summary>
        /// Setting Handled on a WinForms HtmlElementErrorEventArgs suppresses the browser's script
        /// error dialog.
        /// </summary>
        private void HtmlWindow_Error(object sender, WinForms.HtmlElementErrorEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// RelativeOrAbsolute lets the same method load both pack-relative resources and full web
        /// URLs.
        /// </summary>
        private BitmapImage LoadImage(string url)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(url, UriKind.RelativeOrAbsolute);
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Only asks the client to test connectivity; whether IsOnline becomes true is decided
        /// inside the client.
        /// </summary>
        private void ConnectService()
        {
            _musicServiceClient.CheckNetwork();
        }

        private void LeftMenuBuild()
        {
            new TreeViewItem();
        }

        /// <summary>
        ///   Sets up the Grid in the center that stores the MusicManagers play list. Hooks the context menu handlers.
        /// </summary>
        private void GroupTracksDataGridBuild()
        {
            // Walks every GridType value. CustomPlayList and Friends are skipped here because
            // those lists are created per playlist and per friend by PushTvStack and
            // AddFriendNode. Every other value listed gets a grid color, a display name and its
            // fixed tree node, and the playlist name the controller returns becomes the node's
            // Tag.
            DataGrid dataGridForMusic;
            string stringColorForMusicGrid = "";
            string playListNameForCurrentPlaying = "";
            var groupTrackItem = new TreeViewItem();
            foreach (GridType enumValues in Enum.GetValues(typeof(GridType)))
            {
                switch (enumValues)
                {
                    case GridType.CustomPlayList:
                        break;
                    case GridType.Friends:
                        break;
                    default:
                        switch (enumValues)
                        {
                            case GridType.History:
                                stringColorForMusicGrid = "#111111";
                                playListNameForCurrentPlaying = "History";

                                groupTrackItem = historyNode;
                                break;
                            case GridType.Main:
                                stringColorForMusicGrid = "#ffffffff";
                                playListNameForCurrentPlaying = TextResolver.Decode("\u001C\u0008Y\r\n\r\r");

                                groupTrackItem = mainNode;
                                break;
                            case GridType.Search:
                                stringColorForMusicGrid = "#EE8F8F";
                                playListNameForCurrentPlaying = "Search";

                                groupTrackItem = searchNode;
                                break;
                            case GridType.Favorites:
                                stringColorForMusicGrid = "#00FF00";
                                playListNameForCurrentPlaying = TextResolver.Decode("\u001C\r\u000E\n]\u000B\u000B");

                                groupTrackItem = favoritesNode;
                                break;
                            case GridType.Popular:
                                stringColorForMusicGrid = "#FF0000";
                                playListNameForCurrentPlaying = "Popular";

                                groupTrackItem = popularNode;
                                break;
                        }
                        groupTrackItem.Tag = _player.AddPlayList(enumValues, "", enumValues.ToString(), stringColorForMusicGrid, playListNameForCurrentPlaying).Name;
                        break;
                }
            }

            // Only one grid is created and placed in row 1, column 1 of titleBarGrid; switching
            // lists replaces its tracks instead of swapping grids.
            dataGridForMusic = CreatePlaylistGrid(GridType.Main, "#FF000000", TextResolver.Decode("\u001C\u0008Y\r\n\r\r"));
            Grid.SetColumn(dataGridForMusic, 1);
            Grid.SetRow(dataGridForMusic, 1);
            titleBarGrid.Children.Add(dataGridForMusic);
            _trackGrid.ShowTracks();
        }

        /// <summary>
        /// Adds the grid's selected tracks to the main list unless the main list is the one being
        /// shown.
        /// </summary>
        public void OnMainNodeClick(object sender, RoutedEventArgs e)
        {
            if (_player.CurrentPlayList.Type != GridType.Main)
            {
                _player.AddTracks(mainNode.Tag.ToString(), _trackGrid.SelectedTracks);
            }
        }

        /// <summary>
        /// Same as the main-list case, but for the favorites list; it does nothing while favorites
        /// is the current list.
        /// </summary>
        public void OnFavoritesMenuClick(object sender, RoutedEventArgs e)
        {
            if (_player.CurrentPlayList.Type != GridType.Favorites)
            {
                _player.AddTracks(favoritesNode.Tag.ToString(), _trackGrid.SelectedTracks);
            }
        }

        /// <summary>
        /// The menu item's Tag is the playlist key copied from the tree item when the context menu
        /// was built.
        /// </summary>
        public void OnPlaylistSubmenuClick(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem) sender;
            _player.AddTracks(menuItem.Tag.ToString(), _trackGrid.SelectedTracks);
        }

        public void OnPlaylistSubmenuItemClick(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem) sender;
            _player.AddTracks(menuItem.Tag.ToString(), _trackGrid.SelectedTracks);
        }

        /// <summary>
        /// Opens Explorer on the folder of the first selected track; the path is quoted so folders
        /// with spaces arrive as one argument.
        /// </summary>
        public void OnOpenFolderClick(object sender, RoutedEventArgs e)
        {
            if (_trackGrid.SelectedTracks != null && _trackGrid.SelectedTracks.Count > 0)
            {
                Process.Start("explorer.exe", "\"" + Path.GetDirectoryName(_trackGrid.SelectedTracks[0].Source) + "\"");
            }
        }

        /// <summary>
        /// Click bubbles from a friend submenu item up to the parent item, which has the same
        /// handler. e.Source therefore picks the clicked friend, and Handled stops the parent from
        /// running it again. Only a Tag containing the decoded marker character, with some tracks
        /// selected, opens the send-request overlay.
        /// </summary>
        public void OnFriendMenuClick(object sender, RoutedEventArgs e)
        {
            if (!_appState.IsOnline)
            {
                titleLabel.Content = TextResolver.Decode("fPJ\u001F^MZ\u001FQPK\u001F\\PQQZ\\KZ[\u001FKP\u001FKWZ\u001FVQKZMQZK\u0011");
                return;
            }
            var menuHeaderItem = (MenuItem) e.Source;
            if (menuHeaderItem.Tag.ToString().IndexOf(TextResolver.Decode("\u007F")) > -1 && _trackGrid.SelectedTracks != null && _trackGrid.SelectedTracks.Any())
            {
                var control = new Control_SendFriendMusicRequest(_userSession, menuHeaderItem.Tag.ToString(), _trackGrid.SelectedTracks, _musicServiceClient);
                control.IsShown = true;
                overlayGrid.Children.Add(control);
            }
            e.Handled = true;
        }

        /// <summary>
        ///   Occurs when the user right clicks on the play list grid. This function builds the context menu and associated click handlers.
        /// </summary>
        /// <param name="e"> </param>
        private void _player_OnPlayListContextMenuOpening(ContextMenuEventArgs e)
        {
            // Rebuilt on each opening, so the playlist and friend submenus match the tree at that
            // moment.
            var contextMenu = new ContextMenu();

            var mPlay = new MenuItem
                            {
                                Header = TextResolver.Decode("~[[\u001FKP\u001FoS^FSVLK")
                            };

            var mMain = new MenuItem
                            {
                                Header = TextResolver.Decode("~[[\u001FKP\u001Fr^VQ")
                            };
            mMain.Click += OnMainNodeClick;
            mPlay.Items.Add(mMain);
            var mFavorites = new MenuItem
                                 {
                                     Header = TextResolver.Decode("~[[\u001FKP\u001Fy^IPMVKZL")
                                 };
            mFavorites.Click += OnFavoritesMenuClick;
            mPlay.Items.Add(mFavorites);

            // Custom playlist nodes come from PushTvStack, whose Header is a StackPanel with the
            // playlist name in its Tag; the cast depends on that layout.
            foreach (TreeViewItem item in playlistsNode.Items)
            {
                var mGroup = new MenuItem();
                mGroup.Header = ((StackPanel) item.Header).Tag;
                mGroup.Tag = item.Tag;
                mGroup.Click += OnPlaylistSubmenuClick;
                mPlay.Items.Add(mGroup);
            }
            contextMenu.Items.Add(mPlay);

            var separator = new Separator();
            separator.Padding = new Thickness(0);
            separator.Margin = new Thickness(0);
            separator.Height = 10;
            contextMenu.Items.Add(separator);

            var mOpenLocation = new MenuItem
                                    {
                                        Header = TextResolver.Decode("pOZQ\u001FyVSZ\u001FsP\\^KVPQ")
                                    };
            mOpenLocation.Click += OnOpenFolderClick;
            contextMenu.Items.Add(mOpenLocation);

            separator = new Separator();
            separator.Padding = new Thickness(0);
            separator.Margin = new Thickness(0);
            separator.Height = 10;
            contextMenu.Items.Add(separator);

            var mSendToFriend = new MenuItem
                                    {
                                        Header = TextResolver.Decode("lZQ[\u001FKP\u001FyMVZQ[")
                                    };
            mSendToFriend.Click += OnFriendMenuClick;
            contextMenu.Items.Add(mSendToFriend);

            // Friend entries are listed only while signed in; otherwise the whole send-to-friend
            // item is disabled.
            if (_userSession != null)
            {
                foreach (TreeViewItem friend in friendsNode.Items)
                {
                    var mFriend = new MenuItem();
                    mFriend.Header = friend.Header;
                    mFriend.Tag = friend.Tag;
                    mFriend.Click += OnFriendMenuClick;
                    mSendToFriend.Items.Add(mFriend);
                }
            }
            else
            {
                mSendToFriend.IsEnabled = false;
            }

            // The menu is attached to whichever element raised the event; a source that is not a
            // FrameworkElement gets no menu.
            var fe = e.Source as FrameworkElement;
            if (fe != null)
            {
                fe.ContextMenu = contextMenu;
            }
        }

        /// <summary>
        /// Progress callback from the controller. The state images and label update when the state
        /// changes, and also on every event while the state is IsEnded. While ended, each event
        /// reaches the step that either replays with repeat on or plays the queued NextTrack
        /// through mPrevious_Click.
        /// </summary>
        private void _player_OnPlay(TrackInfo trackInfo)
        {
            PlayerState playingState = _player.GetState();
            if (_currentPlayingState != playingState || playingState == PlayerState.IsEnded)
            {
                switch (playingState)
                {
                    case PlayerState.IsStopped:
                        pauseStateImage.Visibility = Visibility.Hidden;
                        break;
                    case PlayerState.IsBuffering:
                        pauseStateImage.Visibility = Visibility.Hidden;
                        break;
                    case PlayerState.IsPlaying:
                        pauseStateImage.Visibility = Visibility.Hidden;
                        break;
                    case PlayerState.IsPaused:
                        pauseStateImage.Visibility = Visibility.Visible;
                        break;
                    case PlayerState.IsEnded:
                        if (_player.RepeatMode)
                        {
                            _player.Play();
                        }
                        else
                        {
                            mPrevious_Click(null, null);
                        }
                        pauseStateImage.Visibility = Visibility.Hidden;
                        break;
                    default:
                        pauseStateImage.Visibility = Visibility.Hidden;
                        break;
                }
                stateLabel.Content = _player.GetState().ToString();
            }
            // TimeFormatter receives milliseconds, so a 185-second track passes 185000.
            progressSlider.Maximum = trackInfo.TotalSeconds;
            _currentPlayingState = playingState;
            durationLabel.Content = TimeFormatter.Format(trackInfo.TotalSeconds*1000);
            durationMirrorLabel.Content = durationLabel.Content;
            elapsedLabel.Content = TimeFormatter.Format(trackInfo.CurrentSecond*1000);
            elapsedMirrorLabel.Content = elapsedLabel.Content;
            progressSlider.Seconds = trackInfo.CurrentSecond;

            // The check is an exact match on second 30, so a report depends on a progress event
            // landing on that second. The last argument is false only when the current list is
            // Popular.
            if (trackInfo.CurrentSecond == 30 && _player.CurrentTrack.Source != _lastPlayedTrackSource)
            {
                _musicServiceClient.ReportListen(_userSession, _player.CurrentTrack, !(_player.CurrentPlayList.Type == GridType.Popular));
                _lastPlayedTrackSource = _player.CurrentTrack.Source;
            }

            // Album art is reloaded only when a URL exists and the current image's text does not
            // contain the decoded marker substring.
            if (!String.IsNullOrEmpty(_player.CurrentTrack.GetAlbumArtUrl()) &&
                albumArtImage.Source != null && !albumArtImage.Source.ToString().Contains(TextResolver.Decode("WKKO")))
            {
                albumArtImage.Source = LoadImage(_player.CurrentTrack.GetAlbumArtUrl());
            }
        }

        /// <summary>
        /// Seeks to the slider value in seconds; ignored until something has played.
        /// </summary>
        private void _sliderTrackPosition_OnValueChanged(int value)
        {
            if (_currentPlayingState != PlayerState.HaveNotPlayed)
            {
                _player.Seek(value);
            }
        }

        /// <summary>
        /// Bass boost and volume changes are likewise ignored while the state is HaveNotPlayed.
        /// </summary>
        private void _sliderBassBoost_OnValueChanged(int value)
        {
            if (_currentPlayingState != PlayerState.HaveNotPlayed)
            {
                _player.BassBoost = value;
            }
        }

        private void _sliderTrackVolume_OnValueChanged(int value)
        {
            if (_currentPlayingState != PlayerState.HaveNotPlayed)
            {
                _player.Volume = value;
            }
        }

        /// <summary>
        /// Raised when a new track starts. The title becomes "Artist → Title", or just the title
        /// when the artist is empty, and the play image is swapped for the pause image. The
        /// next-track label is refreshed, and then either the browser view or the album art is
        /// shown.
        /// </summary>
        private void _player_OnTrackPlaying(TrackInfo info)
        {
            titleLabel.Content = info.Title;
            titleLabel.Content = String.IsNullOrEmpty(info.Artist) ? info.Title : info.Artist + " → " + info.Title;

            durationLabel.Content = TimeFormatter.Format(info.TotalSeconds*1000);
            durationMirrorLabel.Content = durationLabel.Content;

            playButtonImage.Visibility = Visibility.Hidden;
            pauseButtonImage.Visibility = Visibility.Visible;
            qualityLabel.Content = info.Quality;
            GetFollowingTrackInfoName();
            // Assumed video else song
            if (info.Type == 1)
            {
                albumArtImage.Visibility = Visibility.Hidden;
                expandImage.Visibility = Visibility.Visible;
                browserView.Visibility = Visibility.Visible;
                expandLabel.Visibility = Visibility.Visible;
            }
            else
            {
                // Cleared first so a song without art never keeps the previous track's image
                // before the placeholder or new art is set.
                albumArtImage.Source = null;
                if (!String.IsNullOrEmpty(info.GetAlbumArtUrl()))
                {
                    albumArtImage.Source = LoadImage(info.GetAlbumArtUrl());
                }
                else
                {
                    albumArtImage.Source = _noAlbumImage;
                }
                browserView.Visibility = Visibility.Hidden;
                expandLabel.Visibility = Visibility.Hidden;
                expandImage.Visibility = Visibility.Hidden;
                albumArtImage.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Writes the queued next track into currentTrackLabel in the same "Artist → Title" form,
        /// or a decoded fallback text when the controller has none.
        /// </summary>
        private void GetFollowingTrackInfoName()
        {
            TrackInfo nextTrackInfo = _player.GetNextTrack();
            if (nextTrackInfo != null)
            {
                currentTrackLabel.Content = (String.IsNullOrEmpty(nextTrackInfo.Artist) ? nextTrackInfo.Title : nextTrackInfo.Artist + " → " + nextTrackInfo.Title);
            }
            else
            {
                currentTrackLabel.Content = TextResolver.Decode("qPQZ");
            }
        }

        /// <summary>
        /// Clears any menu left on the tree by a friend right-click, then focuses the tree item
        /// under the click. Handled stops the event from reaching other handlers.
        /// </summary>
        private void _tvtvHits_MouseLeftButtonUp(object aSender, MouseButtonEventArgs e)
        {
            navigationTree.ContextMenu = null;

            var treeViewItem = FindAnchestor<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (treeViewItem != null)
            {
                treeViewItem.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Walks up visual parents until one whose exact runtime type is T, so subclasses of T do
        /// not match. It returns null when the root is passed without a match.
        /// </summary>
        static DependencyObject FindAnchestor<T>(DependencyObject current)
        {
            while (current != null && current.GetType() != typeof(T))
            {
                current = VisualTreeHelper.GetParent(current);
            }

            return current;
        }

        private void _tvItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Used for custom playlist and friend items, whose Tag is the playlist key; the GridType
        /// argument does not change which list is shown.
        /// </summary>
        private void _tvItemAllMusic_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowTrackList((TreeViewItem) sender, GridType.CustomPlayList);
        }

        private void _tvItemPartners_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowTrackList((TreeViewItem) sender, GridType.Friends);
        }

        /// <summary>
        /// Attached as the right-click handler of friend items. While signed in, sending the
        /// current track needs a track playing whose Type is not 0, and sending selected tracks
        /// needs a selection. While signed out, every item is disabled and the add-friend item
        /// shows a decoded sign-in text.
        /// </summary>
        private void _tvtvHits_MouseLeftButtonUp2(object aSender, MouseButtonEventArgs e)
        {
            var contextMenu = new ContextMenu();

            var mSendCurrent = new MenuItem
                                   {
                                       Header = TextResolver.Decode("lZQ[\u001FLPQX\u001F\\JMMZQKSF\u001FOS^FVQX")
                                   };
            mSendCurrent.Click += _tvHitsHeader_MouseLeftButtonUp_GrabPopularTracksToReceivedGroup;
            contextMenu.Items.Add(mSendCurrent);

            var mSendSelected = new MenuItem
                                    {
                                        Header = TextResolver.Decode("lZQ[\u001FLZSZ\\KZ[\u001FLPQXL")
                                    };
            mSendSelected.Click += _tvHitsHeader_MouseLeftButtonUp_GrabPartnerTracksToReceivedGroup;
            contextMenu.Items.Add(mSendSelected);

            var mAddPartner = new MenuItem
                                  {
                                      Header = TextResolver.Decode("~[[\u001F^\u001FYMVZQ[")
                                  };
            mAddPartner.Click += AddPartnerMenuHandler;
            contextMenu.Items.Add(mAddPartner);

            if (_userSession != null)
            {
                // The || short-circuits, so CurrentTrack is read only when the state is IsPlaying.
                if (_currentPlayingState != PlayerState.IsPlaying || _player.CurrentTrack.Type == 0)
                {
                    mSendCurrent.IsEnabled = false;
                }
                if (_trackGrid.SelectedTracks == null || !_trackGrid.SelectedTracks.Any())
                {
                    mSendSelected.IsEnabled = false;
                }
            }
            else
            {
                mSendCurrent.IsEnabled = false;
                mSendSelected.IsEnabled = false;
                mAddPartner.Header = TextResolver.Decode("lVXQ\u001FVQ\u001FKP\u001F^[[\u001F^\u001FYMVZQ[");
                mAddPartner.Click += _mi_LogIn_Click;
                mAddPartner.IsEnabled = false;
            }

            navigationTree.ContextMenu = contextMenu;
        }

        /// <summary>
        /// Gives the clicked node a single add-friend item, disabled with a sign-in caption while
        /// signed out.
        /// </summary>
        private void _tvtvReceivedByPartner_MouseLeftButtonUp(object aSender, MouseButtonEventArgs e)
        {
            var contextMenu = new ContextMenu();

            var mAddPartner = new MenuItem
                                  {
                                      Header = TextResolver.Decode("~[[\u001F^\u001FYMVZQ[")
                                  };
            mAddPartner.Click += AddPartnerMenuHandler;
            if (_userSession == null)
            {
                mAddPartner.Header = TextResolver.Decode("lVXQ\u001FVQ\u001FKP\u001F^[[\u001F^\u001FYMVZQ[");
                mAddPartner.Click += _mi_LogIn_Click;
                mAddPartner.IsEnabled = false;
            }
            contextMenu.Items.Add(mAddPartner);

            ((TreeViewItem) aSender).ContextMenu = contextMenu;
        }

        /// <summary>
        /// Right-click menu for the playlists root: one item that creates a numbered playlist.
        /// </summary>
        private void PlaylistsNode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var contextMenu = new ContextMenu();

            var mNewPlaylist = new MenuItem
                                   {
                                       Header = TextResolver.Decode("qZH\u001FoS^FSVLK")
                                   };
            mNewPlaylist.Click += NewPlaylist_Click;
            contextMenu.Items.Add(mNewPlaylist);

            ((TreeViewItem) sender).ContextMenu = contextMenu;
        }

        /// <summary>
        /// The rename and delete handlers act on navigationTree.SelectedItem rather than on this
        /// sender, so the clicked playlist is expected to be the selected one.
        /// </summary>
        private void PlaylistItem_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var contextMenu = new ContextMenu();

            var mRename = new MenuItem
                              {
                                  Header = TextResolver.Decode("mZQ^RZ")
                              };
            mRename.Click += RenamePlaylist_Click;
            contextMenu.Items.Add(mRename);

            var mAddMusic = new MenuItem
                                {
                                    Header = TextResolver.Decode("~[[\u001FrJLV\\\u001FYMPR\u001F|PROJKZM")
                                };
            mAddMusic.Click += AddMusicFromComputer_Click;
            contextMenu.Items.Add(mAddMusic);

            var mDelete = new MenuItem
                              {
                                  Header = TextResolver.Decode("{ZSZKZ")
                              };
            mDelete.Click += DeletePlaylist_Click;
            contextMenu.Items.Add(mDelete);

            ((TreeViewItem) sender).ContextMenu = contextMenu;
        }

        private void GroupItem_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var contextMenu = new ContextMenu();

            var mAddMusic = new MenuItem
                                {
                                    Header = TextResolver.Decode("~[[\u001FrJLV\\\u001FYMPR\u001F|PROJKZM")
                                };
            mAddMusic.Click += AddMusicFromComputer_Click;
            contextMenu.Items.Add(mAddMusic);

            ((TreeViewItem) sender).ContextMenu = contextMenu;
        }

        /// <summary>
        /// PreviewKeyDown tunnels from the tree item to the rename TextBox inside its header, so
        /// the _isRenaming check is what keeps Delete inside the box from removing the playlist.
        /// </summary>
        private void PlaylistItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Delete == e.Key && !_isRenaming)
            {
                DeletePlaylist((TreeViewItem) sender);
            }
        }

        /// <summary>
        /// Uses the selected tree node as the friend; its Tag must contain the decoded marker
        /// character, and tracks must be selected before the send-request overlay opens.
        /// </summary>
        private void _tvHitsHeader_MouseLeftButtonUp_GrabPartnerTracksToReceivedGroup(object aSender, RoutedEventArgs e)
        {
            var menuHeaderItem = (TreeViewItem) navigationTree.SelectedItem;
            if (menuHeaderItem.Tag.ToString().IndexOf(TextResolver.Decode("\u007F")) > -1 && _trackGrid.SelectedTracks != null && _trackGrid.SelectedTracks.Any())
            {
                var control = new Control_SendFriendMusicRequest(_userSession, menuHeaderItem.Tag.ToString(), _trackGrid.SelectedTracks, _musicServiceClient);
                control.IsShown = true;
                overlayGrid.Children.Add(control);
            }
        }

        private void RenamePlaylist_Click(object sender, RoutedEventArgs e)
        {
            SetRenameMode(true, (TreeViewItem) navigationTree.SelectedItem, false);
        }

        private void DeletePlaylist_Click(object sender, RoutedEventArgs e)
        {
            DeletePlaylist((TreeViewItem) navigationTree.SelectedItem);
        }

        /// <summary>
        /// Asks for confirmation using the name kept in the header StackPanel's Tag. Only on Yes
        /// does the controller delete that playlist under _appFolder and the node leave the tree.
        /// </summary>
        private void DeletePlaylist(TreeViewItem item)
        {
            if (MessageBox.Show(string.Concat(TextResolver.Decode("~MZ\u001FFPJ\u001FLJMZ\u001FFPJ\u001FH^QK\u001FKP\u001F[ZSZKZ\u001FOS^FSVLK\u001F\u0018"), ((StackPanel) item.Header).Tag, TextResolver.Decode("\u0018\u001F\0")),
                                TextResolver.Decode("{ZSZKZ\u001FoS^FSVLK"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                _player.DeletePlayList(_appFolder, ((StackPanel) item.Header).Tag.ToString());
                playlistsNode.Items.Remove(item);
            }
        }

        /// <summary>
        /// Relies on the PushTvStack header layout: Children[0] is the display TextBlock and
        /// Children[1] is the rename TextBox. Editing shows and focuses the box. Cancel copies the
        /// old name back into it, and commit validates the new name and renames the node, its Tags
        /// and the stored playlist together.
        /// </summary>
        private void SetRenameMode(bool isEditing, TreeViewItem aSender, bool isCancel)
        {
            var stack = aSender.Header as StackPanel;
            _isRenaming = isEditing;
            if (isEditing)
            {
                ((TextBlock) (stack.Children[0])).Visibility = Visibility.Collapsed;
                ((TextBox) (stack.Children[1])).Visibility = Visibility.Visible;
                ((TextBox) (stack.Children[1])).Focus();
                return;
            }
            if (isCancel)
            {
                ((TextBox) (stack.Children[1])).Text = ((TextBlock) (stack.Children[0])).Text;
            }
            else
            {
                string oldName = ((TextBlock) (stack.Children[0])).Text;
                string newName = ((TextBox) (stack.Children[1])).Text;
                // An unchanged name returns at once, before the visibility reset at the end of
                // this method.
                if (oldName == newName)
                {
                    return;
                }
                // Removes characters Windows does not allow in file names; for example "Rock/Pop?"
                // becomes "RockPop".
                newName = Regex.Replace(newName, "[\\\\/:*?\"<>|]", "");
                // The comparison ignores case and includes this playlist itself, so a case-only
                // change such as "rock" to "Rock" matches its own entry and is rejected.
                foreach (TreeViewItem item in playlistsNode.Items)
                {
                    if (((StackPanel) item.Header).Tag.ToString().ToLower() == newName.ToLower())
                    {
                        return;
                    }
                }
                // Stripping can leave an empty name, as with "???", or one equal to the old name;
                // either case skips the rename.
                if (oldName != newName && !String.IsNullOrEmpty(newName))
                {
                    ((TextBlock) (stack.Children[0])).Text = newName;
                    // Both Tags change with the text: the StackPanel Tag is the name used for
                    // menus and sorting, and the item Tag is the key passed to the controller.
                    stack.Tag = newName;
                    aSender.Tag = newName;
                    _player.RenamePlayList(_appFolder, oldName, newName);
                    playlistsNode.Items.Refresh();
                }
            }
            ((TextBlock) (stack.Children[0])).Visibility = Visibility.Visible;
            ((TextBox) (stack.Children[1])).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sends only the playing track, wrapped in a one-item list, to the friend selected in the
        /// tree.
        /// </summary>
        private void _tvHitsHeader_MouseLeftButtonUp_GrabPopularTracksToReceivedGroup(object sender, RoutedEventArgs e)
        {
            var menuHeaderItem = (TreeViewItem) navigationTree.SelectedItem;
            if (menuHeaderItem.Tag.ToString().IndexOf(TextResolver.Decode("\u007F")) > -1 && _player.CurrentTrack != null)
            {
                IList<TrackInfo> tis = new List<TrackInfo>();
                tis.Add(_player.CurrentTrack);
                var control = new Control_SendFriendMusicRequest(_userSession, menuHeaderItem.Tag.ToString(), tis, _musicServiceClient);
                control.IsShown = true;
                overlayGrid.Children.Add(control);
            }
        }

        /// <summary>
        /// Takes the grid's next track, or its first when at the end, selects it, and recomputes
        /// the queued NextTrack from the new selection before playing.
        /// </summary>
        private void mNext_Click(object sender, MouseButtonEventArgs e)
        {
            TrackInfo track = _trackGrid.GetNextTrackOrFirst();
            _trackGrid.SelectTrack(track);
            SelectCurrentTrack();
            _player.Play(track);
        }

        /// <summary>
        /// Shows the pause image first, then pauses and switches back to the play image only when
        /// the last known state is IsPlaying.
        /// </summary>
        private void _home_PausePlayButton_Click(object sender, MouseButtonEventArgs e)
        {
            playButtonImage.Visibility = Visibility.Hidden;
            pauseButtonImage.Visibility = Visibility.Visible;
            if (_currentPlayingState == PlayerState.IsPlaying)
            {
                _player.Pause();
                playButtonImage.Visibility = Visibility.Visible;
                pauseButtonImage.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Plays the queued NextTrack after selecting it in the grid. SelectCurrentTrack runs after
        /// the selection moves, so the queue is recomputed from the track that is about to play.
        /// </summary>
        private void mPrevious_Click(object sender, MouseButtonEventArgs e)
        {
            TrackInfo track = _player.NextTrack;
            _trackGrid.SelectTrack(track);
            SelectCurrentTrack();
            _player.Play(track);
        }

        /// <summary>
        /// Calls Resume for any last known state except IsPaused, showing the pause image; in the
        /// IsPaused state only the play image is shown.
        /// </summary>
        private void _playTrackOrPlaylist_Click(object sender, MouseButtonEventArgs e)
        {
            playButtonImage.Visibility = Visibility.Visible;
            pauseButtonImage.Visibility = Visibility.Hidden;
            if (_currentPlayingState != PlayerState.IsPaused)
            {
                _player.Resume();
                playButtonImage.Visibility = Visibility.Hidden;
                pauseButtonImage.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Playlists saved in _appFolder become tree nodes first. When the configuration file
        /// exists, shuffle, login fields, repeat and favorite slots are restored and a saved login
        /// is signed in, then the main list is shown. Without the file, the Popular list is shown
        /// instead.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _player.LoadPlayLists(_appFolder);

            foreach (CustomPlayList playlist in _player.UserPlayLists)
            {
                PushTvStack(playlist);
            }

            if (File.Exists(string.Format(TextResolver.Decode("D\u000FB~OO|PQYVX\u0011SK\\"), AppDomain.CurrentDomain.BaseDirectory)))
            {
                _appConfig = ConfigStorage.Load<ApplicationConfiguration>(string.Format(TextResolver.Decode("D\u000FB~OO|PQYVX\u0011SK\\"), AppDomain.CurrentDomain.BaseDirectory));
                if (_appConfig.MusicManagerRandomMode)
                {
                    // Calls the shuffle-on handler so both the controller's mode and the shuffle
                    // images are updated.
                    _bShuffle_On_MouseDown(null, null);
                }
                if (_appConfig.UserLogin != null)
                {
                    emailTextBox.Text = _appConfig.UserLogin.Email;
                    passwordBox.Password = _appConfig.UserLogin.Password;
                }
                if (_appConfig.MusicManagerRepeatMode)
                {
                    _player.RepeatMode = true;
                    _bRepeat_On_MouseDown(null, null);
                }

                // Slots 1 to 6 are read by index, so FavoriteTracks needs at least seven entries
                // when it is not empty; entry 0 is not read here.
                if (_appConfig.FavoriteTracks.Any())
                {
                    if (!String.IsNullOrEmpty(_appConfig.FavoriteTracks[1].Source))
                    {
                        // A slot holding a track gets the decoded "selected" button template and
                        // an "Artist → Title" tooltip.
                        favoriteSlot1.Template = (ControlTemplate) FindResource(TextResolver.Decode("lZSZ\\KZ[xS^LL}JKKPQ"));
                        favoriteSlot1.ToolTip = _appConfig.FavoriteTracks[1].Artist + " → " + _appConfig.FavoriteTracks[1].Title;
                    }
                    if (!String.IsNullOrEmpty(_appConfig.FavoriteTracks[2].Source))
                    {
                        favoriteSlot2.Template = (ControlTemplate) FindResource(TextResolver.Decode("lZSZ\\KZ[xS^LL}JKKPQ"));
                        favoriteSlot2.ToolTip = _appConfig.FavoriteTracks[2].Artist + " → " + _appConfig.FavoriteTracks[2].Title;
                    }
                    if (!String.IsNullOrEmpty(_appConfig.FavoriteTracks[3].Source))
                    {
                        favoriteSlot3.Template = (ControlTemplate) FindResource(TextResolver.Decode("lZSZ\\KZ[xS^LL}JKKPQ"));
                        favoriteSlot3.ToolTip = _appConfig.FavoriteTracks[3].Artist + " → " + _appConfig.FavoriteTracks[3].Title;
                    }
                    if (!String.IsNullOrEmpty(_appConfig.FavoriteTracks[4].Source))
                    {
                        favoriteSlot4.Template = (ControlTemplate) FindResource(TextResolver.Decode("lZSZ\\KZ[xS^LL}JKKPQ"));
                        favoriteSlot4.ToolTip = _appConfig.FavoriteTracks[4].Artist + " → " + _appConfig.FavoriteTracks[4].Title;
                    }
                    if (!String.IsNullOrEmpty(_appConfig.FavoriteTracks[5].Source))
                    {
                        favoriteSlot5.Template = (ControlTemplate) FindResource(TextResolver.Decode("lZSZ\\KZ[xS^LL}JKKPQ"));
                        favoriteSlot5.ToolTip = _appConfig.FavoriteTracks[5].Artist + " → " + _appConfig.FavoriteTracks[5].Title;
                    }
                    if (!String.IsNullOrEmpty(_appConfig.FavoriteTracks[6].Source))
                    {
                        favoriteSlot6.Template = (ControlTemplate) FindResource(TextResolver.Decode("lZSZ\\KZ[xS^LL}JKKPQ"));
                        favoriteSlot6.ToolTip = _appConfig.FavoriteTracks[6].Artist + " → " + _appConfig.FavoriteTracks[6].Title;
                    }
                }
                try
                {
                    if (_appConfig.UserLogin != null)
                        _musicServiceClient.SignIn(_appConfig.UserLogin.Email, _appConfig.UserLogin.Password);
                    if (_userSession != null)
                        _musicServiceClient.SignOut(_userSession);
                }
                catch (Exception)
                {
                    throw;
                }
                ShowTrackList(mainNode, GridType.Main);
            }
            else
            {
                ShowTrackList(popularNode, GridType.Popular);
            }
        }

        /// <summary>
        /// Copies the controller's current shuffle and repeat modes into the configuration, then
        /// saves playlists and configuration before signing out an active session.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                _appConfig.MusicManagerRandomMode = _player.RandomMode;
                _appConfig.MusicManagerRepeatMode = _player.RepeatMode;

                _player.SavePlayLists(_appFolder);

                ConfigStorage.Save(string.Format(TextResolver.Decode("D\u000FB~OO|PQYVX\u0011SK\\"), AppDomain.CurrentDomain.BaseDirectory), _appConfig);
                if (_userSession != null)
                    _musicServiceClient.SignOut(_userSession);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void musicManager_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void musicManager_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// DragMove throws unless the left button is down, hence the check.
        /// </summary>
        private void _mSackright_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Turns repeat off and shows the image that turns it back on; the on handler below is the
        /// mirror image.
        /// </summary>
        private void _bRepeat_Off_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _player.RepeatMode = false;
            repeatOffImage.Visibility = Visibility.Hidden;
            repeatOffIndicator.Visibility = Visibility.Hidden;
            repeatOnImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Changing shuffle changes how the next track is chosen, so the next-track label is
        /// refreshed.
        /// </summary>
        private void _bShuffle_Off_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _player.RandomMode = false;
            shuffleOffImage.Visibility = Visibility.Hidden;
            shuffleOffIndicator.Visibility = Visibility.Hidden;
            shuffleOnImage.Visibility = Visibility.Visible;

            GetFollowingTrackInfoName();
        }

        private void _bRepeat_On_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _player.RepeatMode = true;
            repeatOffImage.Visibility = Visibility.Visible;
            repeatOffIndicator.Visibility = Visibility.Visible;
            repeatOnImage.Visibility = Visibility.Hidden;
        }

        private void _bShuffle_On_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _player.RandomMode = true;
            shuffleOffImage.Visibility = Visibility.Visible;
            shuffleOffIndicator.Visibility = Visibility.Visible;
            shuffleOnImage.Visibility = Visibility.Hidden;

            GetFollowingTrackInfoName();
        }

        /// <summary>
        /// Filters on KeyDown, which fires before the key's character reaches Text. When "ab" is
        /// typed, the filter on pressing b still uses "a". Escape or an empty box clears the
        /// filter, and Return is marked handled.
        /// </summary>
        private void _tb_SearchTrackbox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = false;
            if (e.Key == Key.Escape || String.IsNullOrEmpty(filterTextBox.Text))
            {
                _trackGrid.ClearFilter();
                filterTextBox.Text = "";
            }
            else
            {
                _trackGrid.FilterTracks(filterTextBox.Text);
            }
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Attached to the rename box's KeyUp in PushTvStack. The box's parent is the header
        /// StackPanel, whose parent is the playlist TreeViewItem. Escape cancels, and Return
        /// commits only when the box is not empty.
        /// </summary>
        private void tbGroupItemChildHeader_TextChanged(object sender, KeyEventArgs e)
        {
            e.Handled = false;
            var tb = (TextBox) sender;
            if (e.Key == Key.Escape)
            {
                SetRenameMode(false, (TreeViewItem) ((StackPanel) (tb.Parent)).Parent, true);
                e.Handled = true;
            }
            if (e.Key == Key.Return && tb.Text.Length > 0)
            {
                SetRenameMode(false, (TreeViewItem) ((StackPanel) (tb.Parent)).Parent, false);
                e.Handled = true;
            }
        }

        private void tbGroupItemChildHeader_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = false;
            var tb = (TextBox) sender;
            if (e.Key == Key.Escape)
            {
                SetRenameMode(false, (TreeViewItem) ((StackPanel) (tb.Parent)).Parent, true);
                e.Handled = true;
            }
            if (e.Key == Key.Return && tb.Text.Length > 0)
            {
                SetRenameMode(false, (TreeViewItem) ((StackPanel) (tb.Parent)).Parent, false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Losing focus cancels any uncommitted rename, restoring the old name in the box.
        /// </summary>
        public void OnRenameBoxLostFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var tb = (TextBox) sender;
            SetRenameMode(false, (TreeViewItem) ((StackPanel) tb.Parent).Parent, true);
        }

        /// <summary>
        /// Return switches to the search list, empties the grid and hands the query text to the
        /// controller; Escape returns to the main list and clears the box.
        /// </summary>
        private void tbtbSearch_TrackBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = false;
            if (e.Key == Key.Return)
            {
                ShowTrackList(searchNode, GridType.Search);
                _trackGrid.ClearTracks();

                _player.Search(searchTextBox.Text);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                ShowTrackList(mainNode, GridType.Main);
                searchTextBox.Text = "";
            }
        }

        private void _bMinimize_Uptop_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void _bFullMaxView_Uptop_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Maximized)
                WindowState = System.Windows.WindowState.Normal;
            else
                WindowState = System.Windows.WindowState.Maximized;
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        private void _bCloseProgram_Uptop_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Turns off script error dialogs for the browser and tells the controller the browser has
        /// finished loading.
        /// </summary>
        private void WebBrowserPlayer_Navigated(object sender, NavigationEventArgs e)
        {
            BrowserHelper.SetSilent((WebBrowser) sender, true);
            _player.IsBrowserLoading = false;
        }

        /// <summary>
        /// Finds the smallest positive integer not already used as a playlist Tag and creates a
        /// custom playlist with that name. For example, with Tags "1", "2" and "4" the loop stops
        /// at 3.
        /// </summary>
        private void NewPlaylist_Click(object sender, RoutedEventArgs e)
        {
            int index = 0;
            bool isFound = false;
            while (true)
            {
                index++;
                foreach (TreeViewItem item in playlistsNode.Items)
                {
                    if (item.Tag.ToString().ToLower() == index.ToString().ToLower())
                    {
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                {
                    break;
                }
                isFound = false;
            }

            CustomPlayList playlist = _player.AddPlayList(GridType.CustomPlayList, "", index.ToString(), "", "");
            PushTvStack(playlist);
        }

        /// <summary>
        /// Opens a folder picker that starts at the last used folder when it still exists. A chosen
        /// folder is stored as LastFolderAccessed. AddFolder is called after the dialog closes
        /// whatever the result, with selectedPath still null on cancel.
        /// </summary>
        private void AddMusicFromComputer_Click(object sender, RoutedEventArgs e)
        {
            string selectedPath = null;
            try
            {
                using (var dialog = new WinForms.FolderBrowserDialog())
                {
                    dialog.Description = TextResolver.Decode("lZSZ\\K\u001FKWZ\u001F[VMZ\\KPMF\u001FHWZMZ\u001FFPJ\u001FHPJS[\u001FSVTZ\u001FKP\u001FLZ^M\\W\u001FYPM\u001FRJLV\\\u001F^Q[\u001F^[[\u001FKP\u001FKWZ\u001F\\JMMZQK\u001FOS^FSVLK\u0011");
                    if (!String.IsNullOrEmpty(_appConfig.LastFolderAccessed) && Directory.Exists(_appConfig.LastFolderAccessed))
                    {
                        dialog.SelectedPath = _appConfig.LastFolderAccessed;
                    }
                    dialog.ShowNewFolderButton = true;
                    WinForms.DialogResult result = dialog.ShowDialog();
                    if (result == WinForms.DialogResult.OK)
                    {
                        selectedPath = dialog.SelectedPath;
                        _appConfig.LastFolderAccessed = dialog.SelectedPath;
                    }
                    _player.AddFolder(selectedPath);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void _mi_Empty_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// While signed out, opens the login popup and returns null, which callers treat as no
        /// menu. While signed in, returns add-friend and sign-out items.
        /// </summary>
        private ContextMenu _GetContextMenu()
        {
            if (_userSession == null)
            {
                UserLogin();
                return null;
            }

            var contextMenu = new ContextMenu();

            var mAddPartner = new MenuItem
                                  {
                                      Header = TextResolver.Decode("~[[\u001F^\u001FYMVZQ[")
                                  };
            mAddPartner.Click += AddPartnerMenuHandler;
            contextMenu.Items.Add(mAddPartner);
            var mSignOut = new MenuItem
                               {
                                   Header = TextResolver.Decode("lVXQ\u001FPJK")
                               };
            mSignOut.Click += _mi_SignOut_Click;
            contextMenu.Items.Add(mSignOut);
            return contextMenu;
        }

        /// <summary>
        /// Menu for the settings label: create a numbered playlist, or add music from a folder.
        /// </summary>
        private ContextMenu _GetPartnerTreeViewContextMenu()
        {
            var contextMenu = new ContextMenu();

            var mNewPlaylist = new MenuItem
                                   {
                                       Header = TextResolver.Decode("qZH\u001FoS^FSVLK")
                                   };
            mNewPlaylist.Click += NewPlaylist_Click;
            contextMenu.Items.Add(mNewPlaylist);
            var mAddMusic = new MenuItem
                                {
                                    Header = TextResolver.Decode("~[[\u001FrJLV\\\u001FYMPR\u001F|PROJKZM")
                                };
            mAddMusic.Click += AddMusicFromComputer_Click;
            contextMenu.Items.Add(mAddMusic);

            return contextMenu;
        }

        /// <summary>
        /// Builds a playlist node whose header StackPanel holds the display TextBlock first and the
        /// hidden rename TextBox second. SetRenameMode depends on that order. The name is stored in
        /// the item Tag as the controller key and in the StackPanel Tag for menus, sorting and
        /// deletion.
        /// </summary>
        private void PushTvStack(CustomPlayList playTrackingList)
        {
            var item = new TreeViewItem();
            item.Tag = playTrackingList.Name;

            var stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;

            var textBlock = new TextBlock();
            textBlock.Text = playTrackingList.Name;
            textBlock.Foreground = Brushes.LightGray;
            textBlock.Padding = new Thickness(5, 0, 0, 0);
            stack.Children.Add(textBlock);

            var textBox = new TextBox();
            textBox.BorderBrush = Brushes.Transparent;
            textBox.Background = Brushes.Transparent;
            textBox.Foreground = Brushes.White;
            textBox.Text = playTrackingList.Name;
            // Rename text is limited to 25 characters; Return and Tab are not inserted so they
            // reach the key handlers.
            textBox.MaxLength = 25;
            textBox.Height = 20;
            textBox.Visibility = Visibility.Collapsed;
            textBox.AcceptsReturn = false;
            textBox.AcceptsTab = false;
            textBox.KeyUp += tbGroupItemChildHeader_TextChanged;
            textBox.LostFocus += OnRenameBoxLostFocus;
            stack.Children.Add(textBox);

            stack.Tag = playTrackingList.Name;
            item.Header = stack;
            item.Padding = new Thickness(2, 1, 2, 1);
            item.MouseLeftButtonUp += _tvItemAllMusic_MouseLeftButtonUp;
            item.PreviewMouseRightButtonUp += PlaylistItem_PreviewMouseRightButtonUp;
            item.PreviewKeyDown += PlaylistItem_PreviewKeyDown;
            item.Foreground = Brushes.White;
            item.Tag = playTrackingList.Name;
            playlistsNode.Items.Add(item);
            playlistsNode.IsExpanded = true;
        }

        /// <summary>
        /// Registers a Friends playlist named by the friend's id unless one with that name exists.
        /// It then adds a node whose Tag is the id and whose header is the display name.
        /// </summary>
        private void AddFriendNode(string name, string friendsId, Brush brushColor)
        {
            if (!_player.PlayLists.Where(p => p.Name == friendsId).Any())
            {
                _player.AddPlayList(GridType.Friends, friendsId, friendsId, "", "");
            }

            var item = new TreeViewItem();
            item.Tag = friendsId;
            item.Header = name;
            item.Padding = new Thickness(2, 3, 2, 0);
            item.MouseRightButtonUp += _tvtvHits_MouseLeftButtonUp2;
            item.MouseLeftButtonUp += _tvItemAllMusic_MouseLeftButtonUp;
            item.Foreground = brushColor;
            friendsNode.Items.Add(item);
            friendsNode.IsExpanded = true;
        }

        /// <summary>
        /// Greys every friend node; called when a sign-in fails while the login popup is closed.
        /// </summary>
        private void ColorTvStack()
        {
            Brush brushColor = Brushes.Gray;
            foreach (TreeViewItem item in friendsNode.Items)
            {
                item.Foreground = brushColor;
            }
        }

        /// <summary>
        /// Reorders friends so white (online) nodes come first and the rest follow, keeping the
        /// original order within each group. The check compares by reference with Brushes.White,
        /// the brush AddToTvStack assigns.
        /// </summary>
        private void SortTvStack()
        {
            var items = friendsNode.Items;
            IList<TreeViewItem> newCopy = new List<TreeViewItem>();
            IList<TreeViewItem> endCopy = new List<TreeViewItem>();
            foreach (TreeViewItem item in items)
            {
                if (item.Foreground == Brushes.White)
                {
                    newCopy.Add(item);
                }
                else
                {
                    endCopy.Add(item);
                }
            }

            friendsNode.Items.Clear();

            foreach (TreeViewItem item in newCopy)
            {
                friendsNode.Items.Add(item);
            }

            foreach (TreeViewItem item in endCopy)
            {
                friendsNode.Items.Add(item);
            }
        }

        /// <summary>
        /// Adds names to the left panel.
        /// </summary>
        /// <param name="name">Name to Display on Menu Item</param>
        /// <param name="friendsId">Friend's ID</param>
        /// <param name="status">1 shows the friend grayed out.</param>
        private void AddToTvStack(string name, string friendsId, int status)
        {
            // Status 1 gives gray and any other value gives white. On the UI thread an existing
            // node with this id is recolored, and otherwise a new node is added. Off the UI
            // thread, adding the node is queued on the dispatcher.
            Brush brushColor = Brushes.White;
            if (status == 1)
            {
                brushColor = Brushes.Gray;
            }

            if (friendsNode.Dispatcher.CheckAccess())
            {
                var item = friendsNode.Items.Cast<TreeViewItem>().Where(p => p.Tag.ToString() == friendsId).FirstOrDefault();
                if (item != null)
                {
                    item.Foreground = brushColor;
                    return;
                }

                AddFriendNode(name, friendsId, brushColor);
            }
            else
            {
                friendsNode.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() => AddFriendNode(name, friendsId, brushColor)));
            }
        }

        /// <summary>
        /// Removes only the first friend node whose Tag equals the given value; an unknown value
        /// does nothing.
        /// </summary>
        private void ClearFriendTvStack(string name)
        {
            var item = friendsNode.Items.Cast<TreeViewItem>().Where(p => p.Tag.ToString() == name).FirstOrDefault();
            if (item != null)
                friendsNode.Items.Remove(item);
        }

        private void _sPartnerController_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var contextMenu = _GetPartnerTreeViewContextMenu();
            if (contextMenu != null)
            {
                contextMenu.PlacementTarget = settingsMenuLabel;
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// While offline, shows a decoded message in the title label instead of a menu. Otherwise
        /// it opens the account menu below the user name, or the login popup when signed out.
        /// </summary>
        private void _sPartnerController_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            if (!_appState.IsOnline)
            {
                titleLabel.Content = TextResolver.Decode("fPJ\u001F^MZ\u001FQPK\u001F\\PQQZ\\KZ[\u001FKP\u001FKWZ\u001FVQKZMQZK\u0011");
                return;
            }
            var contextMenu = _GetContextMenu();
            if (contextMenu != null)
            {
                contextMenu.PlacementTarget = userNameLabel;
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// No popup is opened while a sign-in is already running; StaysOpen false closes it when
        /// the user clicks elsewhere.
        /// </summary>
        private void ShowLoginPopup()
        {
            if (!_appState.IsOnline)
            {
                titleLabel.Content = TextResolver.Decode("fPJ\u001F^MZ\u001FQPK\u001F\\PQQZ\\KZ[\u001FKP\u001FKWZ\u001FVQKZMQZK\u0011");
                return;
            }
            if (!_musicServiceClient.IsSigningIn)
            {
                loginPopup.Placement = PlacementMode.Center;
                loginPopup.StaysOpen = false;
                loginPopup.IsOpen = true;
            }
        }

        private void UserLogin()
        {
            ShowLoginPopup();
        }

        /// <summary>
        /// Stops the ping timer before signing out so no friend poll starts with the ending
        /// session.
        /// </summary>
        private void _mi_SignOut_Click(object sender, RoutedEventArgs e)
        {
            if (!_musicServiceClient.IsSigningIn)
            {
                _pingTimer.Enabled = false;
                _musicServiceClient.SignOut(_userSession);
            }
        }

        private void AddPartnerMenuHandler(object sender, RoutedEventArgs e)
        {
            if (!_musicServiceClient.IsSigningIn && _userSession != null)
            {
                addFriendsControl.IsShown = true;
            }
        }

        private void _mi_LogIn_Click(object sender, RoutedEventArgs e)
        {
            ShowLoginPopup();
        }

        /// <summary>
        /// Starts a sign-in with the typed credentials; the result arrives later through
        /// ServiceSignInReceived.
        /// </summary>
        private void LogInButton_Click(object sender, RoutedEventArgs e)
        {
            loginMessageLabel.Foreground = Brushes.Yellow;
            loginMessageLabel.Content = "";
            _musicServiceClient.SignIn(emailTextBox.Text, passwordBox.Password);
        }

        /// <summary>
        /// A non-null session means success. The friend list is cleared before the first fetch,
        /// polling starts, and the credentials in the login boxes are saved to the configuration.
        /// Null shows a decoded failure text, in the popup when it is open, or greys the friends
        /// otherwise. It also clears the saved login, so a later start finds no UserLogin to sign
        /// in with.
        /// </summary>
        private void _musicServiceClient_ServiceSignInReceived(UserSession userSession)
        {
            _userSession = userSession;
            if (userSession != null)
            {
                friendsNode.Items.Clear();

                addFriendsControl.Session = userSession;
                userNameLabel.Content = userSession.DisplayName + " ☻";
                loginPopup.IsOpen = false;
                _musicServiceClient.GetFriendLines(userSession);
                _pingTimer.Enabled = true;

                _appConfig.UserLogin = new Core.UserLogin
                                           {
                                               Email = emailTextBox.Text,
                                               Password = passwordBox.Password
                                           };
                loginMessageLabel.Content = "";
            }
            else
            {
                userNameLabel.Content = TextResolver.Decode("sPXVQ");
                if (loginPopup.IsOpen)
                {
                    loginMessageLabel.Foreground = Brushes.Orange;
                    loginMessageLabel.Content = TextResolver.Decode("sPXVQ\u001Fy^VSZ[");
                }
                else
                {
                    ColorTvStack();
                }

                _appConfig.UserLogin = null;
            }
        }

        /// <summary>
        /// Runs on a timer thread. It disables itself before each fetch, and
        /// ServiceMediaMessagesReceived re-enables it, so polls are spaced five seconds after each
        /// reply rather than overlapping.
        /// </summary>
        private void _pingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_userSession != null && !_musicServiceClient.IsFetchingFriendLines)
            {
                _pingTimer.Enabled = false;
                _musicServiceClient.GetFriendLines(_userSession);
            }
        }

        /// <summary>
        /// The friend tree belongs to the UI thread, so the lines are handled through
        /// Dispatcher.BeginInvoke. The timer is re-enabled while signed in even when no lines came
        /// back.
        /// </summary>
        private void _musicServiceClient_ServiceMediaMessagesReceived(IList<String> items)
        {
            if (items != null)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       (Action) (() => PartnerMatchNameMenuItemsCallback(items)));
            }

            if (_userSession != null)
            {
                _pingTimer.Enabled = true;
            }
        }

        /// <summary>
        ///   Adds or greys each friend and puts the tracks a friend sent into that friend's list.
        /// </summary>
        /// <param name="lines"> friendEmail, displayName and status joined by tabs; a sent track adds its source, artist, title and type. </param>
        private void PartnerMatchNameMenuItemsCallback(IList<string> lines)
        {
            // Each line needs at least three tab-separated fields, and the status must be an
            // integer for Convert.ToInt32. A line with more than six fields also adds one track to
            // that friend's list. For example, "id\tAnn\t0\tsong.mp3\tArtist\tSong\t0" shows Ann
            // in white and adds one song.
            foreach (string line in lines)
            {
                string[] fields = line.Split('\t');
                AddToTvStack(fields[1], fields[0], Convert.ToInt32(fields[2]));
                if (fields.Length > 6)
                {
                    _player.AddTracks(fields[0], new[] {new TrackInfo {Source = fields[3], Artist = fields[4], Title = fields[5], Type = Convert.ToInt32(fields[6])}});
                }
            }
            SortTvStack();
        }

        /// <summary>
        /// Marks the mouse event handled so it goes no further up the tree.
        /// </summary>
        private void _control_SendFriendTagID_HasMouseCapture(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Expanding frees browserView's fixed size (NaN means Auto), stretches it inside margins
        /// of 2, 90, 2 and 34, detaches it from its Border and adds it to overlayGrid. An element
        /// can have only one parent, so the detach must come first. Collapsing reverses this at a
        /// fixed 143 by 112 inside browserHost.
        /// </summary>
        private void _btnSearchMonitor_Maximize_Uptop_Click(object sender, MouseButtonEventArgs e)
        {
            if (!_isBrowserExpanded)
            {
                _isBrowserExpanded = true;

                var margin = browserView.Margin;

                browserView.ClearValue(FrameworkElement.WidthProperty);
                browserView.ClearValue(FrameworkElement.HeightProperty);

                browserView.Width = Double.NaN;
                browserView.Height = Double.NaN;

                margin.Left = 2;
                margin.Top = 90;
                margin.Right = 2;
                margin.Bottom = 34;

                browserView.Margin = margin;

                browserView.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                browserView.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                ((Border) browserView.Parent).Child = null;

                // add the browser to the window
                overlayGrid.Children.Add(browserView);
            }
            else
            {
                _isBrowserExpanded = false;
                var margin = browserView.Margin;

                margin.Left = 0;
                margin.Top = 0;
                margin.Right = 0;
                margin.Bottom = 0;

                browserView.Margin = margin;

                browserView.Width = 143;
                browserView.Height = 112;
                this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                overlayGrid.Children.Remove(browserView);
                browserHost.Child = browserView;
            }
        }

        /// <summary>
        /// Same move between browserHost and overlayGrid, but it also swaps the expand and collapse
        /// images and collapses to 142 by 122 with a bottom margin of -20.
        /// </summary>
        private void ToggleBrowserView()
        {
            if (!_isBrowserExpanded)
            {
                _isBrowserExpanded = true;
                expandImage.Visibility = Visibility.Hidden;
                collapseImage.Visibility = Visibility.Visible;
                var margin = browserView.Margin;

                browserView.ClearValue(FrameworkElement.WidthProperty);
                browserView.ClearValue(FrameworkElement.HeightProperty);

                browserView.Width = Double.NaN;
                browserView.Height = Double.NaN;

                margin.Left = 2;
                margin.Top = 90;
                margin.Right = 2;
                margin.Bottom = 34;

                browserView.Margin = margin;

                browserView.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                browserView.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                ((Border) (browserView.Parent)).Child = null;

                // add the browser to the window
                overlayGrid.Children.Add(browserView);
            }
            else
            {
                _isBrowserExpanded = false;
                expandImage.Visibility = Visibility.Visible;
                collapseImage.Visibility = Visibility.Hidden;
                var margin = browserView.Margin;

                // just use the margin to position it
                margin.Left = 0;
                margin.Top = 0;
                margin.Right = 0;
                margin.Bottom = -20;

                browserView.Margin = margin;

                browserView.Width = 142;
                browserView.Height = 122;
                this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                overlayGrid.Children.Remove(browserView);
                browserHost.Child = browserView;
            }
        }

        /// <summary>
        /// Queues the track that plays after the current one: a random grid track when shuffle is
        /// on, otherwise the grid's next track.
        /// </summary>
        public void SelectCurrentTrack()
        {
            if (_player.RandomMode)
            {
                _player.NextTrack = _trackGrid.GetRandomTrack();
                return;
            }
            _player.NextTrack = _trackGrid.GetNextTrack();
        }

        /// <summary>
        /// Clicking the album art re-chooses the queued track, which gives a new pick in shuffle
        /// mode, and shows it in the next-track label.
        /// </summary>
        private void _trackAlbumArt_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectCurrentTrack();
            GetFollowingTrackInfoName();
        }

        private void _bSlideViewToggle_Click(object sender, MouseButtonEventArgs e)
        {
            ToggleBrowserView();
        }

        private void _trackAlbumArt_MouseLeftFullScreenDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ToggleBrowserView();
        }

        private void _menuItemClickChange(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// The button's Content is its slot number as text. Content "3", for example, reads
        /// FavoriteTracks[3], the slot favoriteSlot3 shows. An empty slot stores the first selected
        /// track and switches to the decoded "selected" template, while a filled slot plays its
        /// track.
        /// </summary>
        private void clickToPlayFavorite_Click(object sender, MouseButtonEventArgs e)
        {
            int index = System.Convert.ToInt16(((Button) sender).Content.ToString());
            if (String.IsNullOrEmpty(_appConfig.FavoriteTracks[index].Source))
            {
                if (_trackGrid.SelectedTracks != null && _trackGrid.SelectedTracks.Count > 0)
                {
                    _appConfig.FavoriteTracks[index] = _trackGrid.SelectedTracks[0];
                    ((Button) sender).Template = (ControlTemplate) FindResource(TextResolver.Decode("lZSZ\\KZ[xS^LL}JKKPQ"));
                    ((Button) sender).ToolTip = _trackGrid.SelectedTracks[0].Artist + " → " + _trackGrid.SelectedTracks[0].Title;
                }
            }
            else
            {
                _player.Play(_appConfig.FavoriteTracks[index]);
            }
        }

        /// <summary>
        /// Puts an empty TrackInfo in the slot, whose empty Source makes the next click store a
        /// track again, and restores the default button template.
        /// </summary>
        private void clickToRemoveFavorite_Click(object sender, MouseButtonEventArgs e)
        {
            int index = System.Convert.ToInt16(((Button) sender).Content.ToString());
            _appConfig.FavoriteTracks[index] = new TrackInfo();
            ((Button) sender).ToolTip = null;
            ((Button) sender).Template = (ControlTemplate) FindResource(TextResolver.Decode("xS^LL}JKKPQ"));
        }

        /// <summary>
        /// Opens the help page in the default browser through the shell and marks the click
        /// handled.
        /// </summary>
        private void openWebsite(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://player-help.example"));
            e.Handled = true;
        }
    }
}
