using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
            return name + Guid.NewGuid().ToString("N") + "@example.org";
        }

        private static UserSession SignIn(MediaServiceClient client, string email, string password)
        {
            var done = new TaskCompletionSource<UserSession>();
            Action<UserSession> handler = session => done.TrySetResult(session);
            client.xv += handler;
            client.SignIn(email, password);
            Assert.True(done.Task.Wait(Wait));
            client.xv -= handler;
            Assert.False(client.eu);
            return done.Task.Result;
        }

        private static IList<string> FetchFriendLines(MediaServiceClient client, UserSession session)
        {
            var done = new TaskCompletionSource<IList<string>>();
            Action<IList<string>> handler = lines => done.TrySetResult(lines);
            client.xw += handler;
            client.ky(session);
            Assert.True(done.Task.Wait(Wait));
            client.xw -= handler;
            Assert.False(client.ex);
            return done.Task.Result;
        }

        [Fact]
        public void SignInSignsUpANewEmailAndChecksTheSameEmailsPassword()
        {
            var client = new MediaServiceClient(new AppState());
            string email = NewEmail("ann");

            UserSession session = SignIn(client, email, "secret");

            Assert.Equal(email.Split('@')[0], session.DisplayName);
            Assert.NotNull(SignIn(client, email, "secret"));
            Assert.Null(SignIn(client, email, "other"));
            Assert.Null(SignIn(client, NewEmail("bo"), ""));
            Assert.Null(SignIn(client, "", "secret"));
        }

        [Fact]
        public void TracksSentToAFriendComeWithTheFriendsNextFetchOnce()
        {
            var client = new MediaServiceClient(new AppState());
            string annEmail = NewEmail("ann");
            string boEmail = NewEmail("bo");
            UserSession ann = SignIn(client, annEmail, "a");
            UserSession bo = SignIn(client, boEmail, "b");

            client.AddFriend(ann, boEmail);
            string annLine = annEmail + "\t" + annEmail.Split('@')[0] + "\t0";
            Assert.True(SpinWait.SpinUntil(() => FetchFriendLines(client, bo).Contains(annLine), Wait));
            client.SendTracks(ann, boEmail, new List<TrackInfo>
                                                {
                                                    new TrackInfo {Source = "http://v.example/1", Artist = "Cy", Title = "One", Type = 1},
                                                    new TrackInfo {Source = "/music/two.mp3", Artist = "Di", Title = "Two"}
                                                });
            var fetched = new List<string>();
            Assert.True(SpinWait.SpinUntil(() =>
            {
                fetched.AddRange(FetchFriendLines(client, bo).Where(l => l != annLine));
                return fetched.Count >= 2;
            }, Wait));

            Assert.Equal(new[] {annLine + "\thttp://v.example/1\tCy\tOne\t1", annLine + "\t/music/two.mp3\tDi\tTwo\t0"}, fetched);
            Assert.Equal(new[] {annLine}, FetchFriendLines(client, bo));
        }
    }
}
