using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.LiveLabs.Seadragon;

namespace SeadragonDeepZoom
{
	class Document
	{
		double m_aspectRatio = 1.0;
		readonly List<SpringyRectPlacement>
			 m_placements = new List<SpringyRectPlacement>();
		readonly List<MultiScaleSubImage> m_subImageList = new List<MultiScaleSubImage>();

		Collection m_collection;
		DrawDevice m_device;

		SceneGraph m_sceneGraph;
		SceneNode m_frameNode;

		private void Arrange()
		{
			// Place the main image and add everything to a list
			List<DRect2D> arrangement
			  = new List<DRect2D>();

			foreach(MultiScaleSubImage msImage in m_subImageList)
			{
				DPoint2D sz = msImage.SceneNode.Drawable.Size;

				arrangement.Add(new DRect2D(0.0, 0.0, sz.X, sz.Y));
			}

			// Arrange everything
			DRect2D boundingBox = new DRect2D(0.0, 0.0, 1.0, 1.0);
			ArrangeInGrid(boundingBox,ref arrangement);

			for(int n = 0;n < arrangement.Count;n++)
			{
				m_subImageList[n].ViewportOrigin =
					new Point(arrangement[n].X0, arrangement[n].Y0);
				m_subImageList[n].ViewportWidth =
					1.0 / arrangement[n].Width();
			}
		}

		private void ArrangeInGrid
			(DRect2D boundingBox
			, ref List<DRect2D> arrangement)
		{
			if(arrangement.Count == 0) return;

			// Determine the grid layout
			// We shouldn't get into an infinite loop since numColumns >> 1 => numRows=1.
			double dx;
			int numRows = 0, numColumns = 0;

			do
			{
				numColumns++;

				dx = boundingBox.Width() / numColumns;
				numRows = (int)Math.Floor(boundingBox.Height() / dx);
			}
			while(numRows * numColumns < arrangement.Count);


			// Map into grid cells.
			for(int i = 0;i < numRows;i++)
			{
				for(int j = 0;j < numColumns;j++)
				{
					int n = i * numColumns + j;

					if(n >= arrangement.Count)
						// We've placed all the rectangles, so nothing left to do.
						break;

					DPoint2D pos = new DPoint2D(boundingBox.X0 + j * dx
						, boundingBox.Y0 + i * dx);
					DRect2D cell = new DRect2D(pos.X, pos.Y, pos.X + dx, pos.Y + dx);

					double margin = dx * 0.05;
					DRect2D frame = new DRect2D(cell.X0 + margin
							, cell.Y0 + margin
							, cell.X1 - margin
							, cell.Y1 - margin);

					DPoint2D sz = arrangement[n].Size;
					double aspectRatio = sz.X / sz.Y;

					// Fit aspect ratio
					if(aspectRatio < 1)
					{
						// tall rect - size vertically and merge in remaining space horizontally
						arrangement[n].Y0 = frame.Y0;
						arrangement[n].Y1 = frame.Y1;

						double xMargin = 0.5 * (frame.Width() - arrangement[n].Height() * aspectRatio);

						arrangement[n].X0 = frame.X0 + xMargin;
						arrangement[n].X1 = frame.X1 - xMargin;
					}
					else
					{
						// wide rect - size horizontally and merge in remaining space vertically
						arrangement[n].X0 = frame.X0;
						arrangement[n].X1 = frame.X1;

						double yMargin = 0.5 * (frame.Height() - arrangement[n].Width() / aspectRatio);

						arrangement[n].Y0 = frame.Y0 + yMargin;
						arrangement[n].Y1 = frame.Y1 - yMargin;
					}
				}
			}
		}

		private void Attach(SceneGraph sceneGraph,SceneNode frameNode)
		{
			Detach();

			m_sceneGraph = sceneGraph;
			m_frameNode = frameNode;

			foreach (SpringyRectPlacement p in m_placements)
			{
				m_sceneGraph.AddNode(p.SceneNode);
				m_sceneGraph.AddEdge(frameNode, p.SceneNode);
			}
			foreach (MultiScaleSubImage msi in m_subImageList)
			{
				m_sceneGraph.AddNode(msi.SceneNode);
				m_sceneGraph.AddEdge(frameNode,msi.SceneNode);
			}
		}

		public void Close()
		{
			Detach();
			m_placements.Clear();
			m_subImageList.Clear();
			m_collection = null;
			m_device = null;
		}
		private void Detach()
		{
			if(m_sceneGraph == null) return; // detached already.

			try
			{
			foreach (SpringyRectPlacement p in m_placements)
				m_sceneGraph.DeleteNode(p.SceneNode);

			foreach (MultiScaleSubImage msi in m_subImageList)
			{
				m_sceneGraph.DeleteNode(msi.SceneNode);
			}
			}
			catch(Exception)
			{
			}
			
			m_sceneGraph = null;
			m_frameNode = null;
		}

		/// <summary>
		/// Open a single image.
		/// </summary>
		public void Open
			 (string url,DrawDevice device,SceneGraph sceneGraph,SceneNode frameNode)
		{
			Close();

			if(url.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase)
				||
				url.EndsWith(".dzc", StringComparison.CurrentCultureIgnoreCase)
				)
			{
				Collection collection = new Collection(url,OpenMode.Sync);
				Open(collection,device,sceneGraph,frameNode);
				return;
			}
			else if(url.EndsWith(".dzi", StringComparison.CurrentCultureIgnoreCase))
			{
				m_device = device;

				ImageDrawable imageDrawable = new ImageDrawable(m_device);
				imageDrawable.Source = new ImagePixelSource(url);

				DPoint2D sz = imageDrawable.Size;
				m_aspectRatio = sz.X / sz.Y;

				double maxSideLength = Math.Max(sz.X, sz.Y);
				double sizeX = sz.X / maxSideLength;
				double sizeY = sz.Y / maxSideLength;

				double centerX = (1.0 - sizeX) / 2;
				double centerY = (1.0 - sizeY) / 2;

				m_placements.Add(new SpringyRectPlacement());

				m_placements[0].SceneNode = new SceneNode();
				m_placements[0].SceneNode.Drawable = imageDrawable;
				m_placements[0].PosSpringX.SetCurrentAndTarget(centerX);
				m_placements[0].PosSpringY.SetCurrentAndTarget(centerY);
				m_placements[0].SizeSpringX.SetCurrentAndTarget(sizeX);
				m_placements[0].SizeSpringY.SetCurrentAndTarget(sizeY);

				Attach(sceneGraph,frameNode);
			}
			else
				throw new ArgumentException();
		}

		#region AddImages

		/// <summary>
		/// Add a single image to the collection.
		/// </summary>
		public MultiScaleSubImage AddImage
			(string url, double width, Point origin, int zIndex)
		{
			//	Register an empty item in the collection.
			int id = m_collection.AddItem(url, true, "ImagePixelSource");
			var item = m_collection.GetItemById(id);

			var civsource = new CollectionItemDrawableSource(m_collection, item.Id);
			var civdrawable = new CollectionItemDrawable(m_device);
			civdrawable.Source = civsource;

			var msSubImage = new MultiScaleSubImage(item.Url,civdrawable);
			msSubImage.ViewportWidth = width;
			msSubImage.ViewportOrigin = origin;
			msSubImage.ZIndex = zIndex;

			m_subImageList.Add(msSubImage);

			m_sceneGraph.AddNode(msSubImage.SceneNode);
			m_sceneGraph.AddEdge(m_frameNode, msSubImage.SceneNode);

			return msSubImage;
		}
		#endregion

		/// <summary>
		/// Open a whole collection of images.
		/// </summary>
		public void Open(Collection sdCollection,DrawDevice device,SceneGraph sceneGraph,SceneNode frameNode)
		{
			Close();

			m_device = device;
			m_collection = sdCollection;

			bool arranged = false;

			// Create a MultiScaleSubImage for each item in the collection, and layout the grid.
			int i = 0;
			double width = 0.0, originX = 0.0, originY = 0.0;
			foreach (CollectionItem item in sdCollection)
			{
				var civsource = new CollectionItemDrawableSource(m_collection,item.Id);
				var civdrawable = new CollectionItemDrawable(m_device);
				civdrawable.Source = civsource;

				m_subImageList.Add(new MultiScaleSubImage(item.Url, civdrawable));

				if(item.GetViewport(ref width, ref originX, ref originY))
				{
					//	Convert from units of (original-collection-width)
					//	to (window-width == 1 window-height == inverseAR )

					double invWidth = 1.0 / width;

					double originUpperLeftX = invWidth * -originX;
					double originUpperLeftY = invWidth * -originY;


					m_subImageList[i].ViewportWidth = width;
					m_subImageList[i].ViewportOrigin =
						new Point(originUpperLeftX, originUpperLeftY);
					m_subImageList[i].ZIndex = i;

					arranged = true;
				}

				i++;
			}

			if(!arranged)
			{
				// Selects layout.
				Arrange();
			}

			//Aspect ratio comes from the region bounding all positions and sizes.
			DRect2D region = new DRect2D(0.0, 0.0, 0.0, 0.0);

			foreach (MultiScaleSubImage item in m_subImageList)
			{
				var p = item.m_placement;
				var origin = new DPoint2D(p.PosSpringX.Target,p.PosSpringY.Target);

				DRect2D r = new DRect2D(origin.X, origin.Y,
					origin.X + p.SizeSpringX.Target, origin.Y + p.SizeSpringY.Target);

				if(region.Width() == 0.0) region = r;
				else
				{
					//	Expand region by sweeping each rect onto the region.
					region.X0 = Math.Min(region.X0,r.X0);
					region.Y0 = Math.Min(region.Y0,r.Y0);
					region.X1 = Math.Max(region.X1,r.X1);
					region.Y1 = Math.Max(region.Y1,r.Y1);
				}
			}

			m_aspectRatio = region.Width() / region.Height();

			Attach(sceneGraph,frameNode);
		}

		/// <summary>
		/// Apply changes to image sceneNode's in the document's sceneGraph.
		/// </summary>
		public void Update()
		{
			foreach (SpringyRectPlacement p in m_placements)
				p.update();

			foreach (MultiScaleSubImage item in m_subImageList)
			{
				item.Update();
			}
		}

		/// <summary>
		/// Return the approximate aspect ratio of the crop of the image at the base level of detail.
		/// </summary>
		public Double AspectRatio { get { return m_aspectRatio; } }

		public ReadOnlyCollection<MultiScaleSubImage> SubImages
		{
			get { return new ReadOnlyCollection<MultiScaleSubImage>(m_subImageList); }
		}
	};
}
