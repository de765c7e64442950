/*
 * Draws bitmaps into SkiaSharp canvas views, from an embedded assembly resource or from a file in
 * local storage. The load methods store the source, a resource ID or file path, in the view's
 * ClassId, attach the matching PaintSurface handler and invalidate the view; the handler reads
 * ClassId back on every paint, decodes the bitmap, stretches it over the whole surface and
 * disposes it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using DataNirvana.DomainModel;
using PCLStorage;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace GarveVia.Code
{
  public class ManageImages
  {
    /// <summary>
    /// The resource ID is the prefix plus subDirectory and imageFileName joined directly, so
    /// subDirectory must end with the separator the resource names use.
    /// </summary>
    public async Task LoadImageFromResource(SKCanvasView canvasView, string subDirectory, string imageFileName)
    {
      try
      {
        await Task.Delay(2);

        // Handlers this manager attached before are removed, so a view loaded again paints once.
        canvasView.PaintSurface -= DoResourceBitmapPaint;
        canvasView.PaintSurface -= DoLocalFileBitmapPaintWrapper;
        canvasView.PaintSurface += DoResourceBitmapPaint;
        string resourceID = PublishedFiles.PCLResourcePrefix + subDirectory + imageFileName;
        // ClassId carries the resource ID to DoResourceBitmapPaint, which reads it on every
        // repaint.
        canvasView.ClassId = resourceID;
        canvasView.InvalidateSurface();
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(5, "Problem getting the Image to load in the RENRELIAMenuView", ex, typeof(ManageImages).Name, "LoadImage");
      }
    }

    public async Task LoadImageFromFile(SKCanvasView canvasView, string path)
    {
      try
      {
        await Task.Delay(2);

        canvasView.PaintSurface -= DoResourceBitmapPaint;
        canvasView.PaintSurface -= DoLocalFileBitmapPaintWrapper;
        canvasView.PaintSurface += DoLocalFileBitmapPaintWrapper;
        canvasView.ClassId = path;
        canvasView.InvalidateSurface();
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(5, "Problem getting the Image to load in the RENRELIAMenuView", ex, typeof(ManageImages).Name, "LoadImage");
      }
    }

    /// <summary>
    /// Falls back to a generic icon resource when the sender is not a canvas view. The bitmap is
    /// decoded on each paint and drawn to the full surface size, so its aspect ratio is not kept.
    /// </summary>
    public void DoResourceBitmapPaint(object sender, SKPaintSurfaceEventArgs args)
    {
      string resourceID = PublishedFiles.PCLResourcePrefix + PublishedFiles.PCLResourceImagesDir + "XXXAGenericIconXXX.svg";
      try
      {
        if (sender != null && sender is SKCanvasView)
        {
          resourceID = ((SKCanvasView)sender).ClassId;
        }
        SKCanvas canvas = args.Surface.Canvas;
        canvas.Clear();
        SKBitmap bitmap = LoadBitmap(resourceID);

        SKImageInfo info = args.Info;
        canvas.DrawBitmap(bitmap, new SKRect(0, 0, info.Width, info.Height));
        bitmap.Dispose();
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(5, "DoBitmapPaint - Problem drawing bitmap from an embedded resource for " + resourceID, ex, typeof(ManageImages).Name, "DoSVGPaint");
      }
    }

    /// <summary>
    /// The resource ID must match a manifest resource name in this class's assembly; a failure is
    /// logged and null is returned.
    /// </summary>
    public SKBitmap LoadBitmap(string resourceID)
    {
      SKBitmap bitmap = null;
      try
      {
        var assembly = GetType().GetTypeInfo().Assembly;
        using (Stream stream = assembly.GetManifestResourceStream(resourceID))
        {
          bitmap = SKBitmap.Decode(stream);
        }
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(5, "Problem getting the Image to load in the RENRELIAMenuView", ex, typeof(ManageImages).Name, "LoadImage");
      }
      return bitmap;
    }

    /// <summary>
    /// The path comes from the view's ClassId; if the sender is not a canvas view it stays empty
    /// and the decode fails inside DoLocalFileBitmapPaint.
    /// </summary>
    public void DoLocalFileBitmapPaintWrapper(object sender, SKPaintSurfaceEventArgs args)
    {
      string path = "";

      try
      {
        if (sender != null && sender is SKCanvasView)
        {
          path = ((SKCanvasView)sender).ClassId;
        }

        SKCanvas canvas = args.Surface.Canvas;
        canvas.Clear();

        DoLocalFileBitmapPaint(canvas, path, args.Info.Width, args.Info.Height);
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(5, "Problem getting the Image to load in the RENRELIAMenuView", ex, GetType().Name, "LoadImage");
      }
    }

    /// <summary>
    /// Returns the full path of the file inside the app folder's subfolder, or an empty string when
    /// the subfolder or file is missing, which is logged at level 2, or when an exception occurs.
    /// </summary>
    public async Task<string> GetLocalFilePath(string subDirectory, string imageFileName)
    {
      string path = "";
      try
      {
        IFolder folder = await FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
        IFolder subFolder = null;
        if (await folder.CheckExistsAsync(subDirectory) == ExistenceCheckResult.FolderExists)
        {
          subFolder = await folder.GetFolderAsync(subDirectory);
        }
        if (subFolder != null)
        {
          var fileStatus = (await subFolder.CheckExistsAsync(imageFileName));
          if (fileStatus != ExistenceCheckResult.FileExists)
          {
            ManageErrors.LogError(2, "Problem 1 getting the big news or training image to load in the RENRELIAMenuView - could not find the file in the given directory: " + subDirectory + imageFileName, null, GetType().Name, "LoadImage");
            return path;
          }
          IFile file = await subFolder.GetFileAsync(imageFileName);
          if (file == null)
          {
            ManageErrors.LogError(2, "Problem 2 getting the big news or training image to load in the RENRELIAMenuView - could not find the file in the given directory: " + subDirectory + imageFileName, null, GetType().Name, "LoadImage");
            return path;
          }
          path = file.Path;
        }
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(5, "Problem getting the Image to load in the RENRELIAMenuView", ex, GetType().Name, "LoadImage");
      }
      return path;
    }

    /// <summary>
    /// Decodes the file on every call and stretches it to imageWidth by imageHeight; failures are
    /// logged, leaving the canvas as cleared.
    /// </summary>
    public void DoLocalFileBitmapPaint(SKCanvas canvas, string path, int imageWidth, int imageHeight)
    {
      try
      {
        SKBitmap bitmap = SKBitmap.Decode(path);
        canvas.DrawBitmap(bitmap, new SKRect(0, 0, imageWidth, imageHeight));
        bitmap.Dispose();
      }
      catch (Exception ex)
      {
        ManageErrors.LogError(5, "Problem getting the Image to load in the RENRELIAMenuView", ex, GetType().Name, "LoadImage");
      }
    }
  }
}
