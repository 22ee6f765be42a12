// Stand-in for the Seadragon engine (Microsoft.LiveLabs.Seadragon), a renderer: scene graph, springy placements and drawables. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace Microsoft.LiveLabs.Seadragon
{
  public enum OpenMode
  {
    Sync,
    Async
  }

  public sealed class DrawDevice
  {
  }

  public class Drawable
  {
    public virtual DPoint2D Size { get { return new DPoint2D(1, 1); } }
  }

  public sealed class SceneNode
  {
    public Drawable Drawable { get; set; }
    public float DrawPriority { get; set; }
  }

  public sealed class SceneGraph
  {
    readonly List<SceneNode> _nodes = new List<SceneNode>();
    readonly List<KeyValuePair<SceneNode, SceneNode>> _edges = new List<KeyValuePair<SceneNode, SceneNode>>();

    public IList<SceneNode> Nodes { get { return _nodes; } }

    public void AddNode(SceneNode node)
    {
      _nodes.Add(node);
    }

    public void AddEdge(SceneNode from, SceneNode to)
    {
      _edges.Add(new KeyValuePair<SceneNode, SceneNode>(from, to));
    }

    public void DeleteNode(SceneNode node)
    {
      _nodes.Remove(node);
      _edges.RemoveAll(e => e.Key == node || e.Value == node);
    }
  }

  // A value that moves to its target a share of the way at each update
  public sealed class Spring
  {
    public double Current { get; set; }
    public double Target { get; set; }

    public void SetCurrentAndTarget(double v)
    {
      Current = Target = v;
    }

    internal void Update()
    {
      Current += (Target - Current) * 0.3;
      if (Math.Abs(Target - Current) < 1e-9)
      {
        Current = Target;
      }
    }
  }

  // Where a drawable stands: position, size and opacity, each on a spring
  public sealed class SpringyRectPlacement
  {
    public SpringyRectPlacement()
    {
      PosSpringX = new Spring();
      PosSpringY = new Spring();
      SizeSpringX = new Spring();
      SizeSpringY = new Spring();
      OpacitySpring = new Spring();
    }

    public SceneNode SceneNode { get; set; }
    public string FileName { get; set; }
    public Spring PosSpringX { get; private set; }
    public Spring PosSpringY { get; private set; }
    public Spring SizeSpringX { get; private set; }
    public Spring SizeSpringY { get; private set; }
    public Spring OpacitySpring { get; private set; }

    public void update()
    {
      foreach (var spring in new[] { PosSpringX, PosSpringY, SizeSpringX, SizeSpringY, OpacitySpring })
      {
        spring.Update();
      }
    }
  }

  public sealed class ImageDrawable : Drawable
  {
    public ImageDrawable(DrawDevice device)
    {
    }

    public ImagePixelSource Source { get; set; }
    public override DPoint2D Size { get { return Source.Size; } }
  }

  public sealed class CollectionItemDrawable : Drawable
  {
    public CollectionItemDrawable(DrawDevice device)
    {
    }

    public CollectionItemDrawableSource Source { get; set; }
    public override DPoint2D Size { get { return Source.Item.Size; } }
  }

  public sealed class CollectionItemDrawableSource
  {
    public CollectionItemDrawableSource(Collection collection, int id)
    {
      Item = collection.GetItemById(id);
    }

    internal CollectionItem Item { get; private set; }
  }
}
