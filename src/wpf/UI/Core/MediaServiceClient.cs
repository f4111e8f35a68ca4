using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using ObvoTia.Core;
using ObvoTia.wpf.UI.WelnoriaServiceReference;

namespace ObvoTia.wpf.UI.Core
{
    /// <summary>
    /// Calls the Welnoria service in the background; its events come back on the synchronization context of the
    /// thread that made the client.
    /// </summary>
    public class MediaServiceClient
    {
        private readonly AppState _appState;
        private readonly SynchronizationContext _context;
        private readonly WelnoriaServiceClient _service = new WelnoriaServiceClient();

        /// <summary>
        /// A sign-in or sign-out ended: the session, or null when it failed or signed out.
        /// </summary>
        public event Action<UserSession> ServiceSignInReceived;
        /// <summary>
        /// The friend lines, or null when the call failed.
        /// </summary>
        public event Action<IList<string>> ServiceMediaMessagesReceived;
        /// <summary>
        /// True while a sign-in or sign-out runs.
        /// </summary>
        public bool IsSigningIn;
        /// <summary>
        /// True while the friend lines are fetched.
        /// </summary>
        public bool IsFetchingFriendLines;

        public MediaServiceClient(AppState appState)
        {
            _appState = appState;
            // Off a UI thread there is no context, and a plain SynchronizationContext posts to the
            // thread pool, so handlers then run on a pool thread.
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        /// <summary>
        /// Sets whether the network is available.
        /// </summary>
        public void CheckNetwork()
        {
            _appState.IsOnline = NetworkInterface.GetIsNetworkAvailable();
        }

        public void SignIn(string email, string password)
        {
            IsSigningIn = true;
            // IsSigningIn is set before the call starts and cleared only in SignInEnded, on the
            // context.
            Run(() => _service.SignIn(email, password), SignInEnded);
        }

        public void SignOut(UserSession session)
        {
            IsSigningIn = true;
            Run(() =>
            {
                _service.SignOut(session);
                // Sign-out reports null just as a failed sign-in does.
                return (UserSession) null;
            }, SignInEnded);
        }

        private void SignInEnded(UserSession session)
        {
            IsSigningIn = false;
            if (ServiceSignInReceived != null)
            {
                ServiceSignInReceived(session);
            }
        }

        /// <summary>
        /// Fetches the friend lines.
        /// </summary>
        public void GetFriendLines(UserSession session)
        {
            IsFetchingFriendLines = true;
            Run(() => _service.GetFriendLines(session), lines =>
            {
                IsFetchingFriendLines = false;
                if (ServiceMediaMessagesReceived != null)
                {
                    ServiceMediaMessagesReceived(lines);
                }
            });
        }

        /// <summary>
        /// Reports a track listened to for 30 seconds; without a session nothing.
        /// </summary>
        public void ReportListen(UserSession session, TrackInfo track, bool counted)
        {
            if (session != null)
            {
                // Runs in the background; no event reports the outcome.
                Task.Run(() => _service.ReportListen(session, Fields(track), counted));
            }
        }

        public void AddFriend(UserSession session, string email)
        {
            Task.Run(() => _service.AddFriend(session, email));
        }

        public void SendTracks(UserSession session, string friendId, IList<TrackInfo> tracks)
        {
            // The fields are built here, before the background task, so later changes to tracks
            // don't reach the call.
            List<string> fields = tracks.Select(Fields).ToList();
            Task.Run(() => _service.SendTracks(session, friendId, fields));
        }

        /// <summary>
        /// Source, artist, title and type joined by tabs.
        /// </summary>
        private static string Fields(TrackInfo track)
        {
            // e.g. source a.mp3, artist X, title Y, type 0 gives "a.mp3\tX\tY\t0".
            return track.Source + "\t" + track.Artist + "\t" + track.Title + "\t" + track.Type;
        }

        /// <summary>
        /// Runs the call in the background and hands its result, or the default when it failed, to done on the
        /// client's context.
        /// </summary>
        private void Run<T>(Func<T> call, Action<T> done)
        {
            Task.Run(() =>
            {
                T result;
                try
                {
                    result = call();
                }
                catch (Exception)
                {
                    // Any exception becomes the default, null for the session and the lines, so a
                    // failed call and a null answer look alike.
                    result = default(T);
                }
                // done runs on the context even after a failure, so the busy flags are always
                // cleared.
                _context.Post(state => done(result), null);
            });
        }
    }
}
