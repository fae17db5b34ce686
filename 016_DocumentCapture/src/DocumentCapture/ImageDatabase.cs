/*
 * Each added file becomes one entry per frame or PDF page, and an entry holds only metadata, a
 * path and its properties; pixels are decoded on demand through a small per-thread CacheManager
 * and scaled into a separate thumbnail cache keyed by the entry's Guid. Callers address entries by
 * index or Guid, and index-based methods check the range and return null, zero or an empty value
 * instead of throwing. Files flagged temporary belong to the database: they are deleted on
 * removal, replacement or Clear, and names that cannot be deleted yet are queued in disposedImages
 * and retried at the end of Clear. Out-of-memory while decoding is handled by purging the decoded
 * cache, forcing a throttled collection and retrying once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.IO;
using Mivolix.IO.Imaging;
using Mivolix.Imaging.IO;
using Mivolix.Imaging;

namespace DocumentCapture
{
    public sealed class ImageDatabase : IDisposable , IImageDatabase
	{
		#region Define
		/// <summary>
		/// Edge length in pixels of the square that thumbnails are fitted into.
		/// </summary>
		private const int ThumbnailSize = 112;
		#endregion

		#region Parameter
		/// <summary>
		/// Keyed by entry Id rather than position, so thumbnails stay valid across Sort, Swap and
		/// MoveImage and are dropped only when a page's pixels change.
		/// </summary>
		ThumbnailCacheManager thumbanailCache = new ThumbnailCacheManager();
		/// <summary>
		/// Page order as shown to callers; a multi-page file contributes several consecutive
		/// entries that share one FileName and differ in FrameIndex.
		/// </summary>
		private List<ImageDbItem> images = new List<ImageDbItem>();
		/// <summary>
		/// Decoded images keyed by file name and the thread that decoded them; entries hold only
		/// paths, so pixels come from here.
		/// </summary>
		private CacheManager cacheMgr = new CacheManager();
		/// <summary>
		/// Temporary files whose deletion failed with an IOException; DeletePendingCache retries
		/// them and then empties the list.
		/// </summary>
		private List<string> disposedImages = new List<string>();
		#endregion

		#region Public Method

		/// <summary>
		/// Order matters: purging thumbnails and decoded images first releases bitmaps that can
		/// still hold files open, so the deletions in ClearDbItems can succeed, and anything that
		/// still fails is retried last.
		/// </summary>
		public void Clear()
		{
			ClearThumbnailCache();
			ClearDbItems();
			DeletePendingCache();
		}

		#region Private method
		/// <summary>
		/// Temporary files are deleted before their entry is disposed; an IOException queues the
		/// name for a later retry, and a SecurityException leaves the file in place without queuing
		/// it.
		/// </summary>
		private void ClearDbItems()
		{
			foreach (ImageDbItem item in images)
			{
				if (item.IsTemporary)
				{
					try
					{
						if (File.Exists(item.FileName))
						{
							File.Delete(item.FileName);
						}
						item.Dispose();
					}
					catch (System.IO.IOException)
					{
						disposedImages.Add(item.FileName);
					}
					catch (System.Security.SecurityException)
					{
					}
				}
				else
				{
					item.Dispose();
				}
			}

			images.Clear();
		}

		private void ClearThumbnailCache()
		{
			if (thumbanailCache != null)
			{
				// ThumbnailCacheManager.Dispose only empties its dictionaries, so the same
				// instance keeps working after Clear.
				thumbanailCache.Dispose();
			}

			cacheMgr.PurgeAllCache();
		}


		/// <summary>
		/// Second chance for temporary files that could not be deleted earlier; failures here are
		/// ignored and the names are forgotten.
		/// </summary>
		private void DeletePendingCache()
		{
			foreach (string file in disposedImages)
			{
				try
				{
					if (File.Exists(file))
					{
						File.Delete(file);
					}
				}
				catch (Exception)
				{
				}
			}
			disposedImages.Clear();
		}


		#endregion

		/// <summary>
		/// While a lock is held, PurgeAllCache and cache evictions dispose only images decoded on
		/// the calling thread, leaving other threads' decoded images alone.
		/// </summary>
		public IImageDatabaseLock CreateCacheLock()
		{
			return cacheMgr.CreateLock();
		}

		/// <summary>
		/// The returned ImageFile stores the index, not the Id, so after a reorder it reads
		/// whichever entry is then at that position.
		/// </summary>
		public ImageFile GetImageFile(int index)
		{
			if (0 <= index && index < ItemCount)
			{
				return new ImageFile(this, index, images[index].HasMultiPage);
			}
			return null;
		}

		public Image GetImage(Guid id)
		{
			for (int i = 0; i < images.Count; i++)
			{
				if (images[i].Id == id)
				{
					return GetImage(i);
				}
			}
			return null;
		}

		/// <summary>
		/// Fetches the decoded image from the cache. On OutOfMemoryException it purges the cache,
		/// forces a collection and tries once more. For multi-page entries it then selects the
		/// entry's frame on the shared decoded object. Any other exception, or an out-of-range
		/// index, gives null.
		/// </summary>
		public Image GetImage(int index)
		{
			try
			{
				lock (images)
				{
					if (0 <= index && index < images.Count)
					{
						ImageDbItem item = images[index];
						IDbImage img=null;
						try
						{
							img = cacheMgr.GetCacheImage(images[index].FileName);
						}
						catch (System.OutOfMemoryException)
						{
							cacheMgr.PurgeAllCache();
							ForceGC();
						}
						// img is still null only when the first fetch threw OutOfMemoryException,
						// so this is the single retry after the purge.
						if (img == null)
						{
							img = cacheMgr.GetCacheImage(images[index].FileName);
						}

						if (item.HasMultiPage && img != null)
						{
							return GetFrameImage(item, img);
						}
						else if (img == null)
						{
							return null;
						}
						else
						{
							return img.Image;
						}
					}
				}
			}
			catch (Exception)
			{
				;
			}

			return null;

		}

		/// <summary>
		/// Tick count of the last forced collection; static, so the throttle in ForceGC applies
		/// across every database instance.
		/// </summary>
		static int lastGC = 0;

		/// <summary>
		/// The decoded object is shared by all frames of a file, so the returned Image changes if
		/// another frame is selected later. The same OOM purge and single retry as GetImage apply.
		/// </summary>
		private Image GetFrameImage(ImageDbItem item, IDbImage image)
		{
			try
			{
				// DbPDFImage always returns 0 here, while DbImage passes the GDI+ result through;
				// any nonzero value is treated as failure and gives null.
				if (image.SelectActiveFrame(item.FrameIndex) == 0)
				{
					return image.Image;
				}
				else
					return null;
			}
			catch (System.OutOfMemoryException)
			{
				cacheMgr.PurgeAllCache();
				ForceGC();
			}

			if (image.SelectActiveFrame(item.FrameIndex) == 0)
			{
				return image.Image;
			}
			else
				return null;
		}

		/// <summary>
		/// Decodes the file only to read frame count and metadata, then disposes the decoder;
		/// entries keep just the path. Entries go after position index (see the private overload).
		/// I/O, argument, Win32 and invalid-operation errors give false.
		/// </summary>
		public bool InsertImage(int index, string file, bool isTemporary)
		{
			try
			{
				lock (images)
				{
					string extension = Path.GetExtension(file);
					if (extension.ToUpper() == ".PDF")
					{
						using (DbPDFImage img = new DbPDFImage(file))
						{
							if (img != null)
							{
								return InsertImage(index, file, isTemporary, img);
							}
						}
					}
					else
					{
						using (DbImage img = CreateBitmapImage(file))
						{
							if (img != null)
							{
								return InsertImage(index, file, isTemporary, img);
							}
						}
					}
				}
			}
			catch (System.IO.IOException)
			{
			}
			catch (System.ArgumentException)
			{
			}
			catch (System.ComponentModel.Win32Exception)
			{
			}
			catch (System.InvalidOperationException)
			{
			}
			return false;
		}

		public bool AddImage(string fileName)
		{
			return AddImage(fileName, false);
		}

		/// <summary>
		/// Appends one entry per frame or page to the end of the list. The extension test is
		/// case-insensitive through ToUpper. Decode errors give false, and OutOfMemoryException
		/// also purges the cache and forces a collection before returning false.
		/// </summary>
		public bool AddImage(string fileName, bool isTemporary)
		{
			try
			{
				Debug.WriteLine("Add Image");
				lock (images)
				{
					string extension = Path.GetExtension(fileName);
					if (extension.ToUpper() == ".PDF")
					{
						using (DbPDFImage img = new DbPDFImage(fileName))
						{
							if (img != null)
							{
								return AddImage(fileName, isTemporary, img);
							}
						}
					}
					else if (extension.ToUpper() == ".BMP")
					{
						using (DbBMPImage img = new DbBMPImage(fileName))
						{
							if (img != null)
							{
								return AddImage(fileName, isTemporary, img);
							}
						}
					}
					else
					{
						using (DbImage img = CreateBitmapImage(fileName))
						{
							if (img != null)
							{
								return AddImage(fileName, isTemporary, img);
							}
						}
					}
				}
			}
			catch (System.IO.IOException)
			{
			}
			catch (System.ArgumentException)
			{
			}
			catch (System.ComponentModel.Win32Exception)
			{
			}
			catch (System.InvalidOperationException)
			{
			}
			catch (System.OutOfMemoryException)
			{
				PurgeCache();
				ForceGC();
			}
			return false;
		}

		/// <summary>
		/// Runs at most once every 10,000 ms of Environment.TickCount. Collect,
		/// WaitForPendingFinalizers, Collect lets finalizers release GDI+ memory, and the second
		/// pass reclaims what they freed.
		/// </summary>
		private static void ForceGC()
		{
			if (Environment.TickCount - lastGC > 10000)
			{
				lastGC = Environment.TickCount;
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				Debug.WriteLine("Force GC is completed");
			}
		}

		/// <summary>
		/// One purge-and-collect retry on OutOfMemoryException; a second failure propagates to the
		/// caller.
		/// </summary>
		private DbImage CreateBitmapImage(string fileName)
		{
			try
			{
				return new DbImage(new Bitmap(fileName));
			}
			catch (OutOfMemoryException)
			{
				PurgeCache();
				ForceGC();
			}

			return new DbImage(new Bitmap(fileName));
		}

		/// <summary>
		/// Frame i goes to index + i + 1, clamped to the list end. Example: with 5 entries, index 2
		/// and a 3-frame file, the frames land at 3, 4 and 5; index -1 inserts at the front; an
		/// index past the end appends.
		/// </summary>
		private bool InsertImage(int index, string fileName, bool isTemporary, IDbImage img)
		{
			for (int i = 0; i < img.FrameCount; i++)
			{
				img.SelectActiveFrame(i);
				ImageDbItem item = CreateImageDbItem(fileName, isTemporary, img, i);
				images.Insert(Math.Min(images.Count, index + i + 1), item);
			}
			return true;
		}

		/// <summary>
		/// Inserts a second reference to the item at insertIndex + 1 and then removes the old one.
		/// Example with [A,B,C,D]: moving D with insertIndex 0 gives [A,D,B,C,D], then RemoveAt(4)
		/// gives [A,D,B,C] and returns 1. Moving A with insertIndex 2 gives [A,B,C,A,D], then
		/// RemoveAt(0) gives [B,C,A,D] and returns -1. An unknown Id returns 0.
		/// </summary>
		public int MoveImage(int insertIndex, Guid imageId)
		{
			ImageDbItem imageToInsert = null;
			int toRemoveIndex = 0;
			for (int i = 0; i < images.Count; i++)
			{
				if (images[i].Id == imageId)
				{
					imageToInsert = images[i];
					toRemoveIndex = i;
					break;
				}
			}

			if (imageToInsert != null)
			{
				images.Insert(Math.Min(images.Count, insertIndex + 1), imageToInsert);
				// When the old position is at or after insertIndex, the insertion shifted it up by
				// one, so the removal must use toRemoveIndex + 1.
				if (toRemoveIndex >= insertIndex)
				{
					images.RemoveAt(toRemoveIndex + 1);
					return 1;
				}
				else
				{
					images.RemoveAt(toRemoveIndex);
					return -1;
				}
			}

			return 0;
		}

		/// <summary>
		/// The caller must select frame i on img first, because size, resolution and pixel format
		/// are read from the active frame.
		/// </summary>
		private static ImageDbItem CreateImageDbItem(string fileName, bool isTemporary, IDbImage img, int i)
		{
			ImageInfo info = new ImageInfo(img.Size, img.HorizontalResolution, img.VerticalResolution, img.PixelFormat);

			ImageDbItem item = new ImageDbItem(info);
			{
				item.IsTemporary = isTemporary;
				item.FileName = fileName;
				item.HasMultiPage = (img.FrameCount > 1);
				item.FrameIndex = i;
				try
				{
					// If the file's creation time cannot be read, FileDate keeps the constructor
					// default of DateTime.Now.
					item.FileDate = (new FileInfo(fileName)).CreationTimeUtc;
				}
				catch
				{
				}
				item.OriginalFileName = Path.GetFileNameWithoutExtension(fileName);
			}
			return item;
		}

		/// <summary>
		/// Same per-frame entry creation as InsertImage, but appended in frame order.
		/// </summary>
		private bool AddImage(string fileName, bool isTemporary, IDbImage img)
		{
			for (int i = 0; i < img.FrameCount; i++)
			{
				img.SelectActiveFrame(i);
				ImageDbItem item = CreateImageDbItem(fileName, isTemporary, img, i);
				images.Add(item);
			}
			return true;
		}

		/// <summary>
		/// サムネイル作成
		/// </summary>
		private static Image createThumbnail(Image image, int w, int h)
		{
			// Produces a w x h bitmap with the image fitted inside at its own aspect ratio and
			// centred on a transparent background; any failure disposes the partial bitmap and
			// returns null.
			Bitmap bmp = null;
			try
			{
				bmp = new Bitmap(w, h);
				using (Graphics gph = Graphics.FromImage(bmp))
				{
					using (System.Drawing.Brush bgColorBrush = new SolidBrush(Color.Transparent))
					{
						gph.FillRectangle(bgColorBrush, 0, 0, w, h);

						// Example with 2550x3300 into 112x112: ratioW is 0.0439 and ratioH is
						// 0.0339, so ratio is 0.0339, the drawn size is about 86.5x112 and the
						// left offset is about 12.7.
						float ratioW = (float)w / image.Width;
						float ratioH = (float)h / image.Height;
						float ratio = Math.Min(ratioW, ratioH);
						ratioW = image.Width * ratio;
						ratioH = image.Height * ratio;

						gph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
						bool isDrawImageSuccess = false;
						try
						{
							gph.DrawImage(image, (w - ratioW) / 2, (h - ratioH) / 2, ratioW, ratioH);  // オリジナルをサムネイル画像に描画
							isDrawImageSuccess = true;
						}
						catch (System.OutOfMemoryException)
						{
							;	// 処理続行。キャンバスに描画ができていない状態。
						}
						catch
						{
						}

						// 例外発生でDrawImageが失敗した場合は自分で計算して描画
						if (!isDrawImageSuccess)
						{
							// When DrawImage fails, usually from OutOfMemoryException on very
							// large sources, a manual row-by-row nearest-neighbour scaler draws
							// into the same canvas instead.
							CreateThumbnailForBigImage(image, w, h, bmp, ratioW, ratioH);
						}
					}
				}
				return bmp;
			}
			catch (System.IO.IOException)
			{
				if (bmp != null)
				{
					bmp.Dispose();
				}
				return null;
			}
			catch (Exception)
			{
				if (bmp != null)
				{
					bmp.Dispose();
				}
				return null;
			}
		}

		/// <summary>
		/// Nearest-neighbour scaler that locks one source row at a time as 32bpp, so only a single
		/// row of the large image is converted at once. fw and fh are the fitted width and height
		/// from createThumbnail. Per-row errors are swallowed and that row stays transparent. Each
		/// row's locks are released even after an error.
		/// </summary>
		private static void CreateThumbnailForBigImage(Image image, int w, int h, Bitmap canvas, float fw, float fh)
		{
			Bitmap bmp = (Bitmap)image;
			// One destination row of 4 bytes per pixel, sized for the rounded-up fitted width.
			byte[] row = new byte[(int)(Math.Ceiling(fw) * 4 + 1)];
			for (int i = 0; i < row.Length; i++)
			{
				row[i] = 0;
			}

			byte[] source = new byte[bmp.Width * 4 + 1];
			for (int i = 0; i < fh; i++)
			{
				BitmapData bmpdata = null;
				BitmapData data = null;
				try
				{
					// Source row by proportion. Example: a source height of 10000 and fh of 112
					// give source row 5000 for destination row 56.
					int line = (int)(i * bmp.Height / fh);

					bmpdata = bmp.LockBits(new Rectangle(0, Math.Min(line, bmp.Height - 1), bmp.Width, 1),
						ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
					System.Runtime.InteropServices.Marshal.Copy(bmpdata.Scan0, source, 0, bmp.Width * 4);

					for (int k = 0; k < fw; k++)
					{
						// Each destination column picks source column k * width / fw; blue, green
						// and red are copied and alpha is forced to 255 so the pixel is opaque on
						// the transparent canvas.
						int x = (int)(k * bmp.Width / fw);
						row[k * 4 + 0] = source[x * 4];
						row[k * 4 + 1] = source[x * 4 + 1];
						row[k * 4 + 2] = source[x * 4 + 2];
						row[k * 4 + 3] = 255;
					}
					// Centres the scaled image vertically and horizontally, clamping the row to
					// the canvas height.
					int destLine = Math.Min(canvas.Height - 1, (int)(h - fh) / 2 + i);
					int posX = (int)(w - fw) / 2;
					data = canvas.LockBits(new Rectangle(posX, destLine, canvas.Width - posX, 1),
						ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
					System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0, (int)fw * 4);
				}
				catch (Exception)
				{
					;
				}
				if (bmpdata != null)
				{
					bmp.UnlockBits(bmpdata);
				}

				if (data != null)
				{
					canvas.UnlockBits(data);
				}
			}
		}

		public int ItemCount
		{
			get
			{
				return images.Count;
			}
		}

		/// <summary>
		/// Size comes from the metadata stored when the entry was created or updated, so no
		/// decoding is needed; an out-of-range index gives Size.Empty.
		/// </summary>
		public Size GetImageSize(int index)
		{
			if (index >= 0 && index < images.Count)
			{
				return images[index].ImageInfo.Size;
			}
			else
			{
				return Size.Empty;
			}
		}

		public float GetResolutionY(int index)
		{
			if (index >= 0 && index < images.Count)
			{
				return images[index].ImageInfo.DpiY;
			}
			else
			{
				return 0;
			}
		}

		public float GetResolutionX(int index)
		{
			if (index >= 0 && index < images.Count)
			{
				return images[index].ImageInfo.DpiX;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// An out-of-range index is ignored silently; setting an existing keyword overwrites its
		/// value.
		/// </summary>
		public void SetImageProperty(int index, string keyword, object value)
		{
			if (index >= 0 && index < images.Count)
			{
				images[index].SetProperty(keyword, value);
			}
		}

		public void ClearAllImageProperties()
		{
			foreach (ImageDbItem item in images)
			{
				item.ClearProperty();
			}
		}

		/// <summary>
		/// The keyword "Id" is reserved: it returns the entry's Guid and never reads the property
		/// dictionary.
		/// </summary>
		public object GetImageProperty(int index, string keyword)
		{
			if (index < 0 || index >= images.Count)
			{
				return null;
			}
			if (keyword == "Id")
			{
				return images[index].Id;
			}
			else
			{
				return images[index].GetProperty(keyword);
			}
		}

		/// <summary>
		/// Rough uncompressed pixel size in bytes. Example: 2000x3000 at 24bpp is 18,000,000 bytes.
		/// 1bpp rows are rounded up to whole bytes, and other formats count one byte per pixel.
		/// </summary>
		long GetEstimatedMemorySize(Image bmp)
		{
			switch (bmp.PixelFormat)
			{
				case PixelFormat.Format24bppRgb:
					return bmp.Width * 3 * bmp.Height;
				case PixelFormat.Format32bppRgb:
				case PixelFormat.Format32bppPArgb:
				case PixelFormat.Format32bppArgb:
					return bmp.Width * 4 * bmp.Height;
				case PixelFormat.Format1bppIndexed:
					return (bmp.Width + 7) / 8 * bmp.Height;
				case PixelFormat.Format8bppIndexed:
				default:
					return bmp.Width * bmp.Height;
			}
		}

		/// <summary>
		/// 33,554,432 bytes; results estimated at or above this are reloaded from the saved PNG in
		/// DoImageTransform.
		/// </summary>
		const long BigImageSize = 32L * 1024 * 1024;

		/// <summary>
		/// Runs cmd on the decoded page and saves the result as a temporary PNG that replaces the
		/// entry's file. Afterwards the entry always points to the PNG, is flagged temporary and
		/// single-page, and has lost its thumbnail. Any failure deletes the PNG and rethrows
		/// wrapped in ExternalException, leaving the entry as it was.
		/// </summary>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		public void DoImageTransform(int index, IImageTransform cmd)
		{
			string tempImgFile = string.Empty;
			bool isOutputPng = false;
			if (0 <= index && index < images.Count)
			{
				try
				{
					string fileName = images[index].FileName;
					// Lets the command ask for memory mid-run; the handler purges the decoded
					// cache, except the page the command works on, and forces a collection.
					cmd.RequestMemory += new EventHandler(cmd_MemoryRequest);
					Image img = GetImage(index);
					cacheMgr.TransformFile = fileName;
					using (CreateCacheLock())
					{
						using (Image resultImg = cmd.DoCommand(img))
						{
							if (resultImg != null)
							{
								tempImgFile = ProjectUtility.GetTempFileName();
								ProjectUtility.SaveAsPng(resultImg, tempImgFile);
								// Example: a 5000x7000 24bpp result is estimated at 105,000,000
								// bytes, above the limit, so the entry is updated from a bitmap
								// reloaded from the PNG. A 2000x3000 result (18,000,000 bytes) is
								// used directly.
								if (GetEstimatedMemorySize(resultImg) < BigImageSize)
								{
									UpdateImageDbItem(index, tempImgFile, resultImg);
									isOutputPng = true;
								}
							}
						}
					}
					if (!isOutputPng)
					{
						using (Bitmap bmp = new Bitmap(tempImgFile))
						{
							UpdateImageDbItem(index, tempImgFile, bmp);
						}
					}
					// Drops the decoded cache entry of the file the entry used before the
					// transform, now that the entry points to the PNG.
					cacheMgr.ClearCacheItem(fileName);
				}
				catch (Exception exc)
				{
					if (File.Exists(tempImgFile))
					{
						File.Delete(tempImgFile);
					}
					throw new System.Runtime.InteropServices.ExternalException(string.Empty, exc);
				}
			}
		}

		/// <summary>
		/// When the old file was temporary and no other page uses it, it is deleted, after its
		/// decoded cache entry is released so the file is not held open; an IOException queues it
		/// for a later retry. The entry is then re-pointed at tempImgFile and its thumbnail is
		/// dropped so GetCachedThumbnail rebuilds it.
		/// </summary>
		private void UpdateImageDbItem(int index, string tempImgFile, Image resultImg)
		{
			if (images[index].IsTemporary && !IsFileShared(images[index]))
			{
				cacheMgr.ClearCacheItem(images[index].FileName);
				try
				{
					File.Delete(images[index].FileName);
				}
				catch (System.IO.IOException)
				{
					disposedImages.Add(images[index].FileName);
				}
			}
			images[index].ImageInfo = new ImageInfo(resultImg.Size, resultImg.HorizontalResolution,
				resultImg.VerticalResolution, resultImg.PixelFormat);
			images[index].IsTemporary = true;
			images[index].HasMultiPage = false;
			images[index].FileName = tempImgFile;
			thumbanailCache.Delete(images[index].Id);
		}

		/// <summary>
		/// Exceptions are swallowed so a failed purge cannot abort the running transform.
		/// </summary>
		private void cmd_MemoryRequest(object sender, EventArgs e)
		{
			try
			{
				PurgeCache();
				ForceGC();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// ソート
		/// </summary>
		public void Sort(ImageSortType sortType, bool ascendingOrder)
		{
			// Reorders entries in place using List.Sort, which is not stable, so entries that
			// compare equal may change relative order. Thumbnails stay valid because they are
			// keyed by Id.
			switch (sortType)
			{
				case ImageSortType.ImageSize:
					images.Sort((item0, item1) =>
					{
						// Compares the longer physical side in inches. Example: 2550x3300 at 300
						// dpi gives max(8.5, 11) = 11.
						float length0 = Math.Max(item0.ImageInfo.Size.Width / item0.ImageInfo.DpiX, item0.ImageInfo.Size.Height / item0.ImageInfo.DpiY);
						float length1 = Math.Max(item1.ImageInfo.Size.Width / item1.ImageInfo.DpiX, item1.ImageInfo.Size.Height / item1.ImageInfo.DpiY);

						int result = (length0 == length1) ? 0 : (length0 < length1 ? -1 : 1);
						return ascendingOrder ? result : -result;
					});
					break;

				case ImageSortType.String:
					images.Sort((i0, i1) =>
					{
						// Entries with equal FileDate are ordered by original file name. Otherwise
						// the later date compares as smaller, so in ascending mode newer files
						// come first.
						if (i0.FileDate == i1.FileDate)
						{
							int result = StringComparer.InvariantCulture.Compare(i0.OriginalFileName, i1.OriginalFileName);
							return ascendingOrder ? result : -result;
						}
						else
						{
							int result = 0;
							if (i0.FileDate < i1.FileDate)
							{
								result = 1;
							}
							else
							{
								result = -1;
							}
							return ascendingOrder ? result : -result;
						}
					});
					break;

				case ImageSortType.ImageType:
					images.Sort((i0, i1) =>
					{
						// Orders by bit depth, breaking ties by original file name.
						int bitDepth0 = GetBitDepth(i0);
						int bitDepth1 = GetBitDepth(i1);
						int result = (bitDepth0 == bitDepth1) ? StringComparer.InvariantCulture.Compare(i0.OriginalFileName, i1.OriginalFileName) : (bitDepth0 < bitDepth1) ? -1 : 1;
						return ascendingOrder ? result : -result;
					});
					break;
			}
		}

		/// <summary>
		/// Formats not listed, including 32bppRgb and 4bpp indexed, count as 24.
		/// </summary>
		private static int GetBitDepth(ImageDbItem i0)
		{
			switch (i0.ImageInfo.PixelFormat)
			{
				case PixelFormat.Format24bppRgb:
					return 24;
				case PixelFormat.Format32bppArgb:
					return 32;
				case PixelFormat.Format1bppIndexed:
					return 1;
				case PixelFormat.Format16bppGrayScale:
					return 16;
				case PixelFormat.Format8bppIndexed:
					return 8;
				default:
					return 24;
			}
		}
		/// <summary>
		/// Out-of-range or equal indices leave the list unchanged.
		/// </summary>
		public void Swap(int item1, int item2)
		{
			if (0 <= item1 && item1 < images.Count && 0 <= item2 && item2 < images.Count && item1 != item2)
			{
				ImageDbItem dmp = images[item1];
				images[item1] = images[item2];
				images[item2] = dmp;
			}
		}

		/// <summary>
		/// Remove specified image from database
		/// </summary>
		/// <param name="item">Image to be removed</param>
		private void RemoveItem(ImageDbItem item)
		{
			// The decoded cache entry is released before deletion so an open bitmap does not block
			// it. A file that another page still uses stays. An IOException queues the file for a
			// later retry, a SecurityException leaves it in place, and the entry is removed in
			// every case. The thumbnail is not dropped here.
			if (item.IsTemporary)
			{
				try
				{
					cacheMgr.ClearCacheItem(item.FileName);
					if (File.Exists(item.FileName) && !IsFileShared(item))
					{
						File.Delete(item.FileName);
					}
				}
				catch (System.IO.IOException)
				{
					disposedImages.Add(item.FileName);
				}
				catch (System.Security.SecurityException)
				{
				}
			}
			images.Remove(item);
		}

		/// <summary>
		/// True while another entry, such as another page of the same multi-page file, uses the
		/// item's file.
		/// </summary>
		private bool IsFileShared(ImageDbItem item)
		{
			return images.Exists(other => other != item && other.FileName == item.FileName);
		}

		public void RemoveAt(int index)
		{
			if (0 <= index && index < ItemCount)
			{
				ImageDbItem item = images[index];
				RemoveItem(item);
			}
		}

		#region IDisposable メンバ
		public void Dispose()
		{
			Clear();
		}
		#endregion

		/// <summary>
		/// Builds and stores the thumbnail on a miss. If creation fails, null is not stored
		/// (SetImage ignores it), so the next call tries again.
		/// </summary>
		public Image GetCachedThumbnail(int index)
		{
			if (0 <= index && index < ItemCount)
			{
				ImageDbItem item = images[index];
				Image thumbnail = thumbanailCache.GetImage(item.Id);
				if (thumbnail == null)
				{
					thumbnail = CreateThumbnail(index);
					thumbanailCache.SetImage(item.Id, thumbnail);
				}
				return thumbnail;
			}
			return null;
		}


		/// <summary>
		/// Decodes the full page through GetImage and scales it; any failure, including an
		/// out-of-range index, gives null.
		/// </summary>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		internal Image CreateThumbnail(int index)
		{
			if (0 <= index && index < ItemCount)
			{
				try
				{
					return createThumbnail(GetImage(index), ThumbnailSize, ThumbnailSize);
				}
				catch (Exception)
				{
					;
				}
			}
			return null;
		}

		public void PurgeCache()
		{
			cacheMgr.PurgeAllCache();
		}

		public bool ContainsImage(Guid imageId)
		{
			foreach (ImageDbItem item in images)
			{
				if (item.Id == imageId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Changes an entry only if it is currently temporary: the old temporary file is deleted or
		/// queued unless another page uses it, and the new file is decoded to refresh metadata. For
		/// a non-temporary entry img stays null and nothing is updated. If decoding fails the entry
		/// keeps the new FileName but its old metadata.
		/// </summary>
		public void SetImage(Guid imageId, string fileName, bool isTemporary)
		{
			int index = FindIndex(imageId);
			if (index >= 0)
			{
				Image img = null;
				if (images[index].IsTemporary)
				{
					cacheMgr.ClearCacheItem(images[index].FileName);
					try
					{
						if (!IsFileShared(images[index]))
						{
							File.Delete(images[index].FileName);
						}
					}
					catch (System.Exception)
					{
						disposedImages.Add(images[index].FileName);
					}
					images[index].FileName = fileName;
					img = GetImage(index);
				}

				if (img != null)
				{
					images[index].ImageInfo = new ImageInfo(img.Size, img.HorizontalResolution,
						img.VerticalResolution, img.PixelFormat);
					images[index].IsTemporary = isTemporary;
					images[index].HasMultiPage = false;
					images[index].FileName = fileName;
					thumbanailCache.Delete(images[index].Id);
				}
			}
		}

		public int FindIndex(Guid imageId)
		{
			for (int i = 0; i < images.Count; i++)
			{
				if (images[i].Id == imageId)
				{
					return i;
				}
			}
			return -1;
		}

		#endregion	// end of Public Method

		#region DbItem
		/// <summary>
		/// Metadata for one page. The pixels live in the file, and each frame of a multi-page file
		/// gets its own item with its own Id.
		/// </summary>
		private class ImageDbItem : IDisposable
		{
			/// <summary>
			/// Created on the first SetProperty, so most items carry no dictionary; ClearProperty
			/// resets it to null.
			/// </summary>
			private Dictionary<string, object> propertyDictionary;
			public string FileName { get; set; }
			public string OriginalFileName { get; set; }
			public bool IsTemporary { get; set; }
			public ImageInfo ImageInfo { get; set; }
			public Guid Id { get; protected set; }
			public int FrameIndex { get; set; }
			public bool HasMultiPage { get; set; }
			public DateTime FileDate { get; set; }

			public void SetProperty(string keyword, object value)
			{
				if (propertyDictionary == null)
				{
					propertyDictionary = new Dictionary<string, object>();
				}
				propertyDictionary[keyword] = value;
			}

			public object GetProperty(string keyword)
			{
				if (propertyDictionary == null)
				{
					return null;
				}
				if (propertyDictionary.ContainsKey(keyword))
				{
					return propertyDictionary[keyword];
				}
				return null;
			}

			public void ClearProperty()
			{
				propertyDictionary = null;
			}

			/// <summary>
			/// A fresh Guid per item is what makes the Id-based lookups and the thumbnail cache
			/// work; FrameIndex stays -1 until CreateImageDbItem sets it.
			/// </summary>
			public ImageDbItem(ImageInfo imageInfo)
			{
				this.ImageInfo = imageInfo;
				Id = Guid.NewGuid();
				FrameIndex = -1;
				FileDate = DateTime.Now;
			}

			public void Dispose()
			{
			}
		}
		#endregion

		#region IDbImage
		/// <summary>
		/// Common view over PDF, BMP and GDI+ images. Size, resolution, pixel format and Image
		/// describe the frame last chosen with SelectActiveFrame.
		/// </summary>
		private interface IDbImage : IDisposable
		{
			int FrameCount { get; }
			int SelectActiveFrame(int index);
			Size Size { get; }
			float HorizontalResolution { get; }
			float VerticalResolution { get; }
			PixelFormat PixelFormat { get; }
			Image Image { get; }
		}
		#endregion

		#region iPDFImage
		/// <summary>
		/// Keeps a single decoded page at a time: page 0 after construction, replaced on each
		/// SelectActiveFrame. A file with no pages reports empty size, zero resolution, Undefined
		/// format and a null Image.
		/// </summary>
		private class DbPDFImage : IDbImage
		{
			PDFDecoder pdfDecoder;
			IPdfPage page;

			public DbPDFImage(string fileName)
			{
				pdfDecoder = new PDFDecoder();
				pdfDecoder.ReadFile(fileName);
				if (pdfDecoder.PageCount > 0)
				{
					page = pdfDecoder.GetImage(0);
				}
			}

			#region IDbImag メンバ

			public int FrameCount
			{
				get
				{
					return pdfDecoder.PageCount;
				}
			}

			/// <summary>
			/// Disposes the previous page before decoding the requested one, so an Image obtained
			/// earlier must not be used afterwards. Always returns 0.
			/// </summary>
			public int SelectActiveFrame(int index)
			{
				if (page != null)
				{
					page.Dispose();
				}
				page = pdfDecoder.GetImage(index);
				return 0;
			}

			public Size Size
			{
				get
				{
					if (page != null)
					{
						return page.Bitmap.Size;
					}
					else
					{
						return Size.Empty;
					}
				}
			}

			public float HorizontalResolution
			{
				get
				{
					if (page != null)
					{
						return page.Bitmap.HorizontalResolution;
					}
					else
					{
						return 0;
					}
				}
			}

			public float VerticalResolution
			{
				get
				{
					if (page != null)
					{
						return page.Bitmap.VerticalResolution;
					}
					else
					{
						return 0;
					}
				}
			}

			public PixelFormat PixelFormat
			{
				get
				{
					if (page != null)
					{
						return page.Bitmap.PixelFormat;
					}
					else
					{
						return PixelFormat.Undefined;
					}
				}
			}

			public Image Image
			{
				get
				{
					if (page != null)
					{
						return page.Bitmap;
					}
					else
					{
						return null;
					}
				}
			}
			#endregion

			#region IDisposable メンバ

			public void Dispose()
			{
				if (page != null)
				{
					page.Dispose();
				}
				page = null;
			}

			#endregion
		}
		#endregion
		#region DbImage
		/// <summary>
		/// Wraps a GDI+ Image that it owns and disposes. Frames are counted and selected along the
		/// image's first frame dimension.
		/// </summary>
		private class DbImage : IDbImage
		{
			private Image image;
			private FrameDimension fd;
			public DbImage(Image image)
			{
				this.image = image;
				fd = new FrameDimension(this.image.FrameDimensionsList[0]);
			}

			#region IDbImag メンバ

			public int FrameCount
			{
				get
				{
					return image.GetFrameCount(fd);
				}
			}

			/// <summary>
			/// Returns the GDI+ result; any exception gives 0, the same value a success returns.
			/// </summary>
			public int SelectActiveFrame(int index)
			{
				try
				{
					return image.SelectActiveFrame(fd, index);
				}
				catch (Exception)
				{
					;
				}
				return 0;
			}

			public Size Size
			{
				get
				{
					return image.Size;
				}
			}

			public float HorizontalResolution
			{
				get
				{
					return image.HorizontalResolution;
				}
			}

			public float VerticalResolution
			{
				get
				{
					return image.VerticalResolution;
				}
			}

			public PixelFormat PixelFormat
			{
				get
				{
					return image.PixelFormat;
				}
			}

			public Image Image
			{
				get { return image; }
			}

			#endregion

			#region IDisposable メンバ

			public void Dispose()
			{
				image.Dispose();
				image = null;
			}

			#endregion
		}
		#endregion

		#region DbBMPImage
		/// <summary>
		/// Reads only the BMP headers so AddImage can record size, resolution and format without
		/// decoding pixels; the bitmap is loaded on the first Image access. If the headers cannot
		/// be read, the whole bitmap is loaded at once and all properties come from it.
		/// </summary>
		private class DbBMPImage : IDbImage
		{

			#region Define
			/// <summary>
			/// Fields are filled one by one in ReadFileHeader from a byte stream, in declaration
			/// order.
			/// </summary>
			[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
			public struct BITMAPFILEHEADER
			{
				public UInt16 bfType;
				public UInt32 bfSize;
				public UInt16 bfReserved1;
				public UInt16 bfReserved2;
				public UInt32 bfOffBits;
			}

			public struct BITMAPINFOHEADER
			{
				public UInt32 biSize;
				public Int32 biWidth;
				public Int32 biHeight;
				public UInt16 biPlanes;
				public UInt16 biBitCount;
				public UInt32 biCompression;
				public UInt32 biSizeImage;
				public Int32 biXPelsPerMeter;
				public Int32 biYPelsPerMeter;
				public UInt32 biClrUsed;
				public UInt32 biClrImportant;

				/// <summary>
				/// Sets biSize to the marshaled size of this struct.
				/// </summary>
				public void Init()
				{
					biSize = (UInt32)System.Runtime.InteropServices.Marshal.SizeOf(this);
				}
			}

			#endregion

			#region Parameter
			BITMAPINFOHEADER infoHeader;
			private Image img;
			private string fileName;
			#endregion

			#region Constructor
			public DbBMPImage(string file)
			{
				try
				{
					using (FileStream fs = new FileStream(file, FileMode.Open))
					{ 
						BITMAPFILEHEADER fileHeader = ReadFileHeader(fs);
						// A mismatched type field throws into the catch below, which falls back to
						// decoding the whole file.
						if(fileHeader.bfType != 0x4d42)
						{
							throw new System.NotSupportedException();
						}
						infoHeader = ReadInfoHeader(fs);
					}
					fileName = file;
					return;
				}
				catch (Exception)
				{
					;
				}
				// Reached only when header parsing failed; a failure here propagates to the
				// caller.
				img = new Bitmap(file);
			}
			#endregion
			
			#region Private Method
			/// <summary>
			/// Reads each field in file order; BitConverter uses machine byte order, which on x86
			/// Windows matches the little-endian BMP layout.
			/// </summary>
			private static BITMAPINFOHEADER ReadInfoHeader(FileStream fs)
			{
				byte[] s = new byte[4];
				BITMAPINFOHEADER ret;
				ret = new BITMAPINFOHEADER();
				fs.Read(s, 0, 4);
				ret.biSize = BitConverter.ToUInt32(s, 0);
				fs.Read(s, 0, 4);
				ret.biWidth = BitConverter.ToInt32(s, 0);
				fs.Read(s, 0, 4);
				ret.biHeight = BitConverter.ToInt32(s, 0);
				fs.Read(s, 0, 2);
				ret.biPlanes = BitConverter.ToUInt16(s, 0);
				fs.Read(s, 0, 2);
				ret.biBitCount = BitConverter.ToUInt16(s, 0);
				fs.Read(s, 0, 4);
				ret.biCompression = BitConverter.ToUInt32(s, 0);
				fs.Read(s, 0, 4);
				ret.biSizeImage = BitConverter.ToUInt32(s, 0);
				fs.Read(s, 0, 4);
				ret.biXPelsPerMeter = BitConverter.ToInt32(s, 0);
				fs.Read(s, 0, 4);
				ret.biYPelsPerMeter = BitConverter.ToInt32(s, 0);
				fs.Read(s, 0, 4);
				ret.biClrUsed = BitConverter.ToUInt32(s, 0);
				fs.Read(s, 0, 4);
				ret.biClrImportant = BitConverter.ToUInt32(s, 0);
				return ret;
			}

			private static BITMAPFILEHEADER ReadFileHeader(FileStream fs)
			{
				byte[] c = new byte[4];
				BITMAPFILEHEADER ret;
				ret = new BITMAPFILEHEADER();
				fs.Read(c, 0, 2);
				ret.bfType = BitConverter.ToUInt16(c, 0);
				fs.Read(c, 0, 4);
				ret.bfSize = BitConverter.ToUInt32(c, 0);
				fs.Read(c, 0, 2);
				ret.bfReserved1 = BitConverter.ToUInt16(c, 0);
				fs.Read(c, 0, 2);
				ret.bfReserved2 = BitConverter.ToUInt16(c, 0);
				fs.Read(c, 0, 4);
				ret.bfOffBits = BitConverter.ToUInt32(c, 0);
				return ret;
			}

			#endregion

			#region インタフェースの実装
			public int FrameCount
			{
				get { return 1; }
			}

			public int SelectActiveFrame(int index)
			{
				return 0;
			}

			public Size Size
			{
				get { 
					if (img != null)
					{
						return img.Size;
					}
					else
					{
						return new Size(infoHeader.biWidth, infoHeader.biHeight);
					}
				}
			}

			public float HorizontalResolution
			{
				get 
				{
					if (img != null)
					{
						return img.HorizontalResolution;
					}
					else
					{
						// A zero pixels-per-metre value in the header is treated as 96 dpi.
						if (infoHeader.biXPelsPerMeter == 0)
						{
							return 96.0f;
						}
						// Pixels per metre times 0.0254 gives dpi, plus 0.5. Example: 3780 gives
						// 96.012 + 0.5 = 96.512; the result is cast to float, not truncated.
						return (float)((infoHeader.biXPelsPerMeter * 254.0 / 10000.0) + 0.5);
					}
				}
			}

			public float VerticalResolution
			{
				get 
				{
					if (img != null)
					{
						return img.VerticalResolution;
					}
					else
					{
						if (infoHeader.biYPelsPerMeter == 0)
						{
							return 96.0f;
						}
						return (float)((infoHeader.biYPelsPerMeter * 254.0 / 10000.0) + 0.5);
					}
				}
			}

			public PixelFormat PixelFormat
			{
				get 
				{
					if (img != null)
					{
						return img.PixelFormat;
					}

					// Maps the header bit count to a GDI+ format; unlisted bit counts are reported
					// as 24bppRgb.
					switch (infoHeader.biBitCount)
					{
						case 1:
							return PixelFormat.Format1bppIndexed;
						case 4:
							return PixelFormat.Format4bppIndexed;
						case 8:
							return PixelFormat.Format8bppIndexed;
						case 0x18:
							return PixelFormat.Format24bppRgb;
						case 0x20:
							return PixelFormat.Format32bppRgb;
					}
					return PixelFormat.Format24bppRgb;
				}
			}

			/// <summary>
			/// Decodes the bitmap lazily on first access and keeps it until Dispose; a load failure
			/// returns null, and the next access tries again.
			/// </summary>
			public Image Image
			{
				get 
				{
					try
					{
						if (img == null)
						{
							img = new Bitmap(fileName);
						}
						return img;
					}
					catch (Exception)
					{
						;
					}
					return null;
				}
			}
			#endregion

			#region IDisposable メンバ

			public void Dispose()
			{
				if (img != null)
				{
					img.Dispose();
					img = null;
				}
			}
			#endregion
		}
		#endregion

		#region Thumnail Cache
		/// <summary>
		/// Size-bounded thumbnail store. mru records insertion order only, since GetImage does not
		/// reorder it, so eviction removes the oldest inserted thumbnail. The cache owns and
		/// disposes its images.
		/// </summary>
		internal sealed class ThumbnailCacheManager : IDisposable
		{
			const int MaxCache = 256;
			Dictionary<Guid, Image> cache = new Dictionary<Guid, Image>();
			List<Guid> mru = new List<Guid>();
			
			public void SetImage(Guid id, Image image)
			{
				if (image == null)
				{

				}
				else if (cache.ContainsKey(id))
				{
					// Replacing a thumbnail disposes the old one and keeps its place in eviction
					// order.
					cache[id].Dispose();
					cache[id] = image;
				}
				else
				{
					// The check runs before adding, so the cache can reach MaxCache + 1 entries:
					// at 257, one is evicted and the new one makes 257 again.
					if (cache.Count > MaxCache)
					{
						DeleteCache();
					}
					cache[id] = image;
					mru.Add(id);
				}
			}

			public Image GetImage(Guid id)
			{
				if (cache.ContainsKey(id))
				{
					return cache[id];
				}
				return null;
			}

			private void DeleteCache()
			{
				if (mru.Count > 0)
				{
					cache[mru[0]].Dispose();
					cache.Remove(mru[0]);
					mru.RemoveAt(0);
				}
			}

			internal void Delete(Guid id)
			{
				if (cache.ContainsKey(id))
				{
					cache[id].Dispose();
					cache.Remove(id);
					mru.Remove(id);
				}
			}

			#region IDisposable メンバ

			public void Dispose()
			{
				Clear();
			}

			#endregion

			#region Private Method
			private void Clear()
			{
				foreach (Image img in cache.Values)
				{
					img.Dispose();
				}
				cache.Clear();
				mru.Clear();
			}
			#endregion
		}
		#endregion

		#region CacheManager
		/// <summary>
		/// Decoded images cached per (file, thread) pair, so threads never share a decoded object
		/// or its selected frame. The cache owns the images and disposes them on eviction or purge.
		/// </summary>
		class CacheManager
		{
			#region Define
			const int MaxCache = 5;
			#endregion

			#region Local Class
			class CachedImage
			{
				public string FileName { get; set; }
				public IDbImage Image { get; set; }
				public int AttachedThreadId { get; set; }
			}
			#endregion

			#region Parameter
			/// <summary>
			/// A single flag rather than a count: disposing or unlocking any CacheLock clears it,
			/// even if other locks are still alive.
			/// </summary>
			bool isCacheLocked = false;

			/// <summary>
			/// The file whose decoded image a running transform works on; while the cache is
			/// locked, PurgeAllCache leaves it, and unlocking forgets it.
			/// </summary>
			public string TransformFile { get; set; }

			List<CachedImage> cacheList = new List<CachedImage>();
			#endregion

			#region インタフェースの実装ImageDatabase
			/// <summary>
			/// Returns the calling thread's cached decode of the file, or decodes, caches and
			/// returns a new one. Decode failures are swallowed and give null without caching
			/// anything.
			/// </summary>
			public IDbImage GetCacheImage(string file)
			{
				int currentThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
				foreach (CachedImage item in cacheList)
				{
					if (item.FileName == file && item.AttachedThreadId == currentThreadId)
					{
						return item.Image;
					}
				}

				// Evicts the oldest removable entry first, so a successful eviction keeps the list
				// at MaxCache + 1 entries after the add.
				if (cacheList.Count > MaxCache)
				{
					RemoveTopCache();
				}

				CachedImage image = new CachedImage();
				image.FileName = file;
				string extension = Path.GetExtension(file);
				try
				{
					if (extension.ToUpper() == ".PDF")
					{
						image.Image = new DbPDFImage(file);
					}
					else
					{
						Debug.WriteLine("Get Cache" + currentThreadId.ToString());
						image.Image = CreateBitmapImage(file);
					}
					image.AttachedThreadId = currentThreadId;
					cacheList.Add(image);
				}
				catch (System.IO.IOException)
				{
				}
				catch (System.ArgumentException)
				{
				}
				catch (System.ComponentModel.Win32Exception)
				{
				}
				catch (System.InvalidOperationException)
				{
				}
				catch (System.OutOfMemoryException)
				{
				}
				return image.Image;
			}

			private IDbImage CreateBitmapImage(string file)
			{
				try
				{
					return new DbImage(new Bitmap(file));
				}
				catch (OutOfMemoryException)
				{
					PurgeAllCache();
					ForceGC();
				}

				return new DbImage(new Bitmap(file));
			}

			protected void LockCache()
			{
				isCacheLocked = true;
			}

			protected void UnlockCache()
			{
				isCacheLocked = false;
				TransformFile = null;
			}

			public CacheLock CreateLock()
			{
				return new CacheLock(this);
			}

			/// <summary>
			/// Unlocked, every cached image is disposed; locked, only those decoded on the calling
			/// thread, except the transform's.
			/// </summary>
			public void PurgeAllCache()
			{
				if (isCacheLocked)
				{
					PurgeUnlockedCaheItem();
				}
				else
				{
					foreach (var item in cacheList)
					{
						item.Image.Dispose();
					}
					cacheList.Clear();
				}
			}

			/// <summary>
			/// Restarts from 0 after each removal because removing shifts the later items down.
			/// </summary>
			private void PurgeUnlockedCaheItem()
			{
				int i = 0;
				while (i < cacheList.Count)
				{
					var item = cacheList[i];
					if (item.AttachedThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId && item.FileName != TransformFile)
					{
						item.Image.Dispose();
						cacheList.Remove(item);
						i = 0;
					}
					else
					{
						++i;
					}
				}
			}

			/// <summary>
			/// Removes every entry for the file that RemoveCacheItem may remove; while locked,
			/// other threads' entries for the same file stay.
			/// </summary>
			public void ClearCacheItem(string fileName)
			{
				int i = 0;
				while (i < cacheList.Count)
				{
					if (cacheList[i].FileName == fileName && RemoveCacheItem(i))
					{
						i = 0;
					}
					else
					{
						++i;
					}
				}
			}

			private void RemoveTopCache()
			{
				for (int i = 0; i < cacheList.Count; i++)
				{
					if (RemoveCacheItem(i))
					{
						break;
					}
				}
			}

			/// <summary>
			/// Returns false when the index is out of range, or when the cache is locked and the
			/// item belongs to another thread; callers rely on this to skip such items.
			/// </summary>
			private bool RemoveCacheItem(int index)
			{
				if (index < 0 || index >= cacheList.Count)
				{
					return false;
				}
				if (isCacheLocked)
				{
					if (cacheList[index].AttachedThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId)
					{
						cacheList[index].Image.Dispose();
						cacheList.RemoveAt(index);
						return true;
					}
				}
				else
				{
					cacheList[index].Image.Dispose();
					cacheList.RemoveAt(index);
					return true;
				}
				return false;
			}
			#endregion
			/// <summary>
			/// Locks the cache on construction and unlocks it on Dispose, so it is meant for a
			/// using block around code that must not lose other threads' decoded images.
			/// </summary>
			public class CacheLock : IImageDatabaseLock, IDisposable
			{
				private CacheManager cache;

				public CacheLock(CacheManager cache)
				{
					this.cache = cache;
					this.cache.LockCache();
				}

				#region IDisposable メンバ

				public void Dispose()
				{
					cache.UnlockCache();
				}

				#endregion

				public void Lock()
				{
					cache.LockCache();
				}
				public void Unlock()
				{
					cache.UnlockCache();
				}
			}
		}
		#endregion

		#region ImageFile
		/// <summary>
		/// Lightweight handle over one database position; every member reads through the database
		/// each call, so nothing is cached here.
		/// </summary>
		public sealed class ImageFile : IImageFile
		{
			private ImageDatabase dataBase;
			private int index;

			public ImageFile(ImageDatabase dataBase, int index, bool hasMultiPage)
			{
				this.dataBase = dataBase;
				this.index = index;
				this.HasMultiPage = hasMultiPage;
			}

			/// <summary>
			/// The cast assumes the decoded image is a Bitmap; a null from GetImage passes through
			/// as null.
			/// </summary>
			public Bitmap GetBitmap()
			{
				Bitmap ret = (Bitmap)dataBase.GetImage(index);
				return ret;
			}

			public string FileName
			{
				get { return dataBase.images[index].FileName; }
			}

			public object GetProperty(string keyword)
			{
				return dataBase.GetImageProperty(index, keyword);
			}

			public bool HasMultiPage { get; private set; }
		}
		#endregion

		/// <summary>
		/// Purges decoded images so no cached bitmap holds a file open while callers use the files.
		/// As an iterator, this purge runs only when enumeration starts, not when GetFiles is
		/// called.
		/// </summary>
		public IEnumerable<string> GetFiles()
		{
			cacheMgr.PurgeAllCache();
			foreach (ImageDbItem item in images)
			{
				yield return item.FileName;
			}
		}
	}
}
