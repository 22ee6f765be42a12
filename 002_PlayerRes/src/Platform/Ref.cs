/*
 * A process-wide static registry maps string keys to objects. Objects enter it either when the
 * attached Key property is set in XAML, or through Add, which uses the type name as the key by
 * default. Resolve looks objects up again by key or by type name. All callers share one dictionary
 * until Clear empties it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace WelteRio.Player.Platform
{
    public static class Ref
    {
        private static readonly Dictionary<string, object> _dict = new Dictionary<string, object>();
        /// <summary>
        /// Each change of the attached Key re-registers the owner: the old key is removed and the
        /// new key is stored.
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
                DependencyProperty.RegisterAttached("Key", typeof(String), typeof(Ref), new PropertyMetadata(OnKeyPropertyChanged));

        public static void Clear()
        {
            _dict.Clear();
        }

        public static void SetKey(DependencyObject d, string key)
        {
            d.SetValue(KeyProperty, key);
        }

        public static string GetKey(DependencyObject d)
        {
            return d != null ? d.GetValue(KeyProperty) as string : null;
        }

        static void OnKeyPropertyChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
        {
            Add(e.OldValue as string, e.NewValue as string, owner);
        }

        public static void Add(string oldKey, string newKey, object obj)
        {
            if (!string.IsNullOrEmpty(oldKey))
            {
                // Null or empty keys are never stored or removed.
                _dict.TryRemove(oldKey);
            }

            if (!string.IsNullOrEmpty(newKey))
            {
                // A duplicate key replaces the earlier object rather than throwing.
                if (_dict.ContainsKey(newKey))
                {
                    _dict[newKey] = obj;
                }
                else
                {
                    _dict.Add(newKey, obj);
                }
            }
        }

        public static void Add<T>(T obj)
        {
            // The key is the static type name, for example "AdViewer"; a second instance of the
            // same type replaces the first.
            Add(null, typeof(T).Name, obj);
        }

        public static T Resolve<T>(String key) where T : class
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            object v;
            // A missing key leaves v null. A stored object of another type also yields null
            // through the as-cast.
            _dict.TryGetValue(key, out v);

            // object to derived class cast works if obj really is its child
            // simple object to child cast fails
            return v as T;
        }

        public static T Resolve<T>(object key) where T : class
        {
            // Non-string keys resolve to null.
            var skey = key as String;
            return skey == null ? null : Resolve<T>(skey);
        }

        public static T Resolve<T>() where T : class
        {
            return Resolve<T>(typeof(T).Name);
        }
    }
}
