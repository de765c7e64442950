using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Forms;
using Xamarin.Essentials;

using DataNirvana;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;

using GarveVia.Code;

namespace GarveVia.Layout
{
	public class Staging : BaseView
	{
		/// <summary>
		/// These fields are static, so they are shared by every Staging instance and by the static
		/// LoadingShow and LoadingHide.
		/// </summary>
		static bool runAnimation = true;
		
		/// <summary>
		/// In the loop, state n fills blob1 to blobn, and the loop stops once the state passes 4.
		/// </summary>
		static int SplashLoadingState = 0;

		/// <summary>
		/// If setup throws, this stays Unknown and the finally block opens Home.
		/// </summary>
		static StartupViewType svt = StartupViewType.Unknown;

		/// <summary>
		/// CreatePage sets this before FireAndForget draws on it.
		/// </summary>
		static SKCanvasView theLogo = null;

		public Staging()
		{
			try
			{
				SetPage(CreatePage());

				// Fires off background methods whilst the home page docs are loaded
				FireAndForget();
			}
			catch (Exception ex)
			{
				ManageErrors.LogError(10, "Problem setting up the Home page (1)", ex, GetType().Name, "Home");
			}
		}

		public View CreatePage()
		{
			AbsoluteLayout abl = new AbsoluteLayout
			{
				Margin = new Thickness(0, 0, 0, 0),
				Padding = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			BoxView backgroundScreenBox = PopupMenuBuilder.CreateBackgroundBox(false, 1, GlobalAppStyles.White);

			abl.Children.Add(backgroundScreenBox);

			var docList = new DocumentList(WebDocType.Standard, true, false, 0, false);

			// Fudge for screen rendering issue with iPhone 
			// Need to specify the width else the screen won't render properly on orientation change
			// https://forums.xamarin.com/discussion/112381/cannot-change-to-portrait-mode-after-orientation-to-landscape
			docList.Content.WidthRequest = AppHelper.ScreenWidth - 10;

			abl.Children.Add(docList);

			// Later children draw on top: this overlay covers the document list, and the logo is
			// added after it.
			var bg = PopupMenuBuilder.CreateBackgroundBox(false, 0.2, GlobalAppStyles.AubergineDarkStatic);

			// Account for landscape mode when deciding on the size of the animated logo
			double logoHeightSetting = AppHelper.ScreenHeight > AppHelper.ScreenWidth ? (1.0 - PopupMenuBuilder.PopupRatio) * AppHelper.ScreenWidth : (1.0 - PopupMenuBuilder.PopupRatio) * AppHelper.ScreenHeight;
			// The shorter screen side times (1 - PopupRatio) is rounded and then capped at 250.
			int logoHeightRequest = (int)Math.Round(logoHeightSetting);

			// Set a maximum height for the animated logo
			logoHeightRequest = logoHeightRequest > 250 ? 250 : logoHeightRequest;

			theLogo = new SKCanvasView
			{	 				
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = logoHeightRequest,
				HeightRequest = logoHeightRequest,
				TranslationY = -50
			};
			abl.Children.Add(bg);

			// A size of -1 means autosize, so the logo keeps its requested size and is centred
			// proportionally.
			abl.Children.Add(theLogo, new Rectangle(0.5, 0.5, -1, -1), AbsoluteLayoutFlags.PositionProportional);

			return abl;
		}
		public void SetPage(View v)
		{
			Content = v;
		}

		/// <summary>
		/// This is async void, called from the constructor. LoadingShow is not awaited, so setup
		/// runs while the logo animates. The finally block always navigates, even after an error.
		/// </summary>
		public async void FireAndForget()
		{
			// Start to bring the SVGs into cache
			try
			{
				// Get this visual hint cooking quickly
				ManageSVG.LoadAllSVGImages();

                // Immediately set the animated logo to the first blob
                ManageSVG.DrawSVGIcon(theLogo, PublishedFiles.PCLResourceImagesDir, "iconsvg2.svg");

                AppHelper.SetHeaderIcons();

				// Start the pretty animation whilst loading the home page content
				LoadingShow();

				// <1> Configures locally stored parameters, profiling and generally tools things up
				if (!await ManageStartup.DoSetupPartI())
				{
					// Returning here still runs the finally block, which opens Welcome.
					svt = StartupViewType.TermsAndConditions;
					return;
				}

				// <2> Perform remote configuration and state setting	
				svt = await ManageStartup.DoStartupPartII();
			}
			catch (Exception ex)
			{
				ManageErrors.LogError(8, "Problem setting up the key parameters for the app", ex, GetType().Name, "FireAndForget");
			}
			finally
			{
				// Configurations are complete now - take us to the app view
				try
				{				
					// Turn off the pretty animation
					LoadingHide();

					// App has never been used before, so need to show the terms and conditions
					if (svt == StartupViewType.TermsAndConditions)
					{
						// Take us to.....Welcome
						Default.GoToAdditionalPage("Welcome", "GarveVia.Layout.Welcome");
					}
					else
					{					
						// Take us to......Home
						Default.ShowView();
					}
				}
				catch (Exception ex)
				{
					ManageErrors.LogError(8, "Problem loading the home or welcome page from staging - this looks serious", ex, GetType().Name, "FireAndForget");
				}			
			}
		}
 
		public static async Task LoadingShow()
		{
            // Very important to display a svg only after it has been rasterized in the main thread
            // https://github.com/mono/SkiaSharp/issues/183

            try
			{
                // See SVG animation comments in Details view
                SplashLoadingState = 1;

                #region wait until we have that all-important image before starting the animation
                // This polls every 50 ms. The animation never starts until the SVG images are
                // loaded.
                while (!ManageSVG.SVGImagesLoaded)
                {
                    await Task.Delay(50);
                }

                // Animation loop to  show building blob first
                while (runAnimation)
                {
                    List<string> elementsToChange = new List<string> { };

                    // Set the spinning bit back the original colour after it has been really slow
                    if (SplashLoadingState == 0)
                    {
                        await ManageSVG.ChangeElementStyleWrapper("iconsvg2.svg", "path", new List<string> { "blob1", "blob2", "blob3", "blob4" }, "fill", ManageSVG.LoadingCol3);
                    }
                    else
                    {
                        for (int i = 1; i <= SplashLoadingState; i++)
                        {
                            elementsToChange.Add("blob" + i);
                        }

                        await ManageSVG.ChangeElementStyleWrapper("iconsvg2.svg", "path", elementsToChange, "fill", ManageSVG.LoadingCol1);
                    }

                    theLogo.InvalidateSurface();

                    SplashLoadingState++;
                                     
                    // Starting from 1, four frames are drawn 750 ms apart. After the fourth, the
                    // state becomes 5 and the loop ends.
                    if (SplashLoadingState > 4)
                    {
                        runAnimation = false;
                    }					
					else
					{
                        await Task.Delay(TimeSpan.FromMilliseconds(750));
                    }			
                }

                // Set a final idle state
                if (SplashLoadingState <= 4)
                {
                    // This is reached only when LoadingHide stopped the loop early. For example,
                    // after two frames the state is 3, and all four blobs are filled.
                    await ManageSVG.ChangeElementStyleWrapper("iconsvg2.svg", "path", new List<string> { "blob1", "blob2", "blob3", "blob4" }, "fill", ManageSVG.LoadingCol1);

                    theLogo.InvalidateSurface();
                }

                return;
                #endregion
            }
			catch (Exception ex)
			{
				ManageErrors.LogError(3, "Problem with the Staging loading animation", ex, typeof(Staging).Name, "LoadingShow");
			}	
		}
		
		/// <summary>
		/// This only clears the flag. The loop sees it at its next check, up to 750 ms later.
		/// </summary>
		public static void LoadingHide()
		{
			// Turn off the animation
			runAnimation = false;		
		}
	}
}
