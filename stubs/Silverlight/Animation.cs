// Stand-in for the Silverlight runtime (System.Windows.Media.Animation): storyboards run by a clock on the dispatcher.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows
{
  [TypeConverter(typeof(PropertyPathConverter))]
  public sealed class PropertyPath
  {
    public PropertyPath(object parameter)
    {
      Parameter = parameter;
    }

    public PropertyPath(string path) : this((object)path)
    {
    }

    internal object Parameter { get; private set; }

    // Sets the property this path names on the target, as an animation does: the dependency property given
    // or registered under the name ("(Owner.Name)" or "Name"), else the plain property
    internal void SetValue(DependencyObject target, object value)
    {
      var name = Parameter as string;
      name = name != null ? name.Trim('(', ')').Substring(name.Trim('(', ')').LastIndexOf('.') + 1) : null;
      // A name is matched against the last dotted part only, so a nested path such as (A.B).(C.D)
      // sets D on the target itself; Silverlight follows each step of the path.
      var dp = Parameter as DependencyProperty ?? target.GetType()
        .GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy)
        .Select(f => f.GetValue(null) as DependencyProperty).FirstOrDefault(p => p != null && p.Name == name);
      if (dp != null)
      {
        target.SetValue(dp, value);
        return;
      }
      // The plain-property fallback lets this stub animate ordinary properties, which Silverlight
      // animations cannot target.
      var property = target.GetType().GetProperty(name);
      if (value != null && !property.PropertyType.IsInstanceOfType(value))
      {
        value = Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture);
      }
      property.SetValue(target, value, null);
    }
  }

  public class PropertyPathConverter : TypeConverter
  {
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      return new PropertyPath((string)value);
    }
  }
}

namespace System.Windows.Media.Animation
{
  public enum ClockState
  {
    Active,
    Filling,
    Stopped
  }

  [TypeConverter(typeof(KeyTimeConverter))]
  public struct KeyTime
  {
    public TimeSpan TimeSpan { get; private set; }

    public static KeyTime FromTimeSpan(TimeSpan timeSpan)
    {
      return new KeyTime { TimeSpan = timeSpan };
    }
  }

  public class KeyTimeConverter : TypeConverter
  {
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      return sourceType == typeof(string);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      return KeyTime.FromTimeSpan(TimeSpan.Parse((string)value, CultureInfo.InvariantCulture));
    }
  }

  public abstract class Timeline : DependencyObject
  {
    public TimeSpan? BeginTime { get; set; }
    public Duration Duration { get; set; }
    public event EventHandler Completed;

    // The time from the timeline's begin to its end
    internal virtual TimeSpan Length
    {
      get { return Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.Zero; }
    }

    internal TimeSpan End
    {
      get { return (BeginTime ?? TimeSpan.Zero) + Length; }
    }

    // Sets the target property to its value at the given time from the timeline's begin
    internal virtual void Apply(DependencyObject target, PropertyPath path, TimeSpan time)
    {
    }

    internal void RaiseCompleted()
    {
      if (Completed != null)
      {
        Completed(this, EventArgs.Empty);
      }
    }
  }

  public sealed class TimelineCollection : List<Timeline>
  {
  }

  [ContentProperty("Children")]
  public sealed class Storyboard : Timeline
  {
    static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard));
    static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard));
    static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard));

    DispatcherTimer _clock;
    DateTime _started;
    TimeSpan _offset;
    ClockState _state = ClockState.Stopped;

    public Storyboard()
    {
      Children = new TimelineCollection();
    }

    public TimelineCollection Children { get; private set; }

    // Where a TargetName is looked up when no target is set: the element whose resources hold the storyboard
    internal FrameworkElement NameScopeOwner { get; set; }

    public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
    public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
    public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }
    public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }
    public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.SetValue(TargetProperty, target); }

    internal override TimeSpan Length
    {
      get { return Duration.HasTimeSpan ? Duration.TimeSpan : Children.Select(c => c.End).DefaultIfEmpty().Max(); }
    }

    public void Begin()
    {
      _offset = TimeSpan.Zero;
      _started = DateTime.Now;
      _state = ClockState.Active;
      if (_clock == null)
      {
        _clock = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(15) };
        _clock.Tick += (s, e) => Tick();
      }
      _clock.Start();
      Tick();
    }

    /// <summary>
    /// Stop only halts the clock and the values already set stay on the targets, unlike
    /// Silverlight, where stopping a storyboard returns its targets to their unanimated values.
    /// </summary>
    public void Stop()
    {
      _state = ClockState.Stopped;
      if (_clock != null)
      {
        _clock.Stop();
      }
    }

    public void Seek(TimeSpan offset)
    {
      _offset = offset;
      _started = DateTime.Now;
      if (_state != ClockState.Stopped)
      {
        Tick();
      }
    }

    public ClockState GetCurrentState()
    {
      return _state;
    }

    void Tick()
    {
      if (_state != ClockState.Active)
      {
        return;
      }
      var time = DateTime.Now - _started + _offset;
      var length = Length;
      if (time > length)
      {
        time = length;
      }
      foreach (var child in Children.ToArray())
      {
        var childTime = time - (child.BeginTime ?? TimeSpan.Zero);
        var target = (DependencyObject)child.GetValue(TargetProperty);
        var name = GetTargetName(child);
        if (target == null && name != null && NameScopeOwner != null)
        {
          target = NameScopeOwner.FindName(name) as DependencyObject;
        }
        if (childTime >= TimeSpan.Zero && target != null && GetTargetProperty(child) != null)
        {
          child.Apply(target, GetTargetProperty(child), childTime);
        }
      }
      if (time >= length && _state == ClockState.Active)
      {
        _state = ClockState.Filling;
        _clock.Stop();
        RaiseCompleted();
      }
    }
  }

  public abstract class KeyFrameAnimation<TKeyFrame> : Timeline where TKeyFrame : class
  {
    readonly Func<TKeyFrame, KeyTime> _keyTime;

    internal KeyFrameAnimation(Func<TKeyFrame, KeyTime> keyTime)
    {
      _keyTime = keyTime;
      KeyFrames = new List<TKeyFrame>();
    }

    public List<TKeyFrame> KeyFrames { get; private set; }

    // Its duration, else up to its last key frame
    internal override TimeSpan Length
    {
      get { return Duration.HasTimeSpan ? Duration.TimeSpan : KeyFrames.Select(k => _keyTime(k).TimeSpan).DefaultIfEmpty().Max(); }
    }
  }

  [ContentProperty("KeyFrames")]
  public sealed class ObjectAnimationUsingKeyFrames : KeyFrameAnimation<ObjectKeyFrame>
  {
    public ObjectAnimationUsingKeyFrames() : base(k => k.KeyTime)
    {
    }

    // The last frame reached
    internal override void Apply(DependencyObject target, PropertyPath path, TimeSpan time)
    {
      // Frames are searched in list order, so the frame that counts is the last one listed with a
      // key time at or before the time; Silverlight orders key frames by their key times whatever
      // order they are listed in.
      var frame = KeyFrames.LastOrDefault(k => k.KeyTime.TimeSpan <= time);
      if (frame != null)
      {
        path.SetValue(target, frame.Value);
      }
    }
  }

  public abstract class ObjectKeyFrame : DependencyObject
  {
    public object Value { get; set; }
    public KeyTime KeyTime { get; set; }
  }

  public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame
  {
  }

  [ContentProperty("KeyFrames")]
  public sealed class DoubleAnimationUsingKeyFrames : KeyFrameAnimation<DoubleKeyFrame>
  {
    public DoubleAnimationUsingKeyFrames() : base(k => k.KeyTime)
    {
    }

    // Interpolated between the frames around the time (a key spline is taken as linear), from 0 before the first
    internal override void Apply(DependencyObject target, PropertyPath path, TimeSpan time)
    {
      // Silverlight starts the first segment from the property's unanimated value and eases a
      // spline frame along its curve; this stub always starts from 0 and moves every frame
      // linearly.
      double fromValue = 0;
      var fromTime = TimeSpan.Zero;
      foreach (var frame in KeyFrames)
      {
        if (frame.KeyTime.TimeSpan >= time)
        {
          var span = (frame.KeyTime.TimeSpan - fromTime).TotalMilliseconds;
          var progress = span > 0 ? (time - fromTime).TotalMilliseconds / span : 1;
          path.SetValue(target, fromValue + (frame.Value - fromValue) * progress);
          return;
        }
        fromValue = frame.Value;
        fromTime = frame.KeyTime.TimeSpan;
      }
      if (KeyFrames.Count > 0)
      {
        path.SetValue(target, fromValue);
      }
    }
  }

  public abstract class DoubleKeyFrame : DependencyObject
  {
    public double Value { get; set; }
    public KeyTime KeyTime { get; set; }
  }

  public sealed class LinearDoubleKeyFrame : DoubleKeyFrame
  {
  }

  public sealed class SplineDoubleKeyFrame : DoubleKeyFrame
  {
    public SplineDoubleKeyFrame()
    {
      KeySpline = new KeySpline();
    }

    public KeySpline KeySpline { get; set; }
  }

  public sealed class KeySpline
  {
    public Point ControlPoint1 { get; set; }
    public Point ControlPoint2 { get; set; }
  }
}
