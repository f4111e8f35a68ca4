using System.Collections.ObjectModel;

namespace ___codefort
{
    /// <summary>
    /// Track collection of a play list; the grid follows its changes.
    /// </summary>
    public class ab<T> : ObservableCollection<T>
    {
    }
}
