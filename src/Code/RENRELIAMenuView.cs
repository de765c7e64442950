/*
 * Models one menu entry and builds its list row. An entry is made either from resource keys, whose
 * text is translated through LangHelper, or from a web document version's IDs and text. GetView
 * lays out a swipeable row with a title label, a description label and two SkiaSharp canvases,
 * placed by document type and text alignment. It then starts ManageLoadImages without waiting, and
 * that method fills, resizes or hides the canvases. LoadImage does the same work for Xamarin Image
 * controls, reading the version's image through PCLStorage. All sizing goes through
 * AppHelper.GetViewWidth and AppHelper.ScreenWidth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using DataNirvana.DomainModel.Document;
using PCLStorage;

namespace GarveVia.Code
{
    /// <summary>
    /// Holds one entry's text, navigation target and document IDs. ToString returns Title, so a
    /// list that shows the object directly shows its title.
    /// </summary>
    public class RENRELIAMenuView
    {
         /// <summary>
         /// Leaves every property at its default: null strings, zero IDs and false flags.
         /// </summary>
         public RENRELIAMenuView()
        {

        }

        /// <summary>
        /// menuItemName and description are resource keys translated through LangHelper, while
        /// MenuItemName keeps the untranslated key. A null or empty description leaves Description
        /// null instead of being translated.
        /// </summary>
        public RENRELIAMenuView(string menuItemName, string description, string navigation, bool isWebView, bool showInContextMenu)
        {
            Title = LangHelper.GetString(menuItemName);
            if (!String.IsNullOrEmpty(description))
            {
                Description = LangHelper.GetString(description);
            }
            MenuItemName = menuItemName;
            Navigation = navigation;
            IsWebView = isWebView;
            ShowInContextMenu = showInContextMenu;
        }
        
        /// <summary>
        /// Used for document entries: the title is stored untranslated as both Title and
        /// MenuItemName, and ShowInContextMenu is always false.
        /// </summary>
        public RENRELIAMenuView(int webDocID, int webDocVersionID, string title, string navigation, string description, string imageFileName, bool isWebView, string externalLink)
        {
            WebDocID = webDocID;
            WebDocVersionID = webDocVersionID;
            Title = title;
            MenuItemName = title;
            Navigation = navigation;
            Description = description;
            ImageFileName = imageFileName;
            IsWebView = isWebView;
            ShowInContextMenu = false;
            ExternalLink = externalLink;
        }

        /// <summary>
        /// ManageLoadImages and LoadImage look the version up by this ID, and it also names the
        /// local folder and image file, the ID followed by ImageSuffix.
        /// </summary>
        public int WebDocVersionID { get; set; }
        
        public int WebDocID { get; set; }

        public bool IsWebView { get; set; }

        public bool ShowInContextMenu { get; set; }

        public string Title { get; set; }

        public string MenuItemName { get; set; }

        public string Navigation { get; set; }

        public string Description { get; set; }

        public string ImageFileName { get; set; }

        public string ExternalLink { get; set; }

        public View ContentView { get; set; }

        public override string ToString()
        {
            return Title;
        }

                /// <summary>
                /// Returns the row even when building fails, in which case it may be only partly
                /// filled. Its image canvases are settled later by ManageLoadImages.
                /// </summary>
                public Layout.SwipeableStackLayout GetView(WebDocType docType)
        {
            var sl = new Layout.SwipeableStackLayout
            {
                Style = GlobalAppStyles.AllStyles["ListItemWrapper"]
            };

            try
            {
                // News rows get a translucent background and, further down, no separator line
                // above the title.
                if (docType == WebDocType.News)
                {
                    sl.BackgroundColor = GlobalAppStyles.AubergineTransparent;
                }

                // By default the image is thumbnail-sized next to the description, so the title
                // takes the full width and the description is narrowed by the image. Training and
                // election rows swap this: an 18-pixel pin sits beside the title, narrowing it,
                // and the description starts at full width because the large image may not exist.
                int imw = (int)ViewSize.ThumbnailWidth;
                //note imw value passed in below
                int textw = AppHelper.GetViewWidth(0);
                int descw = AppHelper.GetViewWidth(imw);
                if (docType == WebDocType.Training || docType==WebDocType.ElectionInfo)
                {
                    imw = 18;
                    textw = AppHelper.GetViewWidth(imw);
                    descw = AppHelper.GetViewWidth(0);
                }
                // Both canvases start as imw squares; the small top margins nudge each one down to
                // line up with its label's text.
                var titleImage = new SKCanvasView
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = imw,
                    HeightRequest = imw,
                    Margin = new Thickness(0, 2, 0, 0)
                };
                var contentImage = new SKCanvasView
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = imw,
                    HeightRequest = imw,
                    Margin = new Thickness(0, 3, 0, 0)
                };
                var titleLabel = new Label
                {
                    Text = Title,
                    Style = GlobalAppStyles.AllStyles["ListItemTitle"],
                    WidthRequest = textw
                };

                var descriptionLabel = new Label
                {
                    Text = Description,
                    Style = GlobalAppStyles.AllStyles["ListItemDesc"],
                    WidthRequest = descw
                };

                if (docType != WebDocType.News)
                {
                    sl.Children.Add(new BoxView()
                    {
                        Style = GlobalAppStyles.AllStyles["HorizontalLine"]
                    });
                }
                if (docType == WebDocType.Training || docType == WebDocType.ElectionInfo)
                {
                    // Only Training and ElectionInfo rows put a pin image beside the title; other
                    // types show the title label alone.
                    StackLayout pinWithText = new StackLayout()
                    { Orientation = StackOrientation.Horizontal }; // Fill VerticalOptions and no HorizontalOptions/WidthRequest  
                    // With Start alignment the image goes before the text; with any other
                    // alignment it follows the text.
                    if (GlobalAppStyles.TextAligned == TextAlignment.Start)
                    {
                        pinWithText.Children.Add(titleImage);
                        pinWithText.Children.Add(titleLabel);
                    } else
                    {
                        pinWithText.Children.Add(titleLabel);
                        pinWithText.Children.Add(titleImage);
                    }
                    sl.Children.Add(pinWithText);
                }
                else
                {
                    sl.Children.Add(titleLabel);
                }

                // The description row is added for every type, and its image and label follow the
                // same alignment ordering as the title.
                StackLayout webDesc = new StackLayout()
                { Orientation = StackOrientation.Horizontal, VerticalOptions=LayoutOptions.Start};
                if (GlobalAppStyles.TextAligned == TextAlignment.Start)
                {
                    webDesc.Children.Add(contentImage);
                    webDesc.Children.Add(descriptionLabel);
                }
                else
                {
                    webDesc.Children.Add(descriptionLabel);
                    webDesc.Children.Add(contentImage);
                }
                sl.Children.Add(webDesc);
                // This is not awaited, so the row is returned while the images load; later
                // failures do not reach the catch above and are logged when the task faults.
                ManageLoadImages(titleImage, titleLabel, contentImage, descriptionLabel, imw, descw, docType).ContinueWith(t => ManageErrors.LogError(NotificationLevel.Error, "Problem loading the RENRELIAMenuView images", t.Exception, GetType().Name, "ManageLoadImages"), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(NotificationLevel.Error, "Problem getting the RENRELIAMenuView", ex, this.GetType().Name, "GetView");
            }
            return sl;
        }

        /// <summary>
        /// Fills or hides both canvases after the row is built. The imageWidth and descWidth
        /// parameters are local copies; a preview narrows the description label itself.
        /// </summary>
        public async Task ManageLoadImages(SKCanvasView im1, Label titleLabel, SKCanvasView im2, Label descriptionLabel, int imageWidth, int descWidth, WebDocType docType)
        {
            // Only Training and ElectionInfo versions get a title-bar pin. Every other type leaves
            // titleBarIm empty, so the final check always hides im1 for them.
            var imageManager = new ManageImages();
            //image from the parent RENRELIA document for doc in the background or image from title below...
            string titleBarIm = "";
            if (docType == WebDocType.Training || docType == WebDocType.ElectionInfo)
            {
                // A version with no matching web document will throw here; the caller logs it.
                var wdv = ManageContent.GetWebDocVersion(this.WebDocVersionID);
                var webdoc = ManageContent.GetWebDoc(wdv.DocID);
                // Documents of the owning organisation use the bundled icon.png. Others use the
                // image of the first Organisation document with the same OrganisationID; if none
                // is found, the pin is hidden below.
                if (webdoc.OrganisationID == PublishedFiles.RENRELIAOrganisationID)  //RENRELIA Doc - use the RENRELIA Logo
                {
                    titleBarIm = "icon.png";
                }                
                else
                {
                    foreach (WebDoc doc in AppHelper.AllWebDocuments)
                    {
                        if (doc.DocumentType == WebDocType.Organisation && doc.OrganisationID == webdoc.OrganisationID)
                        {
                            titleBarIm = doc.Image;
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(titleBarIm))
                {
                    imageManager.LoadImageFromResource(im1, PublishedFiles.PCLResourceImagesDir, titleBarIm);
                }
                // The large image is looked for in a folder named by the version ID, under the
                // file name ID plus ImageSuffix. An empty path means it is not on disk.
                string filePath = await imageManager.GetLocalFilePath(this.WebDocVersionID.ToString(), this.WebDocVersionID.ToString() + PublishedFiles.ImageSuffix);
                if (!string.IsNullOrEmpty(filePath))
                {
                    // The width is 38.2% of the screen, capped at 300, with a 5:8 height. For
                    // example, a screen 400 wide gives 152.8, rounded to 153, and a height of 96.
                    // A screen 1000 wide gives 382, capped to 300, and a height of 187.5, which
                    // Math.Round takes to 188.
                    imageWidth = (int)Math.Round((AppHelper.ScreenWidth * 0.382));
                    imageWidth = imageWidth > 300 ? 300 : imageWidth;
                    im2.WidthRequest = imageWidth;
                    im2.HeightRequest = (int)Math.Round((imageWidth * 0.625));
                    descriptionLabel.WidthRequest = AppHelper.GetViewWidth(imageWidth);
                    imageManager.LoadImageFromFile(im2, filePath);
                }
                else
                {
                    // With no large image the canvas is collapsed and hidden, so the description
                    // row shows only its label.
                    im2.WidthRequest = 0;
                    im2.HeightRequest = 0;
                    im2.IsVisible = false;
                    descWidth = AppHelper.GetViewWidth(0);
                }
            }
            else
            {
                // Other document types load their thumbnail from the bundled resources, named by
                // ImageFileName.
                imageManager.LoadImageFromResource(im2, PublishedFiles.PCLResourceImagesDir, ImageFileName);
            }
            // When no pin image was chosen, the title canvas is collapsed and hidden, and the
            // title label widens to the full view width.
            if (string.IsNullOrEmpty(titleBarIm))
            {
                im1.WidthRequest = 0;
                im1.HeightRequest = 0;
                im1.IsVisible = false;
                titleLabel.WidthRequest = AppHelper.GetViewWidth(0);
            }

        }

        /// <summary>
        /// Image-control version of ManageLoadImages. It reads the large image straight from
        /// AppIO.AppFolder through PCLStorage, and it catches and logs every failure at Standard
        /// level instead of leaving them to the caller.
        /// </summary>
        public async Task LoadImage(Image im1, Label titleLabel, Image im2, Label descriptionLabel, int imageWidth, int descWidth, WebDocType docType)
        {
            try
            {
                // Keeps the incoming width for the pin, because imageWidth is overwritten when a
                // large image is found.
                int titleImWidth = imageWidth;
                bool addedBigImage = false;
                var wdv = ManageContent.GetWebDocVersion(this.WebDocVersionID);
                IFolder folder = await PCLStorage.FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder);
                IFolder subFolder = null;
                if (docType == WebDocType.Training || docType == WebDocType.ElectionInfo)
                {
                    if (await folder.CheckExistsAsync(WebDocVersionID.ToString()) == ExistenceCheckResult.FolderExists)
                    {
                        subFolder = await folder.GetFolderAsync(WebDocVersionID.ToString());
                    }
                    if (subFolder != null && await subFolder.CheckExistsAsync(WebDocVersionID + PublishedFiles.ImageSuffix) == ExistenceCheckResult.FileExists)
                    {
                        addedBigImage = true;
                        if (await subFolder.CheckExistsAsync(WebDocVersionID + PublishedFiles.ImageSuffix) != ExistenceCheckResult.FileExists)
                        {
                            ManageErrors.LogError(NotificationLevel.Minor, "Problem 1 getting the big news or training image to load in the RENRELIAMenuView - could not find the file in the given directory: " + WebDocVersionID, null, this.GetType().Name, "LoadImage");
                        }
                        else
                        {
                            IFile imgFile = await subFolder.GetFileAsync(WebDocVersionID + PublishedFiles.ImageSuffix);
                            if (imgFile == null)
                            {
                                ManageErrors.LogError(NotificationLevel.Minor, "Problem 2 getting the big news or training image to load in the RENRELIAMenuView - could not find the file in the given directory: " + WebDocVersionID, null, this.GetType().Name, "LoadImage");
                            }
                            else
                            {
                                // The file is copied into a byte array so that the source factory
                                // can build a fresh MemoryStream every time Forms asks for it,
                                // even after both streams are disposed below.
                                System.IO.Stream fileStream = await imgFile.OpenAsync(FileAccess.Read);
                                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                                fileStream.CopyTo(ms);
                                byte[] bytes = ms.ToArray();
                                // Same sizing as ManageLoadImages: 38.2% of the screen, capped at
                                // 300, with a height of 0.625 times the width.
                                imageWidth = (int)Math.Round((AppHelper.ScreenWidth * 0.382));
                                imageWidth = imageWidth > 300 ? 300 : imageWidth;
                                descWidth = AppHelper.GetViewWidth(imageWidth);
                                im2.WidthRequest = imageWidth;
                                im2.HeightRequest = (int)Math.Round((imageWidth * 0.625));
                                im2.Source = ImageSource.FromStream(() =>
                                {
                                    return new System.IO.MemoryStream(bytes);
                                });
                                fileStream.Dispose();
                                ms.Dispose();
                            }
                        }
                    }
                    else
                    {
                        im2.WidthRequest = 0;
                        im2.HeightRequest = 0;
                        im2.IsVisible = false;
                        descWidth = AppHelper.GetViewWidth(0);
                    }
                }
                else
                {
                    // Other types show a square thumbnail of the incoming width from
                    // ImageFileName, and the description is narrowed by that width.
                    im2.WidthRequest = imageWidth;
                    im2.HeightRequest = imageWidth;
                    descWidth = AppHelper.GetViewWidth(imageWidth);
                    im2.Source = ImageSource.FromFile(ImageFileName);
                }

                descriptionLabel.WidthRequest = descWidth;
                string titleImage = "";
                //image from the parent RENRELIA document for doc in the background or image from title below...
                if (docType == WebDocType.Training || docType == WebDocType.ElectionInfo)
                {
                    var webdoc = ManageContent.GetWebDoc(wdv.DocID);
                    // The document's own image is used only when no large image was added and its
                    // name contains "favicon" in any case. Otherwise the matching Organisation
                    // document's image is used. Non-training types keep titleImage empty, so their
                    // pin is hidden.
                    if (!addedBigImage && !string.IsNullOrEmpty(webdoc.Image) && webdoc.Image.ToLower().Contains("favicon"))
                    {
                        titleImage = webdoc.Image;
                    }
                    else
                    {
                        foreach (WebDoc doc in AppHelper.AllWebDocuments)
                        {
                            if (doc.DocumentType == WebDocType.Organisation && doc.OrganisationID == webdoc.OrganisationID)
                            {
                                titleImage = doc.Image;
                                break;
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(titleImage))
                {
                    im1.WidthRequest = titleImWidth;
                    im1.HeightRequest = titleImWidth;
                    im1.Source = ImageSource.FromFile(titleImage);
                }
                else
                {
                    im1.WidthRequest = 0;
                    im1.HeightRequest = 0;
                    im1.IsVisible = false;
                    titleLabel.WidthRequest = AppHelper.GetViewWidth(0);
                }
                
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(NotificationLevel.Standard, "Problem getting the Image to load in the RENRELIAMenuView", ex, this.GetType().Name, "LoadImage");
            }
        }

    }
}
