/*
 * Holds a custom play list as a plain mutable container with a name, grid type, tracks in an
 * observable collection, sort descriptions, grid columns and a column settings string.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace ObvoTia.Core.Entities
{
    public sealed class CustomPlayList
    {
        /// <summary>
        /// The constructor sets nothing, so this, Columns, Tracks, Name and ColumnSettings start
        /// null and Type starts as History until a caller assigns them.
        /// </summary>
        public List<System.ComponentModel.SortDescription> SortDescriptions;
        public List<DataGridColumn> Columns;
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Type of grid.
        /// </summary>
        public GridType Type { get; set; }
        private string columnSettings;
        public string ColumnSettings
        {
            get { return columnSettings; }
            set { columnSettings = value; }
        }
        private ObservableCollection<TrackInfo> tracks;
        /// <summary>
        /// Tracks of the custom grid.
        /// </summary>
        public ObservableCollection<TrackInfo> Tracks
        {
            get { return tracks; }
            set { tracks = value; }
        }

        /// <summary>
        /// Construct custom play list.
        /// </summary>
        public CustomPlayList()
        {
        }
    }
}
