// Stand-in for the Seadragon engine (Microsoft.LiveLabs.Seadragon), a renderer: the reading of Deep Zoom .dzi images and .dzc collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.LiveLabs.Seadragon
{
  // A Deep Zoom image: its size, read from its .dzi
  public sealed class ImagePixelSource
  {
    public ImagePixelSource(string url)
    {
      var size = Collection.Load(url).Descendants().First(e => e.Name.LocalName == "Size");
      Size = new DPoint2D(Collection.Number(size, "Width"), Collection.Number(size, "Height"));
    }

    public DPoint2D Size { get; private set; }
  }

  public sealed class CollectionItem
  {
    internal double[] Viewport;

    public int Id { get; internal set; }
    public string Url { get; internal set; }
    public DPoint2D Size { get; internal set; }

    // The item's viewport in the collection (width, x, y); false when the collection gives none
    public bool GetViewport(ref double width, ref double originX, ref double originY)
    {
      if (Viewport == null)
      {
        return false;
      }
      width = Viewport[0];
      originX = Viewport[1];
      originY = Viewport[2];
      return true;
    }
  }

  // A Deep Zoom collection (.dzc or .xml): its items with id, source, size and viewport
  public sealed class Collection : IEnumerable<CollectionItem>
  {
    readonly List<CollectionItem> _items = new List<CollectionItem>();
    readonly Uri _uri;

    public Collection(string url, OpenMode mode)
    {
      _uri = new Uri(url, UriKind.RelativeOrAbsolute);
      foreach (var i in Load(url).Descendants().Where(e => e.Name.LocalName == "I"))
      {
        var size = i.Elements().First(e => e.Name.LocalName == "Size");
        var viewport = i.Elements().FirstOrDefault(e => e.Name.LocalName == "Viewport");
        _items.Add(new CollectionItem
        {
          Id = (int)Number(i, "Id"),
          Url = Resolve((string)i.Attribute("Source")),
          Size = new DPoint2D(Number(size, "Width"), Number(size, "Height")),
          Viewport = viewport == null ? null : new[] { Number(viewport, "Width"), Number(viewport, "X"), Number(viewport, "Y") }
        });
      }
    }

    internal static XDocument Load(string url)
    {
      using (var client = new WebClient())
      {
        return XDocument.Parse(client.DownloadString(url));
      }
    }

    internal static double Number(XElement e, string attribute)
    {
      return Double.Parse((string)e.Attribute(attribute), CultureInfo.InvariantCulture);
    }

    string Resolve(string source)
    {
      return _uri.IsAbsoluteUri ? new Uri(_uri, source).ToString() : source;
    }

    // Adds an image by its .dzi; returns its id
    public int AddItem(string url, bool load, string sourceType)
    {
      var id = _items.Count == 0 ? 0 : _items.Max(i => i.Id) + 1;
      var source = Resolve(url);
      _items.Add(new CollectionItem { Id = id, Url = source, Size = new ImagePixelSource(source).Size });
      return id;
    }

    public CollectionItem GetItemById(int id)
    {
      return _items.First(i => i.Id == id);
    }

    public IEnumerator<CollectionItem> GetEnumerator()
    {
      return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
