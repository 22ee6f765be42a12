// Stand-in for the Silverlight runtime (System.Windows.Input): keys and mouse event arguments.
namespace System.Windows.Input
{
  public enum Key
  {
    Alt,
    Back,
    Delete,
    Down,
    End,
    Home,
    Insert,
    Left,
    PageDown,
    PageUp,
    Right,
    Space,
    Up
  }

  public delegate void KeyEventHandler(object sender, KeyEventArgs e);

  public class KeyEventArgs : RoutedEventArgs
  {
    public Key Key { get; set; }
  }

  public delegate void MouseEventHandler(object sender, MouseEventArgs e);

  public class MouseEventArgs : RoutedEventArgs
  {
    internal Point Position { get; set; }

    // The position relative to the given element (null: the root)
    public Point GetPosition(UIElement relativeTo)
    {
      return relativeTo == null ? Position : relativeTo.FromRoot(Position);
    }
  }

  public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

  public class MouseButtonEventArgs : MouseEventArgs
  {
    public bool Handled { get; set; }
  }
}
