/*
 * Asks the user to confirm sending tracks to a friend, labelled with the track count and friend
 * id. Send hands session, friend id and tracks to MediaServiceClient.SendTracks, which builds the
 * field strings at once and calls the service in the background; Send and Cancel both then remove
 * the control from its parent, which must be a Panel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ObvoTia.Core;
using ObvoTia.wpf.UI.Core;
using ObvoTia.wpf.UI.WelnoriaServiceReference;

namespace ObvoTia.wpf.UI.Controls
{
    /// <summary>
    /// Asks before sending tracks to a friend; takes itself out of the window when done.
    /// </summary>
    public partial class Control_SendFriendMusicRequest : UserControl
    {
        private readonly UserSession _session;
        private readonly string _friendId;
        private readonly IList<TrackInfo> _tracks;
        private readonly MediaServiceClient _client;

        public Control_SendFriendMusicRequest(UserSession session, string friendId, IList<TrackInfo> tracks, MediaServiceClient client)
        {
            InitializeComponent();
            _session = session;
            _friendId = friendId;
            _tracks = tracks;
            _client = client;
            // Three tracks show "Send 3 songs to " plus the id and "?"; exactly one track uses the
            // singular "song".
            messageLabel.Content = "Send " + tracks.Count + (tracks.Count == 1 ? " song to " : " songs to ") + friendId + "?";
        }

        /// <summary>
        /// Shows or hides the control.
        /// </summary>
        public bool IsShown
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            _client.SendTracks(_session, _friendId, _tracks);
            ((Panel) Parent).Children.Remove(this);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ((Panel) Parent).Children.Remove(this);
        }
    }
}
