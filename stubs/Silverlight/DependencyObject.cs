// Stand-in for the Silverlight runtime (System.Windows core): property system and routed event arguments.
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
  public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

  public class DependencyObject
  {
    readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

    public Dispatcher Dispatcher
    {
      // Gives the calling thread's dispatcher, not the dispatcher of the thread that created the
      // object as in Silverlight.
      get { return Dispatcher.CurrentDispatcher; }
    }

    public object GetValue(DependencyProperty dp)
    {
      object value;
      return _values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
    }

    public void SetValue(DependencyProperty dp, object value)
    {
      object old = GetValue(dp);
      // Any value is stored without a check; Silverlight throws when the value does not fit the
      // property's type.
      _values[dp] = value;
      dp.Changed(this, old, value);
    }

    public void ClearValue(DependencyProperty dp)
    {
      object old = GetValue(dp);
      _values.Remove(dp);
      dp.Changed(this, old, dp.DefaultValue);
    }
  }

  public sealed class DependencyProperty
  {
    public static readonly object UnsetValue = new object();

    readonly PropertyMetadata _metadata;

    DependencyProperty(string name, Type propertyType, PropertyMetadata metadata)
    {
      Name = name;
      _metadata = metadata ?? new PropertyMetadata(null);
      DefaultValue = _metadata.DefaultValue;
      if (DefaultValue == null && propertyType.IsValueType)
      {
        DefaultValue = Activator.CreateInstance(propertyType);
      }
    }

    public string Name { get; private set; }
    internal object DefaultValue { get; private set; }

    internal void Changed(DependencyObject d, object oldValue, object newValue)
    {
      if (_metadata.PropertyChangedCallback != null && !Equals(oldValue, newValue))
      {
        _metadata.PropertyChangedCallback(d, new DependencyPropertyChangedEventArgs(oldValue, newValue));
      }
    }

    public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
    {
      return new DependencyProperty(name, propertyType, typeMetadata);
    }

    public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
    {
      return Register(name, propertyType, ownerType, null);
    }

    public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
    {
      return Register(name, propertyType, ownerType, defaultMetadata);
    }

    public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType)
    {
      return Register(name, propertyType, ownerType, null);
    }
  }

  public class PropertyMetadata
  {
    public PropertyMetadata(object defaultValue)
    {
      DefaultValue = defaultValue;
    }

    public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
    {
      PropertyChangedCallback = propertyChangedCallback;
    }

    public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
    {
      DefaultValue = defaultValue;
      PropertyChangedCallback = propertyChangedCallback;
    }

    public object DefaultValue { get; private set; }
    public PropertyChangedCallback PropertyChangedCallback { get; private set; }
  }

  public sealed class DependencyPropertyChangedEventArgs : EventArgs
  {
    internal DependencyPropertyChangedEventArgs(object oldValue, object newValue)
    {
      OldValue = oldValue;
      NewValue = newValue;
    }

    public object OldValue { get; private set; }
    public object NewValue { get; private set; }
  }

  public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

  public class RoutedEventArgs : EventArgs
  {
  }
}
