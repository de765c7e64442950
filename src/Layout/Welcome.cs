/*
 * Builds the welcome screen: a web view sized to the space left on screen, the terms text, which
 * opens the terms page when tapped, and a Next button that continues to home or to the update
 * check. The HTML is loaded asynchronously from a file named after the current culture, and the
 * constructor returns before the page is shown.
 */
using System;
using System.Threading.Tasks;
using GarveVia.Code;


using Xamarin.Forms;

namespace GarveVia.Layout
{
	public class Welcome : ContentView
	{

		/// <summary>
		/// Static so that the static LoadWebView can reach it. The last Welcome built owns it.
		/// </summary>
		private static WebViewExtended wve;


		public Welcome()
		{

			double height = 0;

			// Reserves 120 units below the web view on UWP and 80 elsewhere.
			int bottomSpace = Device.RuntimePlatform == "iOS"
				? 80
				: Device.RuntimePlatform == "UWP"
				? 120
				: 80;
			
			// For example, on iOS with a screen height of 800 and a header of 60: 800 - 60 - 80 -
			// 20 = 640.
			height = AppHelper.ScreenHeight - AppHelper.HeaderHeight - bottomSpace - 20;

			AppHelper.CurrentContentStatus = DataNirvana.DomainModel.Document.ContentStatus.HomeOrWelcome;

			Label label = new Label 
			{ 				
				FormattedText = ManageSettings.TermsAndConditionsText(),
				HorizontalTextAlignment = TextAlignment.Center, 
				Margin = new Thickness(10,3,10,3)
				
			};



			TapGestureRecognizer TermsTapGesture = new TapGestureRecognizer();
            TermsTapGesture.Tapped += (s2, e2) =>
            {                               
                AppHelper.GoToTermsAndConditions();
            };                  
           
            label.GestureRecognizers.Add(TermsTapGesture);

			Button ButtonNext = new Button
			{
				Text = DataNirvana.AppHelper.Lang.Nav_Next,
				Style = GlobalAppStyles.AllStyles["FormButton"],
				Padding = new Thickness(10,1,10,1)
			};
			ButtonNext.Clicked += (sender, e) =>
			{

				Default.GoHomeOrCheckForUpdates();

			};

			wve = new WebViewExtended 
			{ 
				HeightRequest = height, 
				WidthRequest = AppHelper.ScreenWidth - 10, 
				Margin = new Thickness(10, 0, 0, 0) 
			};

			

			StackLayout sl = new StackLayout
			{
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.Center,
				Padding = new Thickness(0, 10, 0, 0),
				Margin = 0,
				Children = { wve, label, ButtonNext }
			};
			Content = sl;

			// Not awaited. The view shows empty until the source is set, and load errors are
			// handled inside LoadWebView.
			LoadWebView();			

		
		}


		public static async Task LoadWebView()
		{
			try
			{

				// A culture named "en-GB" gives "welcome_en-gb.html".
				string fileNameInsert = "_" + DataNirvana.AppHelper.Lang.Culture.Name.ToLower() + ".html";
				string fileNameHomePage = "welcome" + fileNameInsert;


				wve.Source = await AppIO.GetHTMLFileSource(fileNameHomePage, DataNirvana.DomainModel.PublishedFiles.StylesheetDefault);


			}
			catch (Exception ex)
			{

				// A failure is only logged, so the web view stays empty.
				ManageErrors.LogError(7, "Problem loading the Welcome webview - this is a bad portent of things to come.", ex, typeof(Welcome).Name, "LoadWebView");
			}
		}


	}

}
