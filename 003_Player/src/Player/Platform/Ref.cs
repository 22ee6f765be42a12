/*
 * A process-wide registry that maps string keys to objects. Objects enter it either through the
 * Key attached property or by type, under the type's simple name. The property's change handler
 * moves the entry from the old key to the new one. Lookups return null for an empty key, an
 * unknown key, or an entry of another type. The dictionary is static and shared, so Clear drops
 * every registration.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace WelteRio.Player.Platform
{
  public static class Ref
  {
    private static readonly Dictionary<string, object> _dict = new Dictionary<string, object>();

    public static void Clear()
    {
      _dict.Clear();
    }

    public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
      "Key",
      typeof(string),
      typeof(Ref),
      new PropertyMetadata(OnKeyPropertyChanged)
    );

    public static readonly DependencyProperty IsPlaceholderProperty = DependencyProperty.RegisterAttached(
      "IsPlaceholder",
      typeof(Boolean),
      typeof(Ref)
    );

    public static void SetKey(DependencyObject d, string key)
    {
      d.SetValue(KeyProperty, key);
    }

    public static string GetKey(DependencyObject d)
    {
      if (d != null)
      {
        return d.GetValue(KeyProperty) as string;
      }
      return null;
    }

    public static T MakePlaceholder<T>(T t) where T : DependencyObject
    {
      t.SetValue(IsPlaceholderProperty, true);
      return t;
    }

    public static T MakePlaceholder<T>(string key) where T : DependencyObject
    {
      var res = Resolve<T>(key);
      return MakePlaceholder(res);
    }

    // Dependency Properties changed handler
    private static void OnKeyPropertyChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
    {
      // The old value is passed so that a key change removes the earlier entry. That removal drops
      // whatever object is currently stored under the old key.
      Add(e.OldValue as string, e.NewValue as string, owner);
    }

    public static void Add(string oldKey, string newKey, object obj)
    {
      // Remove object stored under the old key
      if (!String.IsNullOrEmpty(oldKey))
      {
        Utils.TryRemove(_dict, oldKey);
      }
      // Register new key
      if (!String.IsNullOrEmpty(newKey))
      {
        // A duplicate key replaces the earlier object, so the last registration wins.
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

    // Type-based registration
    public static void Add<T>(T obj)
    {
      // The static type argument sets the key, not the runtime type. For example, Add<Panel>(grid)
      // stores the object under "Panel". Types with the same name in different namespaces share
      // one entry.
      Add(null, typeof (T).Name, obj);
    }

    public static T Resolve<T>(string key) where T : class
    {
      if (String.IsNullOrEmpty(key))
      {
        return null;
      }
      object res;
      _dict.TryGetValue(key, out res);
      return res as T;
    }

    public static T Resolve<T>(object key) where T : class
    {
      if (!(key is string))
      {
        return null;
      }
      return Resolve<T>(key as string);
    }

    // Type-based lookup
    public static T Resolve<T>() where T : class
    {
      return Resolve<T>(typeof(T).Name);
    }
  }
}
