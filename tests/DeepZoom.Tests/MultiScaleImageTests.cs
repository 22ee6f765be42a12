/*
 * Tests the MultiScaleImage control hosted by PluginHost. Each test writes Deep Zoom .dzi or .dzc
 * descriptors into a temp folder made once per run, and opens them as tile sources, either
 * directly or through XamlReader.Load. It then lays the control out at a chosen size with
 * PluginHost.Layout and checks sub-image placement, the mapping between logical and element
 * coordinates, zoom limits, spring motion and the tiles a source is asked for. The tests share the
 * static Folder, and one of them changes the process's current directory. Parallel test runs are
 * turned off for the assembly. Where events or tile requests follow a change, the test calls
 * PluginHost.Wait before asserting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Hosting;
using System.Windows.Markup;
using SeadragonDeepZoom;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeepZoom.Tests
{
  public class MultiScaleImageTests
  {
    /// <summary>
    /// Made once, when the class is first used, under a fresh GUID name and shared by every test. A
    /// file written twice under one name, as a.dzi is by each Collection call, is overwritten.
    /// </summary>
    static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dz-" + Guid.NewGuid())).FullName;

    // Writes a file into the test folder; returns its URI
    static Uri Write(string name, string text)
    {
      File.WriteAllText(Path.Combine(Folder, name), text);
      // Built from an absolute path, so the result is a file URI that tile sources and XAML can
      // take as Source.
      return new Uri(Path.Combine(Folder, name));
    }

    static Uri Image(string name, int width, int height)
    {
      // A single-image descriptor of the given pixel size: 300 by 100 gives the aspect ratio of 3
      // checked below.
      return Write(name, "<Image xmlns='http://schemas.microsoft.com/deepzoom/2008' TileSize='256' Overlap='1' Format='jpg'><Size Width='" + width + "' Height='" + height + "'/></Image>");
    }

    static Uri Collection(string name, params string[] viewports)
    {
      Image("a.dzi", 100, 100);
      // Each viewport string becomes one item with Id and N equal to its index, all pointing at
      // the 100x100 a.dzi written above. An empty string leaves that item without a Viewport
      // element.
      var items = viewports.Select((v, i) => "<I Id='" + i + "' N='" + i + "' Source='a.dzi'><Size Width='100' Height='100'/>" + v + "</I>");
      return Write(name, "<Collection xmlns='http://schemas.microsoft.com/deepzoom/2008' MaxLevel='7' TileSize='256' Format='jpg'><Items>" + String.Concat(items) + "</Items></Collection>");
    }

    static MultiScaleImage Shown(MultiScaleTileSource source, double width, double height)
    {
      // Springs are off so that viewport values set by a test can be read back at once, as the
      // asserts expect.
      var image = new MultiScaleImage { Source = source, UseSprings = false };
      PluginHost.Layout(image, new Size(width, height));
      return image;
    }

    [Fact]
    public void SourceOpensImagesAndCollectionsWithTheirSubImagesPlaced()
    {
      var collection = Collection("placed.dzc", "<Viewport Width='2' X='0' Y='0'/>", "<Viewport Width='2' X='-1' Y='0'/>");
      var image = Shown(new DeepZoomImageTileSource(collection), 800, 400);
      // With Width 2, the expected origins for X = 0 and X = -1 are 0 and 0.5, that is 0 / 2 and 1
      // / 2.
      Assert.Equal(new[] { new Point(0, 0), new Point(0.5, 0) }, image.SubImages.Select(s => s.ViewportOrigin));
      Assert.Equal(new[] { 2.0, 2.0 }, image.SubImages.Select(s => s.ViewportWidth));
      Assert.Equal(2.0, image.AspectRatio);

      var dzi = Image("wide.dzi", 300, 100);
      // Source is given as a file URI string attribute, so this checks that XAML turns the string
      // into a tile source: a 300x100 image gives aspect ratio 3.
      var fromXaml = (MultiScaleImage)XamlReader.Load("<MultiScaleImage xmlns='clr-namespace:SeadragonDeepZoom;assembly=SeadragonDeepZoom' Source='" + dzi + "'/>");
      Assert.Equal(3.0, fromXaml.AspectRatio, 6);
      Assert.Empty(fromXaml.SubImages);

      // A bare file name must resolve against the current directory. The finally block restores
      // the directory so that later tests see the original one.
      var directory = Environment.CurrentDirectory;
      Environment.CurrentDirectory = Folder;
      try
      {
        var relative = (MultiScaleImage)XamlReader.Load("<MultiScaleImage xmlns='clr-namespace:SeadragonDeepZoom;assembly=SeadragonDeepZoom' Source='wide.dzi'/>");
        Assert.Equal(3.0, relative.AspectRatio, 6);
      }
      finally
      {
        Environment.CurrentDirectory = directory;
      }
    }

    [Fact]
    public void CollectionWithoutViewportsIsLaidOutInAGridAndTakesAddedImages()
    {
      var image = Shown(new DeepZoomImageTileSource(Collection("grid.dzc", "", "", "")), 800, 400);
      // Each box takes the sub-image's origin as its corner and 1 / ViewportWidth as both sides,
      // since every item is square.
      var boxes = image.SubImages.Select(s => new Rect(s.ViewportOrigin.X, s.ViewportOrigin.Y, 1 / s.ViewportWidth, 1 / s.ViewportWidth)).ToList();
      Assert.Equal(3, boxes.Count);
      foreach (var box in boxes)
      {
        Assert.True(box.X >= 0 && box.Y >= 0 && box.Right <= 1 && box.Bottom <= 1 && box.Width > 0.2, box.ToString());
        // Rect is a struct, so r is a copy and Intersect leaves the list unchanged. The tolerance
        // checks treat boxes that only share an edge (zero width or height after Intersect) as not
        // overlapping, so each box must overlap only itself.
        Assert.Equal(1, boxes.Count(other => { var r = other; r.Intersect(box); return !r.IsEmpty && r.Width > 1e-9 && r.Height > 1e-9; }));
      }

      // The new image joins SubImages as the fourth entry, and the last argument becomes its
      // ZIndex.
      var added = image.AddImage("a.dzi", 4, new Point(0.1, 0.2), 5);
      Assert.Equal(4, image.SubImages.Count);
      Assert.Equal(5, added.ZIndex);
    }

    [Fact]
    public void LogicalCoordinatesAreInImageWidthsOnBothAxes()
    {
      var image = Shown(null, 800, 400);
      image.ViewportWidth = 2;
      image.ViewportOrigin = new Point(0.5, 0.25);
      // With ViewportWidth 2 across 800 pixels, one logical unit is 400 pixels on both axes. So
      // (800, 400) maps to (0.5 + 800/400, 0.25 + 400/400) = (2.5, 1.25).
      Assert.Equal(new Point(0.5, 0.25), image.ElementToLogicalPoint(new Point(0, 0)));
      Assert.Equal(new Point(2.5, 1.25), image.ElementToLogicalPoint(new Point(800, 400)));
      Assert.Equal(new Point(200, 100), image.LogicalToElementPoint(image.ElementToLogicalPoint(new Point(200, 100))));

      var changed = 0;
      var finished = 0;
      image.ViewportChanged += (s, e) => changed++;
      image.MotionFinished += (s, e) => finished++;
      // The handlers attach after the viewport was set, so only this new layout is counted: one
      // change and one finished motion, and the origin stays put.
      PluginHost.Layout(image, new Size(400, 400));
      Assert.Equal(new Point(0.5, 0.25), image.ViewportOrigin);
      PluginHost.Wait(100);
      Assert.Equal(new[] { 1, 1 }, new[] { changed, finished });
    }

    [Fact]
    public void ZoomKeepsItsPointFixedWithinTheZoomLimits()
    {
      var image = Shown(null, 800, 400);
      var before = image.LogicalToElementPoint(new Point(0.6, 0.3));
      // Zooming by 4 from the default width 1 gives 1 / 4 = 0.25, and the zoom point keeps its
      // element position.
      image.ZoomAboutLogicalPoint(4, 0.6, 0.3);
      Assert.Equal(0.25, image.ViewportWidth, 9);
      var after = image.LogicalToElementPoint(new Point(0.6, 0.3));
      Assert.Equal(before.X, after.X, 6);
      Assert.Equal(before.Y, after.Y, 6);

      image.ViewportWidth = 1e9;
      // The width is clamped: 1e9 becomes 1 / 0.003 ≈ 333.33 and 1e-9 becomes 1 / 100000.
      Assert.Equal(1 / 0.003, image.ViewportWidth, 6);
      image.ViewportWidth = 1e-9;
      Assert.Equal(1 / 100000.0, image.ViewportWidth, 9);
    }

    [Fact]
    public void SpringsReachTheTargetWithoutOvershootAndTellWhenDone()
    {
      var image = Shown(null, 800, 400);
      image.UseSprings = true;
      var xs = new List<double>();
      var finished = 0;
      image.ViewportChanged += (s, e) => xs.Add(image.ViewportOrigin.X);
      image.MotionFinished += (s, e) => finished++;
      image.ViewportOrigin = new Point(1, 0);
      // Waits up to 100 × 50 ms = 5 s for the motion to finish.
      for (int i = 0; i < 100 && finished == 0; i++)
      {
        PluginHost.Wait(50);
      }
      Assert.Equal(1, finished);
      Assert.True(xs.Count > 10);
      // Origins that never decrease on the way from 0 to 1 mean the spring does not overshoot, and
      // the last value must end within 0.001 of the target.
      Assert.Equal(xs.OrderBy(x => x), xs);
      Assert.InRange(xs.Last(), 0.999, 1);
    }

    sealed class Tiles : MultiScaleTileSource
    {
      public readonly List<string> Asked = new List<string>();

      /// <summary>
      /// A 1000x500 image with 256x256 tiles and no overlap.
      /// </summary>
      public Tiles() : base(1000, 500, 256, 256, 0) { }

      protected override void GetTileLayers(int tileLevel, int tilePositionX, int tilePositionY, IList<object> tileImageLayerSources)
      {
        // Each request is recorded as "level/column_row", and that text is handed back as the
        // tile's only layer.
        Asked.Add(tileLevel + "/" + tilePositionX + "_" + tilePositionY);
        tileImageLayerSources.Add(Asked.Last());
      }
    }

    [Fact]
    public void CustomTileSourceGivesItsAspectAndIsAskedForTheTilesInView()
    {
      var tiles = new Tiles();
      var image = Shown(tiles, 500, 250);
      Assert.Equal(2.0, image.AspectRatio);
      PluginHost.Wait(100);
      // At 500 pixels wide, level 9 (500x250) fits the view, and 500 pixels need tile columns 0
      // and 1 of row 0.
      Assert.Equal(new[] { "9/0_0", "9/1_0" }, tiles.Asked);

      image.ViewportWidth = 0.25;
      image.ViewportOrigin = new Point(0.5, 0);
      PluginHost.Wait(100);
      // Width 0.25 shows the image at 2000 pixels, so level 10 (1000 pixels wide) is used. Logical
      // x from 0.5 to 0.75 is pixels 500 to 750 there, which covers columns 1 and 2, and 125 rows
      // of pixels stay in row 0.
      Assert.Equal(new[] { "10/1_0", "10/2_0" }, tiles.Asked.Skip(2));
    }
  }
}
