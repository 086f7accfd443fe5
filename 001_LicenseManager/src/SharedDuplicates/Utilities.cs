using System.Windows.Forms;

namespace LicenseManager.SharedDuplicates
{
    /// <summary>
    /// Generic utilities used by all controls.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Resize the last column of a datagridview to fill the rest of the space.
        /// </summary>
        /// <param name="dataGridView">The DataGridView to resize.</param>
        public static void StretchLastColumn(this DataGridView dataGridView)
        {
            // An empty grid gives index -1 and the indexer throws, so at least one column must
            // exist.
            int columnIdx = dataGridView.Columns.Count - 1;
            dataGridView.Columns[columnIdx].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }
    }

    /// <summary>
    /// A special class to pair names with values.
    /// </summary>
    public class NamedPair
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public object Value { get; set; }
    }
}
