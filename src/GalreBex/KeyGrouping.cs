/*
 * An observable collection that carries a fixed key beside its items, created either empty or
 * filled in order from a given sequence.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace GalreBex {
	public class KeyGrouping<K,T> : ObservableCollection<T>
	{
        public K Key { get; }
 
        public KeyGrouping(K key)
        {
            Key = key;
        }
 
        public KeyGrouping(K key, IEnumerable<T> items) : this(key)
        {
            foreach (var item in items)
                this.Add(item);
        }
    }
}
