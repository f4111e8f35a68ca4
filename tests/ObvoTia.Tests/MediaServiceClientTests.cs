/*
 * Drives MediaServiceClient end to end, turning its event-based replies into awaited tasks. Each
 * helper subscribes a handler that completes a TaskCompletionSource, starts the call, awaits the
 * event under a ten-second limit, unsubscribes and checks the client's busy flag is cleared.
 * Accounts live in static memory for the whole run, so every test uses fresh emails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvoTia.Core;
using ObvoTia.wpf.UI.Core;
using ObvoTia.wpf.UI.WelnoriaServiceReference;
using Xunit;

namespace ObvoTia.Tests
{
    /// <summary>
    /// MediaServiceClient over the in-memory stand-in of the Welnoria service.
    /// </summary>
    public class MediaServiceClientTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private static string NewEmail(string name)
        {
            // A hyphen-free GUID makes each email unique, so accounts and friendships made by
            // other tests do not match.
            return name + Guid.NewGuid().ToString("N") + "@example.org";
        }

        /// <summary>
        /// Awaits the event, not blocking a thread: the client hands its events to the test's context.
        /// </summary>
        private static async Task<T> Await<T>(TaskCompletionSource<T> done)
        {
            // WhenAny returns whichever task ends first; if the delay wins, Assert.Same fails, so
            // Result is read only on a completed task and does not block.
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(Wait)));
            return done.Task.Result;
        }

        private static async Task<UserSession> SignIn(MediaServiceClient client, string email, string password)
        {
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline
            // inside the client's event raise.
            var done = new TaskCompletionSource<UserSession>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<UserSession> handler = session => done.TrySetResult(session);
            client.ServiceSignInReceived += handler;
            client.SignIn(email, password);
            UserSession result = await Await(done);
            // Removing the handler keeps handlers from piling up across repeated calls on the same
            // client.
            client.ServiceSignInReceived -= handler;
            Assert.False(client.IsSigningIn);
            return result;
        }

        private static async Task<IList<string>> FetchFriendLines(MediaServiceClient client, UserSession session)
        {
            var done = new TaskCompletionSource<IList<string>>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<IList<string>> handler = lines => done.TrySetResult(lines);
            client.ServiceMediaMessagesReceived += handler;
            client.GetFriendLines(session);
            IList<string> result = await Await(done);
            client.ServiceMediaMessagesReceived -= handler;
            Assert.False(client.IsFetchingFriendLines);
            return result;
        }

        [Fact]
        public async Task SignInSignsUpANewEmailAndChecksTheSameEmailsPassword()
        {
            var client = new MediaServiceClient(new AppState());
            string email = NewEmail("ann");

            UserSession session = await SignIn(client, email, "secret");

            // The display name is the part of the email before the @ sign.
            Assert.Equal(email.Split('@')[0], session.DisplayName);
            Assert.NotNull(await SignIn(client, email, "secret"));
            // The first sign-in stored the password, so a different one is refused; an empty
            // password or email returns null before any account is touched.
            Assert.Null(await SignIn(client, email, "other"));
            Assert.Null(await SignIn(client, NewEmail("bo"), ""));
            Assert.Null(await SignIn(client, "", "secret"));
        }

        [Fact]
        public async Task TracksSentToAFriendComeWithTheFriendsNextFetchOnce()
        {
            var client = new MediaServiceClient(new AppState());
            string annEmail = NewEmail("ann");
            string boEmail = NewEmail("bo");
            UserSession ann = await SignIn(client, annEmail, "a");
            UserSession bo = await SignIn(client, boEmail, "b");
            // One deadline bounds both polling loops, so they fail instead of spinning when the
            // expected lines never arrive.
            DateTime deadline = DateTime.UtcNow + Wait;

            client.AddFriend(ann, boEmail);
            // A friend line is the email, the display name and status 0 for online, joined by
            // tabs.
            string annLine = annEmail + "\t" + annEmail.Split('@')[0] + "\t0";
            while (!(await FetchFriendLines(client, bo)).Contains(annLine))
            {
                Assert.True(DateTime.UtcNow < deadline);
            }
            client.SendTracks(ann, boEmail, new List<TrackInfo>
                                                {
                                                    new TrackInfo {Source = "http://v.example/1", Artist = "Cy", Title = "One", Type = 1},
                                                    new TrackInfo {Source = "/music/two.mp3", Artist = "Di", Title = "Two"}
                                                });
            var fetched = new List<string>();
            while (fetched.Count < 2)
            {
                Assert.True(DateTime.UtcNow < deadline);
                // Dropping the plain friend line leaves only track lines; a track with no Type set
                // ends in 0.
                fetched.AddRange((await FetchFriendLines(client, bo)).Where(l => l != annLine));
            }

            Assert.Equal(new[] {annLine + "\thttp://v.example/1\tCy\tOne\t1", annLine + "\t/music/two.mp3\tDi\tTwo\t0"}, fetched);
            // A further fetch yields only the friend line, because fetching clears the inbox and
            // each sent track arrives once.
            Assert.Equal(new[] {annLine}, await FetchFriendLines(client, bo));
        }
    }
}
