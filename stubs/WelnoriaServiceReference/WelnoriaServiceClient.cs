// Stand-in for the Welnoria web service, which cannot be had here. It is not the service: it keeps accounts,
// friends, sent tracks and reported listens in memory for the run of the program, with only the calls that
// MediaServiceClient makes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvoTia.wpf.UI.WelnoriaServiceReference
{
    /// <summary>
    /// A signed-in user.
    /// </summary>
    public class UserSession
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
    }

    public class WelnoriaServiceClient
    {
        private sealed class Account
        {
            /// <summary>
            /// Null until the email signs up.
            /// </summary>
            public string Password;
            public bool IsOnline;
            public readonly HashSet<string> Friends = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Tracks sent to the account since its last fetch: the sender's email and the track's fields.
            /// </summary>
            public readonly List<KeyValuePair<string, string>> Inbox = new List<KeyValuePair<string, string>>();
        }

        private static readonly object Lock = new object();
        private static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Reported listens: the email, the track's fields and whether the listen counts.
        /// </summary>
        private static readonly List<string> Listens = new List<string>();

        /// <summary>
        /// Signs up an unknown email with its password, signs in a known one with its password; null otherwise.
        /// </summary>
        public UserSession SignIn(string email, string password)
        {
            if (String.IsNullOrEmpty(email) || String.IsNullOrEmpty(password))
            {
                return null;
            }
            lock (Lock)
            {
                Account account = Get(email);
                if (account.Password == null)
                {
                    account.Password = password;
                }
                if (account.Password != password)
                {
                    return null;
                }
                account.IsOnline = true;
                return new UserSession {Email = email, DisplayName = DisplayName(email)};
            }
        }

        public void SignOut(UserSession session)
        {
            lock (Lock)
            {
                Get(session.Email).IsOnline = false;
            }
        }

        /// <summary>
        /// Makes the two emails friends of each other.
        /// </summary>
        public void AddFriend(UserSession session, string email)
        {
            lock (Lock)
            {
                Get(session.Email).Friends.Add(email);
                Get(email).Friends.Add(session.Email);
            }
        }

        /// <summary>
        /// Keeps the tracks (each its source, artist, title and type joined by tabs) for the friend's next fetch.
        /// </summary>
        public void SendTracks(UserSession session, string friendEmail, IEnumerable<string> tracks)
        {
            lock (Lock)
            {
                Get(friendEmail).Inbox.AddRange(tracks.Select(t => new KeyValuePair<string, string>(session.Email, t)));
            }
        }

        /// <summary>
        /// A line a friend, its email, display name and status (0 online, 1 offline) joined by tabs, and a line
        /// for each track the friend sent since the last fetch: the friend's line and the track's fields.
        /// </summary>
        public IList<string> GetFriendLines(UserSession session)
        {
            lock (Lock)
            {
                Account account = Get(session.Email);
                var lines = new List<string>();
                foreach (string email in account.Friends)
                {
                    string line = email + "\t" + DisplayName(email) + "\t" + (Get(email).IsOnline ? 0 : 1);
                    lines.Add(line);
                    lines.AddRange(account.Inbox.Where(t => String.Equals(t.Key, email, StringComparison.OrdinalIgnoreCase))
                                          .Select(t => line + "\t" + t.Value));
                }
                account.Inbox.Clear();
                return lines;
            }
        }

        public void ReportListen(UserSession session, string track, bool counted)
        {
            lock (Lock)
            {
                Listens.Add(session.Email + "\t" + track + "\t" + counted);
            }
        }

        private static Account Get(string email)
        {
            Account account;
            if (!Accounts.TryGetValue(email, out account))
            {
                account = new Account();
                Accounts.Add(email, account);
            }
            return account;
        }

        private static string DisplayName(string email)
        {
            return email.Split('@')[0];
        }
    }
}
