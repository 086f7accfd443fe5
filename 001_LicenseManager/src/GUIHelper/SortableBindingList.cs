/*
 * Fills in the sort hooks of BindingList. ApplySortCore sorts the underlying items in place and
 * remembers the property and direction. It then raises a Reset so that the bound grid redraws
 * every row.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace LicenseManager.GUIHelper
{
    /// <summary>
    /// A BindingList that a bound DataGridView can sort by a column header click.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool _isSorted;
        private ListSortDirection _sortDirection;
        private PropertyDescriptor _sortProperty;

        protected override bool SupportsSortingCore => true;
        protected override bool IsSortedCore => _isSorted;
        protected override ListSortDirection SortDirectionCore => _sortDirection;
        protected override PropertyDescriptor SortPropertyCore => _sortProperty;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // The sign turns the comparer around, so a descending sort needs no second comparison.
            var sign = direction == ListSortDirection.Ascending ? 1 : -1;
            ((List<T>)Items).Sort((a, b) => sign * Comparer.Default.Compare(prop.GetValue(a), prop.GetValue(b)));
            _sortProperty = prop;
            _sortDirection = direction;
            _isSorted = true;
            // A Reset with index -1 tells bound controls that the whole list changed, not one
            // item.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Clearing the sort only resets the flags; the items stay in their last sorted order.
        /// </summary>
        protected override void RemoveSortCore()
        {
            _isSorted = false;
            _sortProperty = null;
        }
    }
}
