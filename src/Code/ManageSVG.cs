/*
 * Keeps an in-memory cache of SVG markup keyed by resource name and paints cached entries onto
 * SkiaSharp canvas views. The cache is filled either from embedded assembly resources or from
 * built-in strings, and each fill clears it first, so the latest load replaces what was there.
 * DrawSVGIcon stores a key in a canvas's ClassId and hooks DoSVGPaint, which looks that key up on
 * every paint, parses the markup and draws it scaled to fit and centred. ChangeElementStyle
 * rewrites an attribute inside a cached entry, so canvases using that entry show the change on
 * their next paint. Every access to the shared dictionary except those in LoadAllSVGImages takes a
 * lock on it.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using SkiaSharp.Extended.Svg;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;

using System.Xml;
using System.Xml.Linq;

using DataNirvana.DomainModel;

namespace GarveVia.Code
{
    ///<summary>
    /// Class that manages any interaction between the PCL code and the SVG (Scaled Vector Graphics) files.
    ///</summary>
    public class ManageSVG
    {
        /// <summary>
        /// Elements are looked up by namespace-qualified name, and the cached markup declares this
        /// as its default xmlns, so lookups built without it would match no elements.
        /// </summary>
        public static string DefaultSVGNamespace = "http://www.w3.org/2000/svg";


        ///<summary>
        /// Method that loads resources async.
        ///</summary>
        public static async Task LoadAllSVGImagesFromEmbeddedResourcesWrapper(List<string> resources)
        {
            try
            {
                // A null list returns at once and leaves the existing cache untouched.
                if (resources != null)
                {
                    // The load runs on a thread-pool task; the inner method catches and logs its
                    // own exceptions, so this catch sees only failures outside it.
                    await Task.Factory.StartNew(() => LoadAllSVGImagesFromEmbeddedResources(resources));
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(5, "ManageSVG - LoadAllSVGImagesFromEmbeddedResourcesWrapper - Problem loading the SVG from the embedded resources for this list " + JsonConvert.SerializeObject(resources), ex, typeof(ManageSVG).Name, "LoadAllSVGImagesFromEmbeddedResourcesWrapper");
            }
        }


        /// <summary>
        /// Maps full resource name (prefix + folder + file name) to raw SVG text; DoSVGPaint reads
        /// it and ChangeElementStyle rewrites entries in place.
        /// </summary>
        public static Dictionary<string, string> SVGImageContentList = new Dictionary<string, string>();
        public static bool IsLoading = false;
        public static int LoadingState = 0;
        public static string LoadingCol1 = "#ffffff";
        public static string LoadingCol2 = "#8f5881";
        public static string LoadingCol3 = "#c4a7be";

        ///<summary>
        /// Load the SVGs from the embedded resources listed in the input variable.
        ///</summary>
        public static void LoadAllSVGImagesFromEmbeddedResources(List<string> resources)
        {
            try
            {
                if (resources != null)
                {
                    // Clearing first makes the list a full replacement; if a later resource fails,
                    // the cache holds only the entries read before the failure.
                    lock (SVGImageContentList) SVGImageContentList.Clear();

                    // Resources are read from the assembly that defines App.
                    Assembly assembly = typeof(App).GetTypeInfo().Assembly;

                    foreach (string resource in resources)
                    {
                        //Add in the embedded resource name so this method can find the file within the embedded resource file
                        string svgResourceName = PublishedFiles.PCLResourcePrefix + PublishedFiles.PCLResourceImagesDir + resource;

                        // GetManifestResourceStream returns null for an unknown name, which makes
                        // the StreamReader constructor throw; the catch logs it and the remaining
                        // resources in the list are not loaded.
                        using(Stream stream = assembly.GetManifestResourceStream(svgResourceName))
                        {
                            string svgBits = new StreamReader(stream).ReadToEnd();

                            // Add throws on a key already present, so a name listed twice stops
                            // the loop at its second occurrence.
                            lock (SVGImageContentList) SVGImageContentList.Add(svgResourceName, svgBits);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The whole list is serialised into the log text so the failing set of names can
                // be seen.
                ManageErrors.LogError(5, "ManageSVG - LoadAllSVGImagesFromEmbeddedResources - Problem loading the SVG from the embedded resources for this list " + JsonConvert.SerializeObject(resources), ex, typeof(ManageSVG).Name, "LoadAllSVGImagesFromEmbeddedResources");
            }
        }


        /// <summary>
        /// Starts false and is only ever set to true, by DoSVGPaint, when the canvas keyed to
        /// iconsvg2.svg is painted.
        /// </summary>
        public static bool SVGImagesLoaded = false;


        public static void LoadAllSVGImages()
        {
            try
            {
                // Keys are built as prefix + images dir + file name, the same form DoSVGPaint and
                // ChangeElementStyle look up, so DrawSVGIcon must be given the images dir as its
                // subfolder to hit these entries.
                string svgResourceDir = PublishedFiles.PCLResourcePrefix + PublishedFiles.PCLResourceImagesDir;

                // Clearing first lets this method run again without Add throwing on keys that
                // already exist.
                SVGImageContentList.Clear();

                //This is basically a static copy of the SVG file contents from the embedded resources to 
                //avoid the various 'null list' exceptions that sometimes occur.

                SVGImageContentList.Add(svgResourceDir + "menusvg.svg",@"<?xml version='1.0' encoding='utf-8' ?>
<svg version='1.1'  xmlns='http://www.w3.org/2000/svg'  x='0px'  y='0px'  preserveAspectRatio='xMidYMid meet'  viewBox='0 0 125 125'>
  <g id='IconGroup' transform='translate(11,12)' style='stroke:none; fill:#ffffff; fill-rule:evenodd;'>
			<rect x='16' y='20' width='69' height='6' rx='3.10361665'/>
			<rect x='16' y='47' width='69' height='6' rx='3.10361665'/>
			<rect x='16' y='74.7927667' width='69' height='6' rx='3.10361665'/>
		</g>
</svg>");

                // Each entry below uses a distinct key, so no Add here can collide after the Clear
                // above.
                SVGImageContentList.Add(svgResourceDir + "backsvg.svg", @"<?xml version='1.0' encoding='utf-8' ?>
<svg version='1.1'  xmlns='http://www.w3.org/2000/svg'  x='0px'  y='0px'  preserveAspectRatio='xMidYMid meet'  viewBox='0 0 105 105'>
  <g id='IconGroup' transform='translate(3,2)' style='stroke:#ffffff;stroke-width:1.6;fill:#ffffff;'>
		<path d='M11.403,51.601L11.403,51.601l77.193-0.004c0.885,0,1.601-0.714,1.601-1.599s-0.716-1.601-1.601-1.601l0,0L11.403,48.4      c-0.884,0-1.601,0.716-1.601,1.6S10.52,51.601,11.403,51.601L11.403,51.601z'/>
		<path d='M41.96,82.157c0.41,0,0.821-0.158,1.133-0.471c0.624-0.623,0.624-1.637,0-2.262L13.667,50l29.426-29.426      c0.624-0.625,0.624-1.638,0-2.263c-0.625-0.625-1.638-0.625-2.265,0L10.272,48.87c-0.301,0.299-0.47,0.705-0.47,1.131      c0,0.425,0.169,0.831,0.47,1.13l30.556,30.556C41.142,81.999,41.551,82.157,41.96,82.157L41.96,82.157z'/>
	</g>
</svg>");

                SVGImageContentList.Add(svgResourceDir + "bookmarksvg.svg", @"<?xml version='1.0' encoding='utf-8' ?>
<svg version='1.1'  xmlns='http://www.w3.org/2000/svg'  x='0px'  y='0px'  preserveAspectRatio='xMidYMid meet'  viewBox='0 0 87 87'>
  <g id='IconGroup' transform='translate(-6,-7)' style='stroke:#ffffff;stroke-width:2.9;' fill='none'>
  	<path d='M63.1,23.4H35.8c-3.9,0-7,3.1-7,7v8.5v34c0,1.7,1.3,3,3,3c0.5,0,1-0.2,1.4-0.6l16.2-16.1l16.2,16.1c0.4,0.4,0.9,0.6,1.4,0.6  c1.7,0,3-1.3,3-3v-34v-8.5C70.1,26.5,67,23.4,63.1,23.4L63.1,23.4z'/>
	</g>
</svg>");

                SVGImageContentList.Add(svgResourceDir + "sharesvg.svg", @"<?xml version='1.0' encoding='utf-8' ?>
<svg version='1.1'  xmlns='http://www.w3.org/2000/svg'  x='0px'  y='0px'  preserveAspectRatio='xMidYMid meet'  viewBox='0 0 76 76'>
  <g id='IconGroup' transform='translate(12,14)' style='stroke:#ffffff;stroke-width:2.6;stroke-miterlimit:10;fill:none;'>
  	<ellipse cx='39.9' cy='8.1' rx='7.1' ry='7.1'/>
	  <ellipse cx='39.9' cy='39.9' rx='7.1' ry='7.1'/>
	  <ellipse cx='8.1' cy='24' rx='7.1' ry='7.1'/>
	  <line x1='33.8' y1='11.2' x2='14.3' y2='20.3'/>
	  <line x1='33.8' y1='36.8' x2='14.3' y2='27.7'/>
  </g>
</svg>");

                SVGImageContentList.Add(svgResourceDir + "searchsvg.svg", @"<?xml version='1.0' encoding='utf-8' ?>
<svg version='1.1'  xmlns='http://www.w3.org/2000/svg'  x='0px'  y='0px'  preserveAspectRatio='xMidYMid meet'  viewBox='0 0 105 105'>
  <g id='IconGroup' transform='translate(40,18)' style='stroke-width:3.2;fill:none;' stroke='#ffffff'>
    <ellipse cx='2.4' cy='27.8' rx='25' ry='25'/>
    <path d='m 22.4363,42.779 18.4053,18.3741 c 1.5792,1.5791 1.5792,4.0768 0,5.6559 -1.579,1.5791 -4.0769,1.5791 -5.656,0 l -18.4053,-18.374 c 2.142,-1.6052 4.0508,-3.5141 5.656,-5.656 z'/>
  </g>
</svg>");

                // Same markup as searchsvg.svg except for the stroke colour value, kept as a
                // separate key so both can be drawn at once.
                SVGImageContentList.Add(svgResourceDir + "searchsvg2.svg", @"<?xml version='1.0' encoding='utf-8' ?>
<svg version='1.1'  xmlns='http://www.w3.org/2000/svg'  x='0px'  y='0px'  preserveAspectRatio='xMidYMid meet'  viewBox='0 0 105 105'>
  <g id='IconGroup' transform='translate(40,18)' style='stroke-width:3.2;fill:none;' stroke='#320026'>
    <ellipse cx='2.4' cy='27.8' rx='25' ry='25'/>
    <path d='m 22.4363,42.779 18.4053,18.3741 c 1.5792,1.5791 1.5792,4.0768 0,5.6559 -1.579,1.5791 -4.0769,1.5791 -5.656,0 l -18.4053,-18.374 c 2.142,-1.6052 4.0508,-3.5141 5.656,-5.656 z'/>
  </g>
</svg>");

                // The id values back and blob1 to blob4 are what ChangeElementStyle matches on,
                // for example eleSVGName "path" with ids blob1 and blob2 changes only those two
                // paths.
                SVGImageContentList.Add(svgResourceDir + "iconsvg.svg", @"<?xml version='1.0' encoding='utf-8' ?>
<svg version='1.1'  xmlns='http://www.w3.org/2000/svg'  x='0px'  y='0px'  preserveAspectRatio='xMidYMid meet'  viewBox='-10 -10 303 303'>
  <g id='IconGroup'>
    <rect id='back' fill='#450034' x='0' y='0' width='283' height='283'/>
    <g style='fill:#ffffff;'>
      <path id='blob1' d='M93.563,259.954l-68.53-0.06c-0.01-22.943,2.505-45.53,7.451-67.432l66.849,15.093	c-3.819,16.88-5.76,34.306-5.77,51.799V259.954z'/>
      <path id='blob2' d='M104.111,190.373l-61.765-29.692c9.821-20.438,21.972-39.815,36.132-57.604l53.628,42.683	C121.146,159.547,111.71,174.555,104.111,190.373z'/>
      <path id='blob3' d='M145.374,132.313l-42.852-53.479c17.723-14.203,37.061-26.423,57.453-36.309l29.891,61.671	C174.087,111.842,159.109,121.313,145.374,132.313z'/>
  	  <path id='blob4' d='M206.096,98.001l-15.308-66.806c22.008-5.056,44.73-7.633,67.521-7.679l0.125,68.526	C240.765,92.089,223.157,94.086,206.096,98.001z'/>
    </g>
  </g>
</svg>");
                //This is a semi-transparent version of the icon to easily change the colour
                SVGImageContentList.Add(svgResourceDir + "iconsvg2.svg", @"<?xml version='1.0' encoding='utf-8' ?>
<svg version='1.1'  xmlns='http://www.w3.org/2000/svg'  x='0px'  y='0px'  preserveAspectRatio='xMidYMid meet'  viewBox='-10 -10 303 303'>
  <g id='IconGroup'>
    <rect id='back' fill='#450034' opacity='0.5' x='0' y='0' width='283' height='283'/>
    <g>
      <path id='blob1' fill='#c4a7be' opacity='0.7' d='M93.563,259.954l-68.53-0.06c-0.01-22.943,2.505-45.53,7.451-67.432l66.849,15.093	c-3.819,16.88-5.76,34.306-5.77,51.799V259.954z'/>
      <path id='blob2' fill='#c4a7be' opacity='0.7' d='M104.111,190.373l-61.765-29.692c9.821-20.438,21.972-39.815,36.132-57.604l53.628,42.683	C121.146,159.547,111.71,174.555,104.111,190.373z'/>
      <path id='blob3' fill='#c4a7be' opacity='0.7' d='M145.374,132.313l-42.852-53.479c17.723-14.203,37.061-26.423,57.453-36.309l29.891,61.671	C174.087,111.842,159.109,121.313,145.374,132.313z'/>
  	  <path id='blob4' fill='#c4a7be' opacity='0.7' d='M206.096,98.001l-15.308-66.806c22.008-5.056,44.73-7.633,67.521-7.679l0.125,68.526	C240.765,92.089,223.157,94.086,206.096,98.001z'/>
    </g>
  </g>
</svg>");

            }
            catch (Exception ex)
            {
                // A failure part-way leaves the keys added before it in the cache.
                ManageErrors.LogError(5, "ManageSVG - LoadAllSVGImagesFromEmbeddedResources - Problem loading the SVG from the hard coded resources", ex, typeof(ManageSVG).Name, "LoadAllSVGImages");
            }
        }


        ///<summary>
        /// Draw an SVG icon on a given SkiaSharp canvas.
        ///</summary>
        public static void DrawSVGIcon(SKCanvasView svgCanvas, string subFolder, string svgFileName)
        {
            try
            {
                // The key joins prefix, the given subfolder and the file name with no separator,
                // so subFolder must carry its own trailing separator in the same form the cache
                // keys use.
                string svgResourceName = PublishedFiles.PCLResourcePrefix + subFolder + svgFileName;

                //Set the class id to the required SVG file so the correct one is loaded in the drawing 
                //method below.
                svgCanvas.ClassId = svgResourceName;

                // The handler is removed first, so calling this twice on one canvas still paints
                // the icon once per invalidation.
                svgCanvas.PaintSurface -= DoSVGPaint;
                // All canvases share this one static handler; it tells them apart only by the
                // ClassId set above.
                svgCanvas.PaintSurface += DoSVGPaint;

                // Invalidating requests a repaint, which is what actually runs DoSVGPaint for this
                // canvas.
                svgCanvas.InvalidateSurface();
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(5, "ManageSVG - DrawSVGIcon - Problem getting SVG from an embedded resource for " + svgFileName, ex, typeof(ManageSVG).Name, "DrawSVGIcon");
            }
        }


        ///<summary>
        /// This is the drawing method used by the above method.
        ///</summary>
        public static void DoSVGPaint(object sender, SKPaintSurfaceEventArgs args)
        {
            // This fallback key is used when the sender is not a canvas view, and it also names
            // the file in the error log if drawing fails.
            string svgFilename = PublishedFiles.PCLResourcePrefix + PublishedFiles.PCLResourceImagesDir + "XXXAGenericIconXXX.svg";
            try
            {
                // If the canvas ClassId is null, the lookup below throws on the null key and the
                // exception is logged instead of drawing.
                if (sender != null && sender is SKCanvasView)
                {
                    //Read the SVG file name from the class id of the sender object
                    svgFilename = (sender as SKCanvasView).ClassId;
                }

                SKCanvas canvas = args.Surface.Canvas;

                // The surface is cleared before the lookup, so a key with no cached markup leaves
                // the canvas blank.
                canvas.Clear();

                string svgBits = "";
                // TryGetValue sets svgBits to null when the key is missing, which the empty check
                // below also covers.
                lock (SVGImageContentList) SVGImageContentList.TryGetValue(svgFilename, out svgBits);

                if (!string.IsNullOrEmpty(svgBits))
                {
                    // The markup is parsed on every paint rather than cached as a picture, so
                    // edits made by ChangeElementStyle appear on the next repaint.
                    var stream = new MemoryStream(Encoding.UTF8.GetBytes(svgBits));
                    var svg = new SKSvg();
                    svg.Load(stream);

                    var imageInfo = args.Info;

                    // Translate so the surface is centered
                    canvas.Translate(imageInfo.Width / 2f, imageInfo.Height / 2f);

                    // Calculate the scale
                    var rect = svg.ViewBox;
                    // Integer pixel size divided by a float viewBox size gives a float ratio.
                    float xRatio = imageInfo.Width / rect.Width;
                    float yRatio = imageInfo.Height / rect.Height;
                    // Taking the smaller ratio fits the whole viewBox inside the surface: a
                    // 250x100 surface with a 125x125 viewBox gives ratios 2 and 0.8, so 0.8 is
                    // used and the icon is drawn 100x100 in the middle.
                    float ratio = Math.Min(xRatio, yRatio);

                    // Scale the image
                    canvas.Scale(ratio);

                    // Translate back so that the image is centered at the Surface
                    canvas.Translate(-rect.MidX, -rect.MidY);
                    // Translate, scale and translate back put the viewBox centre on the surface
                    // centre before the picture is drawn.
                    canvas.DrawPicture(svg.Picture);
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(5, "ManageSVG - DoSVGPaint - Problem drawing SVG from an embedded resource for " + svgFilename, ex, typeof(ManageSVG).Name, "DoSVGPaint");
            }

            //Flag when the last of the SVG files has been loaded
            if (svgFilename == PublishedFiles.PCLResourcePrefix + PublishedFiles.PCLResourceImagesDir + "iconsvg2.svg")
            {
                // This runs after the try, so the flag is set whenever that canvas paints, whether
                // or not the drawing succeeded.
                SVGImagesLoaded = true;
            }
        }


        /// <summary>
        /// This method changes the given style within an SVG file - with different overloads.
        /// 
        /// It's useful for changing the color of a path as opposed to editing
        /// the SVG file manually.
        /// </summary>
        public static async Task ChangeElementStyleWrapper(string svgFileName, string eleSVGName, List<string> eleIDs, string styleAttribute, string styleValue)
        {
            try
            {
                // The list overload is picked here; the work runs on a thread-pool task and the
                // caller can await its completion.
                await Task.Factory.StartNew(()=>ChangeElementStyle(svgFileName, eleSVGName, eleIDs, styleAttribute, styleValue));
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(5, "ManageSVG - ChangeElementStyleWrapper - Problem changing the SVG style in an embedded resource for " + svgFileName, ex, typeof(ManageSVG).Name, "ChangeElementStyleWrapper");
            }
        }

        public static async Task ChangeElementStyleWrapper(string svgFileName, string eleSVGName, string eleID, string styleAttribute, string styleValue)
        {
            try
            {
                // The single-id overload is picked here and wraps the id in a one-item list before
                // doing the same work.
                await Task.Factory.StartNew(()=>ChangeElementStyle(svgFileName, eleSVGName, eleID, styleAttribute, styleValue));
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(5, "ManageSVG - ChangeElementStyleWrapper - Problem changing the SVG style in an embedded resource for " + svgFileName, ex, typeof(ManageSVG).Name, "ChangeElementStyleWrapper");
            }
        }

        //This 'single entry' method converts a single entry for the element ids list
        //and calls the main method below.
        public static void ChangeElementStyle(string svgFileName, string eleSVGName, string eleID, string attributeName, string attributeValue)
        {
            try
            {
                List<string> eleIDs = new List<string>();
                eleIDs.Add(eleID);

                // A one-item list also makes the main method stop after its first match.
                ChangeElementStyle(svgFileName, eleSVGName, eleIDs, attributeName, attributeValue);
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(5, "ManageSVG - ChangeElementStyle - Problem changing the SVG style in an embedded resource for " + svgFileName, ex, typeof(ManageSVG).Name, "ChangeElementStyle");
            }
        }
		
        ///<summary>
        /// Method to change an SVG element attribute - where the elements we are searching for have 
        /// an id attribute that can be in the input list.
        ///</summary>
        public static void ChangeElementStyle(string svgFileName, string eleSVGName, List<string> eleIDs, string attributeName, string attributeValue)
        {
            // The whole read, change and write holds the cache, so two changes to one file both
            // land.
            lock (SVGImageContentList)
            try
            {
                // Only entries under the images dir can be changed here, unlike DrawSVGIcon, which
                // takes any subfolder.
                string svgResourceName = PublishedFiles.PCLResourcePrefix + PublishedFiles.PCLResourceImagesDir + svgFileName;

                string svgBits = "";
                SVGImageContentList.TryGetValue(svgResourceName, out svgBits);

                // An unknown file name leaves the cache unchanged without logging anything.
                if (!string.IsNullOrEmpty(svgBits))
                {
                    var xml = System.Xml.Linq.XDocument.Parse(svgBits);
                    var svgNS = System.Xml.Linq.XNamespace.Get(DefaultSVGNamespace);

                    // With a name like "path", only elements of that name in the SVG namespace are
                    // visited, at any depth.
                    XName xName = XName.Get(eleSVGName, svgNS.ToString());

                    foreach (XElement xe in xml.Descendants(xName))
                    {
                        XAttribute att = xe.Attribute("id");

                        // Elements without an id, or with an empty one, are never changed; a null
                        // eleIDs list throws here once an element with an id is reached, and the
                        // exception is logged.
                        if (att != null && !string.IsNullOrEmpty(att.Value) && eleIDs.Contains(att.Value))
                        {
                            // A null attributeValue removes the attribute rather than setting it.
                            xe.SetAttributeValue(attributeName, attributeValue);
                            // The whole document is re-serialised after each match, so the cache
                            // holds the latest state even if a later step throws.
                            var newSVG = xml.ToString();

                            lock (SVGImageContentList)
                            {
                                // Re-entering the lock already held by this thread is allowed, so
                                // this nested lock does not block.
                                SVGImageContentList[svgResourceName] = newSVG;
                            }

                            //Stop if only one entry required
                            if (eleIDs.Count == 1)
                            {
                                // With one id only the first match changes; with two or more ids
                                // every matching element changes, including repeats of the same
                                // id.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The logged name is the short file name passed in, not the full resource key.
                ManageErrors.LogError(5, "ManageSVG - ChangeElementStyle - Problem changing the SVG style in an embedded resource for " + svgFileName, ex, typeof(ManageSVG).Name, "ChangeElementStyle");
            }
        }

    }
}
