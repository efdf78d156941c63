/*
 * Wraps a key and a sequence as a bindable group for grouped lists. It adds a settable title, a
 * selection flag and two commands that take the group itself as their parameter. Enumeration
 * passes straight to the stored sequence, so a lazily evaluated sequence runs again each time the
 * group is enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public class ModelGroup<T> : MvxNotifyPropertyChanged, IGrouping<object, T>
    {
        private readonly IEnumerable<T> _collection;
        private bool _isSelected;
        private string _title;

        public ModelGroup(object key, IEnumerable<T> collection)
        {
            Key = key;
            _collection = collection;
        }

        public object Key { get; private set; }

        public string Title
        {
            // Until a title is set, the key's text is shown, and setting the title to null falls
            // back to the key again.
            get { return _title ?? Key.ToString(); }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public MamCommand<ModelGroup<T>> PrimaryCommand { get; set; }

        public MamCommand<ModelGroup<T>> SecondaryCommand { get; set; }

        public IEnumerator<T> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator hands off to the generic one, so both walk the same stored
        /// sequence.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
