/*
 * A List<T> that also exposes the non-generic IList, so code handling items as object, such as a
 * XAML parser, can add and edit typed items. Every object-taking member casts to T, so an item of
 * another type throws InvalidCastException.
 */
using System.Collections;
using System.Collections.Generic;

namespace WelteRio.Player.Platform
{
    public class XamlCollection<T> : List<T>, IList where T : class
    {
        public virtual int Add(object value)
        {
            // The item is appended, so its index is Count − 1; for example, the first item returns
            // 0.
            base.Add((T)value);
            // Return the index of T in the collection
            return Count - 1;
        }

        bool IList.Contains(object value)
        {
            // The cast throws for a non-T value instead of returning false.
            return Contains((T)value);
        }

        void IList.Clear()
        {
            Clear();
        }

        int IList.IndexOf(object value)
        {
            return IndexOf((T)value);
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }
        void IList.Remove(object value)
        {
            Remove((T)value);
        }

        void IList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }
    }
}
