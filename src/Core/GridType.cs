namespace ObvoTia.Core
{
    /// <summary>
    /// Types of grid item.
    /// </summary>
    public enum GridType
    {
        /// <summary>
        /// All items in history.
        /// </summary>
        History,
        /// <summary>
        /// All items in table.
        /// </summary>
        Main,
        /// <summary>
        /// Items matching search criteria in history.
        /// </summary>
        Search,
        /// <summary>
        /// Items the user has marked as favorites.
        /// </summary>
        Favorites,
        /// <summary>
        /// Items in a custom table.
        /// </summary>
        CustomPlayList,
        /// <summary>
        /// Popular tracks.
        /// </summary>
        Popular,
        /// <summary>
        /// Tracks that friends sent.
        /// </summary>
        Friends
    }
}
