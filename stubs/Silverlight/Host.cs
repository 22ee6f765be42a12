// Stand-in for the Silverlight plug-in (not in Silverlight's API): the host logic that starts an application, runs the dispatcher, lays out, delivers input and describes the screen.
using System.Windows.Threading;

namespace System.Windows.Hosting
{
  public static class PluginHost
  {
    // A layout pass over the tree below the root, which gets the given size
    public static void Layout(FrameworkElement root, Size size)
    {
      root.Layout(size);
    }

    // Runs the dispatcher for the given time
    public static void Wait(int milliseconds)
    {
      Dispatcher.CurrentDispatcher.Run(TimeSpan.FromMilliseconds(milliseconds));
    }
  }
}
