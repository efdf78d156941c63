/*
 * A list that also tracks a selection. An inner observable collection holds the chosen items.
 * Every change to that collection, or replacing it, goes through OnSelectedItemChanged, which
 * raises property notifications for SelectedItem and SelectedItems and then the
 * SelectedItemChanged event. Property notifications are posted to the MvvmCross main-thread
 * dispatcher, so one must be registered before any change is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Cirrious.CrossCore.Core;

namespace Elnono.AppFactory.Framework.Mvvm
{
    public class SelectableCollection<T> : ObservableCollection<T>
    {
        public SelectableCollection()
        {
            InitiSelectedItems();
        }

        public SelectableCollection(IEnumerable<T> collection)
            : base(collection)
        {
            InitiSelectedItems();
        }

        #region Public Event

        public event EventHandler SelectedItemChanged;

        #endregion

        #region Private Fields

        private ObservableCollection<T> _selectedItems;

        #endregion

        #region Public Methods

        private void SelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnSelectedItemChanged();
        }

        /// <summary>
        /// Adds only the items that are not already selected, in list order, and each Add raises
        /// its own notification.
        /// </summary>
        public void SelectAll()
        {
            if (Items == null)
                return;

            if (SelectedItems == null)
                SelectedItems = new ObservableCollection<T>();

            foreach (var item in Items)
            {
                if (!SelectedItems.Contains(item))
                    SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// Removes the first occurrence of each listed item from the selection, and keeps any
        /// selected entries that are not in the list.
        /// </summary>
        public void UnSelectAll()
        {
            if (Items == null || SelectedItems == null)
                return;

            foreach (var item in Items)
            {
                SelectedItems.Remove(item);
            }
        }

        #endregion

        #region Private Methods

        private void InitiSelectedItems()
        {
            SelectedItems = new ObservableCollection<T>();
            SelectedItems.CollectionChanged += (s, e) => { OnSelectedItemChanged(); };

        }

        /// <summary>
        /// Hands the base notification to the dispatcher as an action, so it reaches listeners on
        /// the main thread.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            MvxSingleton<IMvxMainThreadDispatcher>.Instance.RequestMainThreadAction(() =>
                {
                    base.OnPropertyChanged(e);
                });
        }

        protected virtual void OnSelectedItemChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("SelectedItem"));
            OnPropertyChanged(new PropertyChangedEventArgs("SelectedItems"));

            if (SelectedItemChanged != null)
                SelectedItemChanged(this, new EventArgs());
        }

        /// <summary>
        /// Returns the first entry of the selection, or default(T) when the selection is empty or
        /// null. Setting it replaces only that slot, so a selection of [a, b] set to c becomes [c,
        /// b].
        /// </summary>
        public T SelectedItem
        {
            get
            {
                if (_selectedItems != null && _selectedItems.Count > 0)
                    return _selectedItems[0];

                return default(T);
            }
            set
            {
                if (_selectedItems.Count == 0)
                    _selectedItems.Insert(0, value);
                else
                    _selectedItems[0] = value;

                OnSelectedItemChanged();
            }
        }

        public ObservableCollection<T> SelectedItems
        {
            get { return _selectedItems; }
            // Assigning the same instance does nothing. Otherwise the change handler moves from
            // the old collection to the new one, and a notification is raised even when the new
            // value is null.
            set
            {
                if (value == _selectedItems)
                    return;

                if (_selectedItems != null)
                    SelectedItems.CollectionChanged -= SelectedItemsCollectionChanged;

                _selectedItems = value;
                if (_selectedItems != null)
                    SelectedItems.CollectionChanged += SelectedItemsCollectionChanged;
                OnSelectedItemChanged();
            }
        }
        #endregion
    }


    /// <summary>
    /// A selectable list of groups, where each Group holds a Key and its own items with their own
    /// separate selection.
    /// </summary>
    public class SelectableGroupCollection<TKey, TItems> : SelectableCollection<SelectableGroupCollection<TKey, TItems>.Group>
    {
        public class Group : SelectableCollection<TItems>
        {
            public TKey Key { get; set; }
        }
    }
}
