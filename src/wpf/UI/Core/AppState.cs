/*
 * Holds the shared online flag that MediaServiceClient.CheckNetwork sets, and the states
 * PlaybackController moves through.
 */
namespace ObvoTia.wpf.UI.Core
{
    public class AppState
    {
        /// <summary>
        /// Connected to the network.
        /// </summary>
        public bool IsOnline { get; set; }
    }

    public enum PlayerState
    {
        HaveNotPlayed,
        IsStopped,
        IsBuffering,
        IsPlaying,
        IsPaused,
        IsEnded
    }
}
