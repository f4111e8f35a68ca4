using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using ObvoTia.Core;
using ObvoTia.wpf.UI.Core;

namespace ObvoTia.wpf.UI.Controls
{
    /// <summary>
    /// The grid of the tracks of a list: Title, Artist, Album and Time.
    /// </summary>
    public class TrackDataGrid : DataGrid
    {
        /// <summary>
        /// One generator shared by every grid, so all random picks come from one sequence.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// The tracks shown.
        /// </summary>
        public IList<TrackInfo> Tracks;

        public TrackDataGrid(GridType kind)
        {
            AutoGenerateColumns = false;
            IsReadOnly = true;
            SelectionMode = DataGridSelectionMode.Extended;
            Columns.Add(new DataGridTextColumn {Header = "Title", Binding = new Binding("Title")});
            Columns.Add(new DataGridTextColumn {Header = "Artist", Binding = new Binding("Artist")});
            Columns.Add(new DataGridTextColumn {Header = "Album", Binding = new Binding("Album")});
            Columns.Add(new DataGridTextColumn {Header = "Time", Binding = new Binding("TotalSeconds") {Converter = new TimeConverter()}});
            // the window builds the menu in ContextMenuOpening; it replaces a menu only where one is set
            ContextMenu = new ContextMenu();
        }

        /// <summary>
        /// The selected tracks.
        /// </summary>
        public IList<TrackInfo> SelectedTracks
        {
            // A new list on every read; changing it leaves the grid's selection as it is.
            get { return SelectedItems.Cast<TrackInfo>().ToList(); }
        }

        /// <summary>
        /// Shows Tracks.
        /// </summary>
        public void ShowTracks()
        {
            // The grid shows Tracks itself, so later changes appear only when Tracks raises
            // collection change events.
            ItemsSource = Tracks;
        }

        /// <summary>
        /// Uses the columns.
        /// </summary>
        public void SetColumns(List<DataGridColumn> columns)
        {
            Columns.Clear();
            foreach (DataGridColumn column in columns)
            {
                Columns.Add(column);
            }
        }

        /// <summary>
        /// Sorts by the sort descriptions.
        /// </summary>
        public void SetSortDescriptions(List<SortDescription> sorts)
        {
            Items.SortDescriptions.Clear();
            foreach (SortDescription sort in sorts)
            {
                Items.SortDescriptions.Add(sort);
            }
        }

        /// <summary>
        /// Shows only the rows whose title, artist or album holds text.
        /// </summary>
        public void FilterTracks(string text)
        {
            // Setting Filter tests every row again at once; every row must be a TrackInfo.
            Items.Filter = item => ((TrackInfo) item).Matches(text);
        }

        /// <summary>
        /// Shows all rows again.
        /// </summary>
        public void ClearFilter()
        {
            Items.Filter = null;
        }

        /// <summary>
        /// Empties Tracks.
        /// </summary>
        public void ClearTracks()
        {
            // Empties the list in place, so anything else holding Tracks sees it empty too.
            Tracks.Clear();
        }

        /// <summary>
        /// Selects the track and scrolls to it; null selects nothing.
        /// </summary>
        public void SelectTrack(TrackInfo track)
        {
            SelectedItem = track;
            if (track != null)
            {
                ScrollIntoView(track);
            }
        }

        /// <summary>
        /// The row after the selected one in the order shown: the first after the last or with none selected, null with no rows.
        /// </summary>
        public TrackInfo GetNextTrackOrFirst()
        {
            if (Items.Count == 0)
            {
                return null;
            }
            // Items holds the rows in sorted and filtered order. SelectedIndex is -1 with none
            // selected, which gives row 0; e.g. 5 rows with index 4 selected wraps to (4+1)%5 = 0.
            return (TrackInfo) Items[(SelectedIndex + 1)%Items.Count];
        }

        /// <summary>
        /// The row after the selected one, null after the last.
        /// </summary>
        public TrackInfo GetNextTrack()
        {
            // With none selected, -1 + 1 gives the first row.
            int index = SelectedIndex + 1;
            return index < Items.Count ? (TrackInfo) Items[index] : null;
        }

        /// <summary>
        /// A random row, not the selected one where there are two or more.
        /// </summary>
        public TrackInfo GetRandomTrack()
        {
            if (Items.Count == 0)
            {
                return null;
            }
            int index;
            do
            {
                // Draws again while it hits the selected row. With one row that row is taken; -1
                // for no selection never matches, so any row can come.
                index = Random.Next(Items.Count);
            } while (Items.Count > 1 && index == SelectedIndex);
            return (TrackInfo) Items[index];
        }

        /// <summary>
        /// Seconds as m:ss.
        /// </summary>
        private sealed class TimeConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // TimeFormatter takes milliseconds, e.g. 185 seconds becomes 185000. The long
                // multiply keeps large values from overflowing int.
                return TimeFormatter.Format((int) value*1000L);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The column is read only, so no value is ever turned back.
                throw new NotSupportedException();
            }
        }
    }
}
