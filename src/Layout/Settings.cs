/*
 * Builds the settings page and carries out changes to it. Setting 1 is the language, shown as a
 * tappable field that opens a list menu. Settings 2 to 7 are on/off toggles. The page also has a
 * delete-all-content button, terms text and the app version. Every change goes through
 * SwitcherToggled, which stores the value, saves all settings and then applies the side effects
 * for that ID. Language and colour-scheme changes rebuild the global styles and then swap the main
 * content to a blank page after a short delay. Deleting content asks for confirmation first, and a
 * static flag is raised while the deletion runs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DataNirvana.AppHelper;
using GarveVia.Code;
using System.Linq;
using DataNirvana.DomainModel;
using System.Threading.Tasks;
using DataNirvana.DomainModel.Document;

using PCLStorage;
using System.Text.RegularExpressions;

namespace GarveVia.Layout
{
	public class Settings:BaseView
	{

		/// <summary>
		/// Set true before deletion starts and reset in a finally block, so it stays true for the
		/// whole asynchronous delete, even when the delete fails.
		/// </summary>
		public static bool DeleteAllInProgress;
		public const int ShowResources = 4, ShowMotivationalContent = 5, ShowTrainingContent = 6, GreenClockLogo = 10, CaptionFontLevel = 11;
		public StackLayout SettingsLanguageLayout;
		protected SwipeableStackLayout ViewContainer;

		public Settings()
		{
			

			// CreatePage assigns ViewContainer, so the swipe handlers can only be attached after
			// this call.
			SetPage(CreatePage());
			ViewContainer.GoLeft += (s, e) =>
			{
				Default.GoBack();
			};

			ViewContainer.GoRight += (s, e) =>
			{
				Default.GoForwards();
			};
			ManageContent.ManageBackgroundUploadsAndDownloads(false, false, true, false);

		}

		public StackLayout CreatePage()
		{


			ViewContainer = new SwipeableStackLayout
			{
				Style = GlobalAppStyles.AllStyles["PageWrapperForms"],


			};


			Setting s = ManageSettings.GetSettingValue(1);




			string sName = LangHelper.GetString("Setting_" + s.ID.ToString());
			string labelText = sName;
			// A SettingValue of -1 means no language has been chosen yet: the label shows the
			// setting's own name in sand. Otherwise the value is a position in
			// LangHelper.Languages. For example, 0 shows the first language's display name in
			// aubergine.
			Color textColor = GlobalAppStyles.SandDark;

			if (s.SettingValue > -1)
			{
				labelText = LangHelper.Languages.ElementAt(s.SettingValue).Value;
				textColor = GlobalAppStyles.AubergineDark;
			}


			SettingsLanguageLayout = AppHelper.BuildFormEntryBlock(ViewContainer, sName, false, new Label(){Style = GlobalAppStyles.AllStyles["FeedbackType"], Text = labelText, TextColor = textColor });

		
			TapGestureRecognizer LanguageTapGesture = new TapGestureRecognizer();
			LanguageTapGesture.Tapped += (s1,e1)=>
			{

				// SetSelectedLanguage receives the picked key, and DoHighlightLanguageField is
				// passed along so the menu can change the field's highlight.
				PopupMenuBuilder.BuildGenericListMenu(sName, LangHelper.Languages, SetSelectedLanguage, DoHighlightLanguageField);
				AppHelper.MenuPopUp.Show();
				DoHighlightLanguageField(true);

			};

			SettingsLanguageLayout.GestureRecognizers.Add(LanguageTapGesture);


	


			s = ManageSettings.GetSettingValue(2);
			// A stored value of 1 means on. Any other value, including -1, shows the switch off.
			AppHelper.BuildToggle(ViewContainer, SwitcherToggled, s.ID, (s.SettingValue == 1) ? true : false);
		
			s = ManageSettings.GetSettingValue(3);        
			AppHelper.BuildToggle(ViewContainer, SwitcherToggled, s.ID, (s.SettingValue == 1) ? true : false);

			s = ManageSettings.GetSettingValue(4);
			AppHelper.BuildToggle(ViewContainer, SwitcherToggled, s.ID, (s.SettingValue == 1) ? true : false);

			s = ManageSettings.GetSettingValue(5);      
			AppHelper.BuildToggle(ViewContainer, SwitcherToggled, s.ID, (s.SettingValue == 1) ? true : false);

			s = ManageSettings.GetSettingValue(6);        
			AppHelper.BuildToggle(ViewContainer, SwitcherToggled, s.ID, (s.SettingValue == 1) ? true : false);

			s = ManageSettings.GetSettingValue(7);        
			AppHelper.BuildToggle(ViewContainer, SwitcherToggled, s.ID, (s.SettingValue == 1) ? true : false);

			// The button only opens a confirmation popup; nothing is deleted until the user
			// confirms.
			AppHelper.BuildButtonRow(ViewContainer, DeleteAllContentStart, Lang.Setting_8, Lang.Delete_Content1);

		
			ViewContainer.Children.Add(new Label { Style = GlobalAppStyles.AllStyles["FormSubTitle"], Text = Lang.TermsConditions});
							 
			var TermsLabel = new Label { FormattedText = ManageSettings.TermsAndConditionsText(), Margin = new Thickness(0, 3, 0, 3), HorizontalTextAlignment = GlobalAppStyles.TextAligned };
			TapGestureRecognizer TermsTapGesture = new TapGestureRecognizer();
			TermsTapGesture.Tapped += (s2, e2) =>
			{                    
				AppHelper.GoToTermsAndConditions();
			};

			StackLayout slTerms = new StackLayout();
			slTerms.Children.Add(TermsLabel);
			slTerms.GestureRecognizers.Add(TermsTapGesture);
			ViewContainer.Children.Add(slTerms);

		

			ViewContainer.Children.Add(new BoxView() { Style = GlobalAppStyles.AllStyles["HorizontalLine"], Margin = new Thickness(0, 20, 0, 0) });

			ViewContainer.Children.Add(new Label() { Text = "v " + AppHelper.AppVersion.ToString(), TextColor = GlobalAppStyles.GreyStatic, FontSize = 9, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(10, 5, 10, 20) });

			ViewContainer.Children.Add(AppHelper.GetSwipeablePadding(150));
		
			return ViewContainer;
		}


		public void SetPage(StackLayout sl)
		{

			Content = new ScrollView
			{
				Style = GlobalAppStyles.AllStyles["DocumentScrollView"],
				Content = sl				
			};
		}

		protected int SwitcherToggled(int switcherIDToggled, int switcherValue)
		{

			// The change is written onto the Setting object returned here. AppHelper.AppSettings
			// is then saved, and the caller blocks until the save finishes.
			Setting s = ManageSettings.GetSettingValue(switcherIDToggled);
			s.SettingValue = switcherValue;
			ManageErrors.LogError(1,"Setting " + switcherIDToggled.ToString() + " changed to " + switcherValue.ToString(),null,typeof(Settings).Name,"SwitcherToggled");

			var UpdateSettingsResult = Task.Run(() => ManageSettings.UpdateSettings(AppHelper.AppSettings)).Result;

			// Side effects run only when the save succeeded. A failed save leaves the UI unchanged
			// and returns 0.
			if(UpdateSettingsResult)
			{

				switch(s.ID)
				{

					case 1:

						// The order matters. The language is switched first, then the styles and
						// the document menu are rebuilt so they use the new language. The blank
						// page comes last, so the old content is not left showing stale text.
						ManageSettings.ChangeLanguage(false,s.SettingValue);
						GlobalAppStyles.AllStyles = GlobalAppStyles.AddStyles();
						ManageContent.ConvertWebDocsToRENRELIAMenuView(AppHelper.AllWebDocuments);
					
						GoToBlankPage();

						break;

					case 2:
						// IDs 2 and 4 to 6 need nothing beyond being saved.
						break;

					case 3:

						DoChangeColourScheme(s.SettingValue);
					
						break;



					case 4:

						break;

					case 5:
						break;

					case 6:
						break;
					   
					default:
						break;
					
				}




			}

			return UpdateSettingsResult == true ? 1 : 0;

		}

		protected void DoChangeColourScheme(int switcherValue)
		{

			// Both stylesheet steps run synchronously before the palette changes. The result of
			// the copy is overwritten by the upgrade and is never checked.
			var res = Task.Run(() => ManageContent.CopyStylesheets(true)).Result;
			res = Task.Run(() => ManageContent.TryUpgradeAllStyleSheets()).Result;

			if (switcherValue == 1)
			{                
				GlobalAppStyles.SetHighContrastColourScheme();
			}else{
				GlobalAppStyles.SetDefaultColourScheme();
			}

			// AllStyles must be rebuilt after the palette is set, because the styles take their
			// colours from it when they are created.
			GlobalAppStyles.AllStyles = GlobalAppStyles.AddStyles();

			((Application.Current.MainPage as Default)).RefreshDefaultPage();

			GoToBlankPage();

		}
	  

		protected async void GoToBlankPage()
		{
			// The main content is replaced 200 ms later, and the caller does not wait for it.
			await Task.Delay(200);

			Default.MainContent.Content = new Blank();
		}


		protected int DeleteAllContentStart(int rand1, int rand2)
		{

			var deleteWarning = new FormattedString();
			deleteWarning.Spans.Add(new Span() { Text = Lang.Delete_Content2 });

			// Only the OK path continues, through DeleteAllContentContinue. Cancel deletes
			// nothing.
			PopupMenuBuilder.BuildGenericOKCancelMenu(Lang.Setting_8, deleteWarning, null, DeleteAllContentContinue);
			AppHelper.MenuPopUp.Show();
			return 0;
		}

		protected void DeleteAllContentContinue()
		{
			DeleteAllInProgress = true;
			AppHelper.MenuPopUp.Hide();

			// The call returns at its first await, so the popup closes at once while the deletion
			// carries on in the background under DeleteAllInProgress.
			DeleteAllContentFinish();

		}

		protected async Task DeleteAllContentFinish()
		{

			try
			{

				var folders = await (await FileSystem.Current.LocalStorage.GetFolderAsync(AppIO.AppFolder)).GetFoldersAsync();
				// Only subfolders whose names are made of digits alone are deleted. For example,
				// "123" is removed, while "123a" or a named folder is kept.
				Regex regexNum = new Regex(@"^[0-9]+$");

				if (folders != null)
				{

					for (int i = 0; i < folders.Count; i++)
					{

						IFolder f = folders[i];

						if (regexNum.IsMatch(f.Name))
						{

							await f.DeleteAsync();

						}

					}

				}

				// The download list is cleared and its saved listing rewritten, so it no longer
				// lists content whose folders were just deleted.
				AppHelper.DownloadItems.Clear();
				await ManageContent.WriteDownloadListing(AppHelper.DownloadItems);


			}
			catch (Exception ex)
			{

				ManageErrors.LogError(3, "Problem deleting all the content", ex, this.GetType().Name, "DeleteAllContentFinish");

			}

			finally
			{
				DeleteAllInProgress = false;
			}
		}


		public void SetSelectedLanguage(string languageKey)
		{

			AppHelper.MenuPopUp.Hide();
			// The index follows the dictionary's key order, which is the same order ElementAt uses
			// in CreatePage. A key that is not found gives -1, which is stored as "no language".
			var index = LangHelper.Languages.Keys.ToList().IndexOf(languageKey);
			SwitcherToggled(1, index);

		}

		public void DoHighlightLanguageField(bool highlight)
		{
			// Treats the second child of the language field's layout as a BoxView and colours it
			// turquoise when highlighted, sand otherwise.
			if(highlight)
			{
				(SettingsLanguageLayout.Children[1] as BoxView).BackgroundColor = GlobalAppStyles.Turquoise;
			}else{				
				(SettingsLanguageLayout.Children[1] as BoxView).BackgroundColor = GlobalAppStyles.SandDark;
			}
		}






	}





}
