/*
 * Holds the app's palette, platform-tuned margins and text direction as static fields, and turns
 * them into a set of named Xamarin.Forms styles for layouts, labels, entries, editors, buttons,
 * images and SkiaSharp canvases. Callers choose a palette with SetDefaultColourScheme or
 * SetHighContrastColourScheme and a direction with SetTextAlignment, then call AddStyles, which
 * first applies per-platform margins and then builds every Style from the field values current at
 * that moment. Because Color, Thickness, TextAlignment and int are value types, each Setter keeps
 * a copy taken while AddStyles runs, so changing a field later changes nothing until AddStyles is
 * run again. AddStyles returns its styles in a new dictionary and empties the shared AllStyles
 * dictionary, which is the one GetStyle searches by name.
 */
using System;

using Xamarin.Forms;
using SkiaSharp.Views.Forms;

using DataNirvana.AppHelper;


namespace GarveVia.Code
{
	/// <summary>
	/// Every member is static, so the whole process shares one palette, one alignment and one set
	/// of margins. There is no locking, so a scheme switch and an AddStyles call running at once on
	/// different threads would mix old and new values in the styles produced.
	/// </summary>
	public class GlobalAppStyles
	{
		/// <summary>
		/// Shared name-to-style lookup that GetStyle reads. AddStyles clears it at the start of
		/// each run; the styles AddStyles builds go into the dictionary it returns, not into this
		/// one.
		/// </summary>
		public static System.Collections.Generic.Dictionary<string, Xamarin.Forms.Style> AllStyles = new System.Collections.Generic.Dictionary<string, Xamarin.Forms.Style>();

        //GENERAL VALUES
        public static int DefaultIconWidth = 35;
        /// <summary>
        /// Starts as Start and is switched by SetTextAlignment. ListItemTitle, ListItemDesc,
        /// SearchResultsItem1 and SearchResultsItem2 copy its value into their
        /// HorizontalTextAlignment setters when AddStyles runs, so it must be set before that call.
        /// </summary>
        public static TextAlignment TextAligned = TextAlignment.Start;
		/// <summary>
		/// Single font size shared by SearchResultsItem1 and SearchResultsItem2, so both result
		/// lines stay the same size; it is read only when AddStyles builds them.
		/// </summary>
		public static int SearchResultFontSize = 11;

		//COLOURS
		public static Color Aubergine = Color.FromRgb(94, 0, 71);
		/// <summary>
		/// Same RGB as Aubergine with alpha 51 out of 255, which gives about 20% opacity. Neither
		/// scheme method reassigns it.
		/// </summary>
		public static Color AubergineTransparent = Color.FromRgba(94, 0, 71, 51);
		/// <summary>
		/// Same RGB as Aubergine, but neither scheme method reassigns it. The Heading band uses
		/// this one, so it stays aubergine in high contrast while anything using Aubergine turns
		/// sand.
		/// </summary>
		public static Color AubergineStatic = Color.FromRgb(94, 0, 71);
		/// <summary>
		/// Left alone by both scheme methods, so every popup menu style that uses it (PopupMenu,
		/// PopupMenuList, PopupMenuItem, PopupMenuLink, PopupMenuLinkList) keeps the aubergine
		/// background in either scheme.
		/// </summary>
		public static Color Aubergine2 = Color.FromRgb(94, 0, 71);
		/// <summary>
		/// Matches AubergineDarkStatic under the default scheme; high contrast turns this one into
		/// sand (246, 241, 212) while the Static copy stays dark.
		/// </summary>
		public static Color AubergineDark = Color.FromRgb(50, 0, 38);
		/// <summary>
		/// Fixed dark aubergine used by PageWrapper5, PopupMenuTitleWrapper, PopupMenuTitle,
		/// PopupEditor and the three hamburger menu styles, so those areas look the same in both
		/// schemes.
		/// </summary>
		public static Color AubergineDarkStatic = Color.FromRgb(50, 0, 38);
		/// <summary>
		/// Neither scheme method reassigns this medium aubergine.
		/// </summary>
		public static Color AubergineMedium = Color.FromRgb(143, 88, 129);
		/// <summary>
		/// Fixed copy of the medium aubergine; it colours the one-unit HeaderHorizontalLine in both
		/// schemes.
		/// </summary>
		public static Color AubergineMediumStatic = Color.FromRgb(143, 88, 129);
		/// <summary>
		/// Swapped to black (0, 0, 0) by SetHighContrastColourScheme and restored by
		/// SetDefaultColourScheme. It is the background of PageWrapper, PageWrapperForms,
		/// PageWrapper3, PageWrapper4, ScrollWrapper and SearchResults, and the text colour of
		/// FormButton, so those flip to black in high contrast.
		/// </summary>
		public static Color White = Color.FromRgb(255, 255, 255);
		/// <summary>
		/// Fixed white that never follows the scheme; HeadingTitle text, the
		/// PopupMenuProgressBarBack background and PopupEditor text use it, so they stay white on
		/// their fixed dark or aubergine surroundings.
		/// </summary>
		public static Color WhiteStatic = Color.FromRgb(255, 255, 255);
		/// <summary>
		/// Fixed white for text on the popup and hamburger menus, whose backgrounds are also fixed,
		/// so the contrast there does not change with the scheme.
		/// </summary>
		public static Color White2 = Color.FromRgb(255, 255, 255);
		/// <summary>
		/// Never reassigned by either scheme method; Heading2, Heading3, SearchResultsItem1 and
		/// DocListSelected use it, so those labels keep the same turquoise in high contrast.
		/// </summary>
		public static Color Turquoise = Color.FromRgb(14, 145, 143);
		/// <summary>
		/// Dark grey (28) by default, light grey (220) in high contrast. It is the text colour of
		/// ListItemDesc, SearchResultsItem2 and SearchResultsIntro, which sit on White backgrounds,
		/// so light text on black results in high contrast.
		/// </summary>
		public static Color GreyDark = Color.FromRgb(28, 28, 28);
		/// <summary>
		/// Mid grey that neither scheme method reassigns; ColourAccent3 below holds the same RGB.
		/// </summary>
		public static Color GreyStatic = Color.FromRgb(125, 125, 125);
		/// <summary>
		/// 200 by default; high contrast sets it to 50, a dark grey.
		/// </summary>
		public static Color GreyMedium = Color.FromRgb(200, 200, 200);
		/// <summary>
		/// 220 by default; high contrast sets it to 28, near black.
		/// </summary>
		public static Color GreyLight = Color.FromRgb(220, 220, 220);
		public static Color ColourAccent3 = Color.FromRgb(125, 125, 125);
		/// <summary>
		/// 235 by default and 18 in high contrast; it colours HorizontalLine, so the faint divider
		/// stays faint against a White page that turns black.
		/// </summary>
		public static Color GreyVeryLight = Color.FromRgb(235, 235, 235);
		/// <summary>
		/// Sand background of WelcomeSL, WelcomeTitle and DocListButton; high contrast turns it
		/// into aubergine (94, 0, 71).
		/// </summary>
		public static Color Sand = Color.FromRgb(246, 241, 212);
		/// <summary>
		/// Same sand as Sand under the default scheme, but high contrast gives it the darker (50,
		/// 0, 38), so DocListChapterWrapper then differs from the welcome area.
		/// </summary>
		public static Color Sand1 = Color.FromRgb(246, 241, 212);
		/// <summary>
		/// Neither scheme method reassigns this sand copy.
		/// </summary>
		public static Color Sand2 = Color.FromRgb(246, 241, 212);
		/// <summary>
		/// Darker sand for HorizontalLine2, FormLine, FeedbackType text and the placeholder text of
		/// SearchBar, FeedbackBox and FeedbackEditor; high contrast turns it into aubergine (94, 0,
		/// 71).
		/// </summary>
		public static Color SandDark = Color.FromRgb(175, 169, 120);
		/// <summary>
		/// Becomes white (255, 255, 255) in high contrast, so its name describes only the default
		/// scheme.
		/// </summary>
		public static Color Black = Color.FromRgb(0, 0, 0);
		/// <summary>
		/// Neither scheme method reassigns this black copy.
		/// </summary>
		public static Color Black2 = Color.FromRgb(0, 0, 0);

		//High contrast colours - these are also changed/matched in the SetDefaultColourScheme and SetHighContrastColourScheme functions. If changing colours here, change there too.
		public static Color ActionTxt = Color.FromRgb(50, 0, 38);
		/// <summary>
		/// ActionBack and ActionTxt form the colour pair of interactive areas: ActionBack fills
		/// SearchBarWrapper, SearchBar, SearchFilterButton, FormItemWrapper, FeedbackBox and
		/// FeedbackEditor, while ActionTxt colours text on those and on FormSubTitle and
		/// FormSubTitle2. High contrast swaps the two, so dark aubergine on sand becomes sand on
		/// dark aubergine.
		/// </summary>
		public static Color ActionBack = Color.FromRgb(246, 241, 212);

		/// <summary>
		/// Zero on every side until SetMarginsForEntryFields adjusts it for the platform;
		/// FeedbackBox copies it as its margin.
		/// </summary>
		private static Thickness entryMargins = new Thickness(0, 0, 0, 0);
		/// <summary>
		/// Zero on every side until SetMarginsForEntryFields adjusts it; FeedbackEditor copies it
		/// as its margin.
		/// </summary>
		private static Thickness editorMargins = new Thickness(0, 0, 0, 0);
		/// <summary>
		/// Thickness order is left, top, right, bottom, so this starts as 10 on the sides and 7
		/// above and below; SetMarginsForEntryFields may change only the top and bottom.
		/// FeedbackType uses it.
		/// </summary>
		private static Thickness labelMargins = new Thickness(10, 7, 10, 7);
		/// <summary>
		/// Starts as 1 on top and 10 on the right; on UWP it becomes (10, 1, 0, 0).
		/// DocumentScrollView uses it as padding.
		/// </summary>
		private static Thickness scrollPadding = new Thickness(0, 1, 10, 0);

		//METHODS
		public static Style GetStyle(string styleName)
		{
			// Stays null, and is what the caller gets, when the name is null or empty, when no
			// entry matches, or when the lookup fails.
			Style objStyle = null;

			// A failure is logged and swallowed rather than rethrown, so callers only ever see a
			// Style or null.
			try
			{
				// Dictionary.TryGetValue throws ArgumentNullException for a null key, so this
				// check keeps a null name from reaching it; an empty name is skipped as well and
				// simply gives null.
				if (!string.IsNullOrEmpty(styleName))
				{
					// TryGetValue sets objStyle to null when the key is absent. String keys use
					// the default case-sensitive comparison, so "heading" would not find an entry
					// stored as "Heading".
					AllStyles.TryGetValue(styleName, out objStyle);
				}
			}
			catch (Exception ex)
			{
				// After logging, execution falls through to the return with objStyle still null,
				// so a failure looks the same to the caller as a missing style.
				ManageErrors.LogError(5, "GlobalAppStyles - Problem when loading the style called " + styleName, ex, typeof(GlobalAppStyles).Name, "GetStyle");
			}

			// The returned Style is the same instance held in the dictionary, so any change a
			// caller makes to its Setters affects every later user of that entry.
			return objStyle;
		}

		/// <summary>
		/// Restores each of the 13 scheme-dependent fields (Black, White, ActionTxt, ActionBack,
		/// Aubergine, AubergineDark, Sand, Sand1, SandDark and the four greys) to the same value as
		/// its field initializer. Styles already built keep the colours they copied, so AddStyles
		/// has to run afterwards for the change to show.
		/// </summary>
		public static void SetDefaultColourScheme()
		{
			// The RGB values here must stay equal to the initializers above, because the two sets
			// are kept in step by hand.
			GlobalAppStyles.Black = Color.FromRgb(0, 0, 0);
			GlobalAppStyles.White = Color.FromRgb(255, 255, 255);
			GlobalAppStyles.ActionTxt = Color.FromRgb(50, 0, 38);
			GlobalAppStyles.ActionBack = Color.FromRgb(246, 241, 212);
			GlobalAppStyles.Aubergine = Color.FromRgb(94, 0, 71);
			GlobalAppStyles.AubergineDark = Color.FromRgb(50, 0, 38);
			GlobalAppStyles.Sand = Color.FromRgb(246, 241, 212);
			GlobalAppStyles.Sand1 = Color.FromRgb(246, 241, 212);
			GlobalAppStyles.SandDark = Color.FromRgb(175, 169, 120);
			GlobalAppStyles.GreyDark = Color.FromRgb(28, 28, 28);
			GlobalAppStyles.GreyMedium = Color.FromRgb(200, 200, 200);
			GlobalAppStyles.GreyLight = Color.FromRgb(220, 220, 220);
			GlobalAppStyles.GreyVeryLight = Color.FromRgb(235, 235, 235);
		}

		/// <summary>
		/// Reassigns the same 13 fields as SetDefaultColourScheme, mostly by swapping light and
		/// dark. For example, PageWrapper's background White becomes (0, 0, 0) and ListItemDesc's
		/// GreyDark text becomes (220, 220, 220), giving light text on black. Fields with Static, 2
		/// or other fixed names are untouched, so menus and headers keep their look. As with the
		/// default scheme, AddStyles must be called again before styles reflect it.
		/// </summary>
		public static void SetHighContrastColourScheme()
		{
			// Black and White trade values, so after this call the names no longer describe the
			// colours they hold.
			GlobalAppStyles.Black = Color.FromRgb(255, 255, 255);
			GlobalAppStyles.White = Color.FromRgb(0, 0, 0);
			// The action pair is swapped, not inverted: text takes the old sand background and the
			// background takes the old dark aubergine text colour.
			GlobalAppStyles.ActionTxt = Color.FromRgb(246, 241, 212);
			GlobalAppStyles.ActionBack = Color.FromRgb(50, 0, 38);

			// Both aubergine fields become sand. FormButton, which uses Aubergine for its
			// background and White for its text, therefore turns from white on aubergine into
			// black on sand.
			GlobalAppStyles.Aubergine = Color.FromRgb(246, 241, 212);
			GlobalAppStyles.AubergineDark = Color.FromRgb(246, 241, 212);

			// Sand and SandDark become the standard aubergine, while Sand1 gets the darker (50, 0,
			// 38), so areas using Sand1 are set apart from areas using Sand.
			GlobalAppStyles.Sand = Color.FromRgb(94, 0, 71);
			GlobalAppStyles.Sand1 = Color.FromRgb(50, 0, 38);
			GlobalAppStyles.SandDark = Color.FromRgb(94, 0, 71);

			// Greys are mirrored roughly around mid grey: 28 becomes 220, 200 becomes 50, 220
			// becomes 28 and 235 becomes 18, so light dividers stay close to the now black page
			// and dark text becomes light.
			GlobalAppStyles.GreyDark = Color.FromRgb(220, 220, 220);
			GlobalAppStyles.GreyMedium = Color.FromRgb(50, 50, 50);
			GlobalAppStyles.GreyLight = Color.FromRgb(28, 28, 28);
			GlobalAppStyles.GreyVeryLight = Color.FromRgb(18, 18, 18);
		}

		/// <summary>
		/// Every branch assigns fixed values rather than adding to them, so calling this again, as
		/// each AddStyles run does, gives the same result. Platforms matching no branch keep the
		/// field initializers. Setting Top or Left directly works only because these are fields;
		/// through a property each assignment would change a temporary copy of the Thickness struct
		/// instead.
		/// </summary>
		public static void SetMarginsForEntryFields()
		{
			//The margins of the entry fields are implemented differently on different devices,
			//in particular the vertical and horizontal margins,
			//so the below variables are set per platform

			if (Device.RuntimePlatform == Device.Android)
			{
				// On Android the entry margin becomes 5 on all four sides, since the left and
				// right are set below as well.
				entryMargins.Top = entryMargins.Bottom = 5;
				// The editor margin likewise becomes 5 on all sides on Android.
				editorMargins.Top = editorMargins.Bottom = 5;

				// Left and right are set here separately from top and bottom, so the final Android
				// entry margin is (5, 5, 5, 5).
				entryMargins.Left = entryMargins.Right = 5;
				// Final Android editor margin is (5, 5, 5, 5).
				editorMargins.Left = editorMargins.Right = 5;

				// Only the vertical label margins change, so Android labels end up at (10, 8, 10,
				// 8).
				labelMargins.Top = labelMargins.Bottom = 8;
			}
			else if (Device.RuntimePlatform == Device.UWP)
			{
				// On UWP only the top and bottom are set; the sides keep their initial 0, giving
				// an entry margin of (0, 7, 0, 0).
				entryMargins.Top = 7;
				entryMargins.Bottom = 0;
				// The UWP editor margin ends up as (0, 5, 0, 0).
				editorMargins.Top = 5;
				editorMargins.Bottom = 0;

				// UWP labels end up at (10, 10, 10, 10).
				labelMargins.Top = labelMargins.Bottom = 10;
				// Moving the 10 from the right to the left side turns the scroll padding from (0,
				// 1, 10, 0) into (10, 1, 0, 0) on UWP.
				scrollPadding.Left = 10;
				scrollPadding.Right = 0;
			}
			else if (Device.RuntimePlatform == Device.iOS)
			{
				// On iOS the entry margin ends up as (10, 7, 10, 7).
				entryMargins.Top = entryMargins.Bottom = 7;
				// Together with the line above this gives iOS entries the only margin set on all
				// four sides with different vertical and horizontal values.
				entryMargins.Left = entryMargins.Right = 10;

				// iOS editors get only side margins, ending at (5, 0, 5, 0); iOS labels and scroll
				// padding keep their initializers.
				editorMargins.Left = editorMargins.Right = 5;
			}
		}

		/// <summary>
		/// Function to align text of labels - where the language is considered right to left
		/// </summary>
		/// <param name="isRightToLeft"></param>
		public static void SetTextAlignment(bool isRightToLeft)
		{
			// Chooses End for right-to-left text and Start otherwise; only styles built by a later
			// AddStyles call pick up the new value.
			if (isRightToLeft)
			{
				// Stored in TextAligned, which four label styles copy when AddStyles runs.
				TextAligned = TextAlignment.End;
			}
			else
			{
				// The false branch resets to Start, so switching back from a right-to-left
				// language needs only another call with false.
				TextAligned = TextAlignment.Start;
			}
		}

		/// <summary>
		/// Builds every named style from the current static values and returns them in a new
		/// dictionary. Call SetTextAlignment and a colour scheme method first, because colours,
		/// alignment, margins and sizes are copied into each Setter at build time. Each Style is
		/// tied to its TargetType and can be applied only to views of that type or a subclass.
		/// </summary>
		public static System.Collections.Generic.Dictionary<string, Xamarin.Forms.Style> AddStyles()
		{
			//Variables are found in the above code
			SetMarginsForEntryFields();

			// A new dictionary on each call means styles built earlier are never changed by a
			// rebuild; callers must swap in the new set to see new colours.
			System.Collections.Generic.Dictionary<string, Xamarin.Forms.Style> ReturnStyles =
				new System.Collections.Generic.Dictionary<string, Xamarin.Forms.Style>();

			// Empties the shared lookup that GetStyle reads, so any name looked up from here on
			// returns null unless entries are placed in it again.
			AllStyles.Clear();

			// Dictionary.Add throws ArgumentException on a duplicate key, and any failure jumps to
			// the catch below; styles already added stay in the returned dictionary and all later
			// ones are skipped, so every key below must be unique.
			try
			{
                //----------------------
                // GENERAL LAYOUT
                //----------------------

                Style objStyleHeading = new Style(typeof(StackLayout))
                {
                    Setters = {
                    new Setter { Property = StackLayout.BackgroundColorProperty, Value =  GlobalAppStyles.AubergineStatic},
                        new Setter { Property = StackLayout.PaddingProperty, Value = 2},
                        new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(0, 0, 0, 0)},
                        new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = StackLayout.VerticalOptionsProperty, Value = LayoutOptions.Center}
                }
                };
				// The header band uses AubergineStatic rather than Aubergine, so it keeps its
				// colour under high contrast.
				ReturnStyles.Add("Heading", objStyleHeading);

				Style objStyleHeadingTitle = new Style(typeof(Label))
				{
					Setters = {
                    new Setter { Property = Label.VerticalOptionsProperty, Value = LayoutOptions.Center},
                        new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = Label.TextColorProperty, Value = GlobalAppStyles.WhiteStatic},
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                        new Setter { Property = Label.FontSizeProperty, Value = 15}
                }
				};
				// Bold white on the fixed aubergine header, using WhiteStatic so it does not turn
				// black in high contrast.
				ReturnStyles.Add("HeadingTitle", objStyleHeadingTitle);

				// TargetType is Xamarin.Forms.Image, written out in full so it cannot be confused
				// with another type named Image.
				Style objStyleHeadingImage = new Style(typeof(Xamarin.Forms.Image))
				{
					Setters = {
                    new Setter { Property = Xamarin.Forms.Image.AspectProperty, Value = Aspect.AspectFit},
                        new Setter { Property = Xamarin.Forms.Image.HorizontalOptionsProperty, Value = LayoutOptions.Center},
                        new Setter { Property = Xamarin.Forms.Image.VerticalOptionsProperty, Value = LayoutOptions.Center},
                        new Setter { Property = Xamarin.Forms.Image.WidthRequestProperty, Value = DefaultIconWidth},
                        new Setter { Property = Xamarin.Forms.Image.HeightRequestProperty, Value = DefaultIconWidth},
                        new Setter { Property = Xamarin.Forms.Image.MarginProperty, Value = new Thickness(3, 1, 3, 1)}
                }
				};
				// Width and height both take DefaultIconWidth, so header icons are 35 by 35 and
				// AspectFit scales the picture to fit inside that square.
				ReturnStyles.Add("HeadingImage", objStyleHeadingImage);

				// SkiaSharp's SKCanvasView is styled through the same bindable layout properties
				// as any Xamarin.Forms view.
				Style objStyleHeadingSVG = new Style(typeof(SkiaSharp.Views.Forms.SKCanvasView))
				{
					Setters = {
                    new Setter { Property = SkiaSharp.Views.Forms.SKCanvasView.HorizontalOptionsProperty, Value = LayoutOptions.Center},
                        new Setter { Property = SkiaSharp.Views.Forms.SKCanvasView.VerticalOptionsProperty, Value = LayoutOptions.Center},
                        new Setter { Property = SkiaSharp.Views.Forms.SKCanvasView.WidthRequestProperty, Value = DefaultIconWidth},
                        new Setter { Property = SkiaSharp.Views.Forms.SKCanvasView.HeightRequestProperty, Value = DefaultIconWidth},
                        new Setter { Property = SkiaSharp.Views.Forms.SKCanvasView.MarginProperty, Value = new Thickness(3, 1, 3, 1)}
                }
				};
				// Gives drawn header icons the same 35 by 35 size and margin as HeadingImage, so
				// bitmap and drawn icons line up.
				ReturnStyles.Add("HeadingSVG", objStyleHeadingSVG);

				Style objStyleHeading2 = new Style(typeof(Label))
				{
					Setters = {
						new Setter { Property = Label.TextColorProperty, Value = GlobalAppStyles.Turquoise},
						new Setter { Property = Label.FontSizeProperty, Value = 20},
						new Setter { Property = Label.MarginProperty, Value = new Thickness(5, 0, 5, 0)}
					}
				};
				// Turquoise at size 20 with 5 units of side margin; Heading3 is the same except
				// for its margin.
				ReturnStyles.Add("Heading2", objStyleHeading2);

				Style objStyleHeading3 = new Style(typeof(Label))
				{
					Setters = {
						new Setter { Property = Label.TextColorProperty, Value = GlobalAppStyles.Turquoise},
						new Setter { Property = Label.FontSizeProperty, Value = 20},
						new Setter { Property = Label.MarginProperty, Value = 0}
					}
				};
				// Same as Heading2 but with no margin.
				ReturnStyles.Add("Heading3", objStyleHeading3);

				Style objStyleListItemWrapper = new Style(typeof(StackLayout))
				{
					Setters = {
                    new Setter {Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.Center},
						new Setter {Property = StackLayout.PaddingProperty, Value = new Thickness(5, 0, 5, 5)},
						new Setter { Property = StackLayout.SpacingProperty, Value = 1}
                }
				};
				// Centred, with 5 units of padding on the sides and bottom and 1 unit between
				// children.
				ReturnStyles.Add("ListItemWrapper", objStyleListItemWrapper);

				Style objStyleListItemTitle = new Style(typeof(Label))
				{
					Setters = {
                    new Setter {Property = Label.TextColorProperty, Value = GlobalAppStyles.Aubergine},
						new Setter {Property = Label.FontSizeProperty, Value = 15 },
						new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAligned },
						new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Start},
						new Setter { Property = Label.MarginProperty, Value = new Thickness(0, 0, 0, 0)}
                }
				};
				// Aubergine text that turns sand in high contrast; its alignment follows
				// TextAligned at build time.
				ReturnStyles.Add("ListItemTitle", objStyleListItemTitle);

				Style objStyleListItemDesc = new Style(typeof(Label))
				{
					Setters = {
                    new Setter {Property = Label.TextColorProperty, Value = GlobalAppStyles.GreyDark},
						new Setter {Property = Label.FontSizeProperty, Value = 12 },
						new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAligned },
						new Setter { Property = Label.MarginProperty, Value = 0}
                }
				};
				// GreyDark text at size 12 with the same alignment as ListItemTitle.
				ReturnStyles.Add("ListItemDesc", objStyleListItemDesc);

				Style objStyleWelcome = new Style(typeof(StackLayout))
				{
					Setters = {
                        new Setter { Property = StackLayout.BackgroundColorProperty, Value =  GlobalAppStyles.Sand},
                        new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.Center},
						new Setter { Property = StackLayout.PaddingProperty, Value = 15}
                }
				};
				// Sand background, which becomes aubergine in high contrast.
				ReturnStyles.Add("WelcomeSL", objStyleWelcome);

				Style objStyleWelcomeTitle = new Style(typeof(Label))
				{
					Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value =  GlobalAppStyles.Sand},
                        new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Center},
                        new Setter { Property = Label.TextColorProperty, Value =  GlobalAppStyles.Aubergine},
						new Setter { Property = Label.FontSizeProperty, Value = 20}
                }
				};
				// Sets its own Sand background and Aubergine text, so in high contrast it reads as
				// sand on aubergine.
				ReturnStyles.Add("WelcomeTitle", objStyleWelcomeTitle);

				Style objStyleHeadingHorizontalLine = new Style(typeof(BoxView))
				{
					Setters = {
                        new Setter { Property = BoxView.BackgroundColorProperty, Value =  GlobalAppStyles.AubergineMediumStatic},
                        new Setter { Property = BoxView.HeightRequestProperty, Value = 1},
						new Setter { Property = BoxView.MarginProperty, Value = 0}
                }
				};
				// Stored as "HeaderHorizontalLine", not under the variable's name, so lookups must
				// use that key; it is a 1-unit line in fixed medium aubergine.
				ReturnStyles.Add("HeaderHorizontalLine", objStyleHeadingHorizontalLine);

				Style objStyleHorizontalLine = new Style(typeof(BoxView))
				{
					Setters = {
                        new Setter { Property = BoxView.BackgroundColorProperty, Value =  GlobalAppStyles.GreyVeryLight},
                        new Setter { Property = BoxView.HeightRequestProperty, Value = 1},
						new Setter { Property = BoxView.MarginProperty, Value = new Thickness(0, 0, 0, 2)}
                }
				};
				// A 1-unit GreyVeryLight divider with 2 units of space below it.
				ReturnStyles.Add("HorizontalLine", objStyleHorizontalLine);

				Style objStyleHorizontalLine2 = new Style(typeof(BoxView))
				{
					Setters = {
                    new Setter { Property = BoxView.BackgroundColorProperty, Value =  GlobalAppStyles.SandDark},
                        new Setter { Property = BoxView.HeightRequestProperty, Value = 1},
						new Setter { Property = BoxView.MarginProperty, Value = 0}
                }
				};
				// 1 unit high in SandDark; FormLine is the same colour at 2 units.
				ReturnStyles.Add("HorizontalLine2", objStyleHorizontalLine2);

				Style objStyleFormLine = new Style(typeof(BoxView))
				{
					Setters = {
                        new Setter { Property = BoxView.BackgroundColorProperty, Value =  GlobalAppStyles.SandDark},
                        new Setter { Property = BoxView.HeightRequestProperty, Value = 2},
						new Setter { Property = BoxView.MarginProperty, Value = 0}
                }
				};
				// 2 units high, twice the thickness of HorizontalLine2.
				ReturnStyles.Add("FormLine", objStyleFormLine);

				Style objStylePageWrapper = new Style(typeof(StackLayout))
				{
					Setters = {
                    new Setter { Property = StackLayout.BackgroundColorProperty, Value =  GlobalAppStyles.White},
                        new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = StackLayout.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand},
						new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(0, 7, 0, 0)},
                        new Setter { Property = StackLayout.MarginProperty, Value = 0}

                }
				};
				// White page that fills the width and starts 7 units below the top.
				ReturnStyles.Add("PageWrapper", objStylePageWrapper);

				Style objStylePageWrapperForms = new Style(typeof(StackLayout))
				{
					Setters = {
                    new Setter { Property = StackLayout.BackgroundColorProperty, Value =  GlobalAppStyles.White},
                        new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = StackLayout.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand},
                        new Setter { Property = StackLayout.SpacingProperty, Value = 1},
						new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(10, 7, 0, 0) },
                        new Setter { Property = StackLayout.MarginProperty, Value = 0}

                }
				};
				// Like PageWrapper, plus 10 units of left padding and 1 unit of spacing between
				// form rows.
				ReturnStyles.Add("PageWrapperForms", objStylePageWrapperForms);

				Style objStylePageWrapper3 = new Style(typeof(StackLayout))
				{
					Setters = {
                    new Setter { Property = StackLayout.BackgroundColorProperty, Value =  GlobalAppStyles.White},
                        new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
						new Setter { Property = StackLayout.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
				};
				// Fills the available space in both directions, unlike PageWrapper, which only
				// expands from the top.
				ReturnStyles.Add("PageWrapper3", objStylePageWrapper3);

				Style objStylePageWrapper4 = new Style(typeof(StackLayout))
				{
					Setters = {
                    new Setter { Property = StackLayout.BackgroundColorProperty, Value =  GlobalAppStyles.White},
						new Setter { Property = StackLayout.PaddingProperty, Value = 0},
                        new Setter { Property = StackLayout.MarginProperty, Value = 0},
						new Setter { Property = StackLayout.SpacingProperty, Value = 3}
                }
				};
				// No padding or margin, with 3 units between children.
				ReturnStyles.Add("PageWrapper4", objStylePageWrapper4);

				Style objStylePageWrapper5 = new Style(typeof(StackLayout))
				{
					Setters = {
                    new Setter { Property = StackLayout.BackgroundColorProperty, Value =  GlobalAppStyles.AubergineDarkStatic},
                        new Setter { Property = StackLayout.PaddingProperty, Value = 0},
                        new Setter { Property = StackLayout.MarginProperty, Value = 0},
						new Setter { Property = StackLayout.SpacingProperty, Value = 0}
                }
				};
				// Fixed dark aubergine with no padding, margin or spacing, so its look is the same
				// in both schemes.
				ReturnStyles.Add("PageWrapper5", objStylePageWrapper5);

				Style objStyleScrollPageWrapper = new Style(typeof(ScrollView))
				{
					Setters = {
                    new Setter { Property = ScrollView.BackgroundColorProperty, Value =  GlobalAppStyles.White},
                        new Setter { Property = ScrollView.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
						new Setter { Property = ScrollView.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand}
                }
				};
				// Scrolling page container with the scheme-dependent White background.
				ReturnStyles.Add("ScrollWrapper", objStyleScrollPageWrapper);

				Style objStyleSearchBarWrapper = new Style(typeof(StackLayout))
				{
					Setters = {
                    new Setter { Property = StackLayout.BackgroundColorProperty, Value =  GlobalAppStyles.ActionBack},
                        new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = StackLayout.VerticalOptionsProperty, Value = LayoutOptions.Center},
                        new Setter { Property = StackLayout.PaddingProperty, Value = 5},
                        new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(0, 3, 0, 0)}
                }
				};
				// ActionBack band with 5 units of padding and 3 units above it.
				ReturnStyles.Add("SearchBarWrapper", objStyleSearchBarWrapper);

				Style objStyleSearchBar = new Style(typeof(Entry))
				{
					Setters = {
                    new Setter { Property = Entry.BackgroundColorProperty, Value =  GlobalAppStyles.ActionBack},
                        new Setter { Property = Entry.TextColorProperty, Value =  GlobalAppStyles.ActionTxt},
                        new Setter { Property = Entry.PlaceholderColorProperty, Value =  GlobalAppStyles.SandDark},
						new Setter { Property = Entry.FontSizeProperty, Value = 16},

						new Setter { Property = Entry.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand},
						new Setter { Property = Entry.MinimumWidthRequestProperty, Value = 150},
						new Setter { Property = Entry.MarginProperty, Value = new Thickness(5, 4, 5, 1)}
                }
				};
				// An Entry in the action colours; StartAndExpand with a minimum width of 150 lets
				// it grow while the image beside it keeps its size.
				ReturnStyles.Add("SearchBar", objStyleSearchBar);

				Style objStyleSearchBarImage = new Style(typeof(Xamarin.Forms.Image))
				{
					Setters = {
                    new Setter { Property = Xamarin.Forms.Image.HorizontalOptionsProperty, Value = LayoutOptions.End},
						new Setter { Property = Xamarin.Forms.Image.VerticalOptionsProperty, Value = LayoutOptions.Center},
						new Setter { Property = Xamarin.Forms.Image.MarginProperty, Value = new Thickness(2, 0, 5, 1)}
                }
				};
				// Right-aligned search icon with a small margin; SearchBarImage2 is identical
				// apart from having no margin.
				ReturnStyles.Add("SearchBarImage", objStyleSearchBarImage);

				Style objStyleSearchBarImage2 = new Style(typeof(Xamarin.Forms.Image))
				{
					Setters = {
                    new Setter { Property = Xamarin.Forms.Image.HorizontalOptionsProperty, Value = LayoutOptions.End},
						new Setter { Property = Xamarin.Forms.Image.VerticalOptionsProperty, Value = LayoutOptions.Center},
						new Setter { Property = Xamarin.Forms.Image.MarginProperty, Value = new Thickness(0, 0, 0, 0)}
                }
				};
				// Same as SearchBarImage but with zero margin.
				ReturnStyles.Add("SearchBarImage2", objStyleSearchBarImage2);

				Style objStyleSearchResults = new Style(typeof(StackLayout))
				{
					Setters = {
                    new Setter { Property = StackLayout.BackgroundColorProperty, Value =  GlobalAppStyles.White},
                        new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
						new Setter { Property = StackLayout.PaddingProperty, Value = 5},
                        new Setter { Property = StackLayout.MarginProperty, Value = 0},
						new Setter { Property = StackLayout.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand}
                }
				};
				// White container for results, padded by 5 on every side.
				ReturnStyles.Add("SearchResults", objStyleSearchResults);

				Style objStyleSearchFilterButton = new Style(typeof(Button))
				{
					Setters = {
                    new Setter { Property = Button.BackgroundColorProperty, Value =  GlobalAppStyles.ActionBack},
                        new Setter { Property = Button.TextColorProperty, Value =  GlobalAppStyles.ActionTxt},
						new Setter { Property = Button.HorizontalOptionsProperty, Value = LayoutOptions.Center},
						new Setter { Property = Button.VerticalOptionsProperty, Value = LayoutOptions.Center},
						new Setter { Property = Button.MarginProperty, Value = new Thickness(0, 10, 0, 0)},
						new Setter { Property = Button.PaddingProperty, Value = new Thickness(5, 0, 5, 0)},
						new Setter { Property = Button.TextProperty, Value = Xamarin.Forms.TextAlignment.Center},
						new Setter { Property = Button.HeightRequestProperty, Value = 30}
                }
				};
				// Action-coloured button 30 units high, centred, with 10 units above it.
				ReturnStyles.Add("SearchFilterButton", objStyleSearchFilterButton);

				Style objStyleSearchResultsItem1 = new Style(typeof(Label))
				{
					Setters = {
						new Setter { Property = Label.TextColorProperty, Value =  GlobalAppStyles.Turquoise},
						new Setter { Property = Label.FontSizeProperty, Value = SearchResultFontSize},
						new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand},
						new Setter { Property = Label.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand},
						new Setter { Property = Label.MarginProperty, Value = 0},
						new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAligned}
					}
				};
				// Turquoise first line of a result, sized by SearchResultFontSize and aligned by
				// TextAligned.
				ReturnStyles.Add("SearchResultsItem1", objStyleSearchResultsItem1);

				Style objStyleSearchResultsItem2 = new Style(typeof(Label))
				{
					Setters = {
						new Setter { Property = Label.TextColorProperty, Value =  GlobalAppStyles.GreyDark},
						new Setter { Property = Label.FontSizeProperty, Value = SearchResultFontSize},
						new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand},
						new Setter { Property = Label.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand},
						new Setter { Property = Label.MarginProperty, Value = 0},
						new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAligned}
					}
				};
				// Second line of a result; it differs from SearchResultsItem1 only in its GreyDark
				// text colour.
				ReturnStyles.Add("SearchResultsItem2", objStyleSearchResultsItem2);

				Style objStyleSearchResultsIntro = new Style(typeof(Label))
				{
					Setters = {
						new Setter { Property = Label.TextColorProperty, Value =  GlobalAppStyles.GreyDark},
						new Setter { Property = Label.FontSizeProperty, Value = 12},
						new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand},
						new Setter { Property = Label.VerticalOptionsProperty, Value = LayoutOptions.StartAndExpand},
						new Setter { Property = Label.MarginProperty, Value = 0}
					}
				};
				// Fixed size 12 and no TextAligned setter, so right-to-left settings do not change
				// its alignment.
				ReturnStyles.Add("SearchResultsIntro", objStyleSearchResultsIntro);

				Style objStyleSettingsWidgetWrapper = new Style(typeof(StackLayout))
				{
					Setters = {
                    new Setter { Property = StackLayout.OrientationProperty, Value = Xamarin.Forms.StackOrientation.Horizontal},
						new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
						new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(0, 15, 0, 1)}
                }
				};
				// Horizontal row filling the width, with 15 units above it.
				ReturnStyles.Add("SettingsWidgetWrapper", objStyleSettingsWidgetWrapper);

				Style objStyleSettingsSwitcher = new Style(typeof(Xamarin.Forms.Switch))
				{
					Setters = {
						new Setter { Property = Xamarin.Forms.Switch.HorizontalOptionsProperty, Value = LayoutOptions.EndAndExpand},
						new Setter { Property = Xamarin.Forms.Switch.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand},
						new Setter { Property = Xamarin.Forms.Switch.MarginProperty, Value = new Thickness(10, 0, 10, 0)}
					}
				};
				// EndAndExpand inside the horizontal SettingsWidgetWrapper pushes the switch to
				// the far end of the row.
				ReturnStyles.Add("SettingsSwitcher", objStyleSettingsSwitcher);

				Style objStyleFormSubTitle = new Style(typeof(Label))
				{
					Setters = {
                    new Setter {Property = Label.TextColorProperty, Value = GlobalAppStyles.ActionTxt},
						new Setter {Property = Label.FontSizeProperty, Value = 15},
                        new Setter { Property = Label.MarginProperty, Value = new Thickness(0, 12, 0, 1)}
                }
				};
				// Action-text subtitle with 12 units above it; FormSubTitle2 is the same with 10.
				ReturnStyles.Add("FormSubTitle", objStyleFormSubTitle);

				Style objStyleFormSubTitle2 = new Style(typeof(Label))
				{
					Setters = {
                    new Setter {Property = Label.TextColorProperty, Value = GlobalAppStyles.ActionTxt},
						new Setter {Property = Label.FontSizeProperty, Value = 15},
                        new Setter { Property = Label.MarginProperty, Value = new Thickness(0, 10, 0, 1)}
                }
				};
				// Same as FormSubTitle apart from 10 units of top margin.
				ReturnStyles.Add("FormSubTitle2", objStyleFormSubTitle2);

				Style objStyleFormItemWrapper = new Style(typeof(StackLayout))
				{
					Setters = {
                        new Setter { Property = StackLayout.BackgroundColorProperty, Value =  GlobalAppStyles.ActionBack},
                        new Setter { Property = StackLayout.OrientationProperty, Value = Xamarin.Forms.StackOrientation.Vertical},
						new Setter { Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
						new Setter { Property = StackLayout.PaddingProperty, Value = new Thickness(0, 0, 0, 0)},
                        new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(0, 0, 0, 0)},
						new Setter { Property = StackLayout.SpacingProperty, Value = 0},
                }
				};
				// Vertical, action-coloured wrapper with no padding, margin or spacing between its
				// children.
				ReturnStyles.Add("FormItemWrapper", objStyleFormItemWrapper);

				Style objStyleFeedbackType = new Style(typeof(Label))
				{
					Setters = {
						new Setter {Property = Label.TextColorProperty, Value = SandDark},
						new Setter {Property = Label.FontSizeProperty, Value = 12},
                        new Setter {Property = Label.MarginProperty, Value = labelMargins},
                        new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand}
                }
				};
				// Its margin is a copy of labelMargins as set for the platform, for example (10,
				// 8, 10, 8) on Android.
				ReturnStyles.Add("FeedbackType", objStyleFeedbackType);

				Style objStyleFeedbackBox = new Style(typeof(Entry))
				{
					Setters = {
                        new Setter { Property = Entry.BackgroundColorProperty, Value =  GlobalAppStyles.ActionBack},
                        new Setter { Property = Entry.TextColorProperty, Value =  GlobalAppStyles.ActionTxt},
                        new Setter { Property = Entry.PlaceholderColorProperty, Value =  GlobalAppStyles.SandDark},
						new Setter { Property = Entry.FontSizeProperty, Value = 12},
						new Setter { Property = Entry.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
						new Setter { Property = Entry.VerticalOptionsProperty, Value = LayoutOptions.Center},
						new Setter { Property = Entry.MarginProperty, Value = entryMargins}
                }
				};
				// Its margin is a copy of entryMargins, for example (10, 7, 10, 7) on iOS or (0,
				// 7, 0, 0) on UWP.
				ReturnStyles.Add("FeedbackBox", objStyleFeedbackBox);

				// Entry.BackgroundColorProperty, HorizontalOptionsProperty and MarginProperty are
				// inherited static fields declared on shared base classes, so these setters apply
				// to an Editor as well.
				Style objStyleFeedbackEditor = new Style(typeof(Editor))
				{
					Setters = {
                        new Setter { Property = Entry.BackgroundColorProperty, Value =  GlobalAppStyles.ActionBack},
                        new Setter { Property = Editor.TextColorProperty, Value =  GlobalAppStyles.ActionTxt},
                        new Setter { Property = Editor.PlaceholderColorProperty, Value =  GlobalAppStyles.SandDark},
						new Setter { Property = Editor.FontSizeProperty, Value = 12},
                        new Setter { Property = Entry.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = Entry.MarginProperty, Value = editorMargins}
                    }
				};
				// Multi-line counterpart of FeedbackBox, using editorMargins as set for the
				// platform.
				ReturnStyles.Add("FeedbackEditor", objStyleFeedbackEditor);

				Style objStyleFormButton = new Style(typeof(Button))
				{
					Setters = {
                    new Setter { Property = Button.BackgroundColorProperty, Value =  GlobalAppStyles.Aubergine},
                        new Setter { Property = Button.TextColorProperty, Value =  GlobalAppStyles.White},
						new Setter { Property = Button.HorizontalOptionsProperty, Value = LayoutOptions.Center},
						new Setter { Property = Button.VerticalOptionsProperty, Value = LayoutOptions.Center},
						new Setter { Property = Button.MarginProperty, Value = new Thickness(0, 10, 0, 0)},
						new Setter { Property = Button.PaddingProperty, Value = new Thickness(10, 5, 10, 5)}
                }
				};
				// Aubergine background with White text, which turns into sand with black text in
				// high contrast.
				ReturnStyles.Add("FormButton", objStyleFormButton);

				Style objStyleDocumentView = new Style(typeof(StackLayout))
				{
					Setters = {
                        new Setter{Property=StackLayout.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter{Property=StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter{Property=StackLayout.PaddingProperty, Value = new Thickness(0, 0, 0, 0)},
                        new Setter{Property=StackLayout.MarginProperty, Value = new Thickness(0, 0, 0, 0)}
                }
				};
				// Container with no padding or margin that fills all available space.
				ReturnStyles.Add("DocumentView", objStyleDocumentView);

                Style objStyleDocumentScrollView = new Style(typeof(ScrollView))
				{
					Setters = {
                        new Setter{Property=ScrollView.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter{Property=ScrollView.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter{Property=ScrollView.PaddingProperty, Value = scrollPadding}
                }
				};
				// Padding comes from scrollPadding, which is (10, 1, 0, 0) on UWP and (0, 1, 10,
				// 0) elsewhere.
				ReturnStyles.Add("DocumentScrollView", objStyleDocumentScrollView);

				Style objStyleDocListChapterWrapper = new Style(typeof(StackLayout))
				{
					Setters = {
                        new Setter{Property=StackLayout.BackgroundColorProperty, Value = GlobalAppStyles.Sand1}
                }
				};
				// Uses Sand1, which under high contrast is darker than Sand.
				ReturnStyles.Add("DocListChapterWrapper", objStyleDocListChapterWrapper);

				Style objStyleDocListChapter = new Style(typeof(Label))
				{
					Setters = {
                        new Setter{Property=Label.TextColorProperty, Value = GlobalAppStyles.Aubergine},
                        new Setter{Property=Label.FontAttributesProperty, Value = FontAttributes.Bold},
                        new Setter{Property=Label.MarginProperty, Value = new Thickness(0, 0, 0, 0)},
                        new Setter{Property=Label.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand}
                }
				};
				// Bold aubergine chapter label.
				ReturnStyles.Add("DocListChapter", objStyleDocListChapter);

				Style objStyleDocListItem = new Style(typeof(Label))
				{
					Setters = {
                        new Setter{Property=Label.TextColorProperty, Value = GlobalAppStyles.Aubergine},
                        new Setter{Property=Label.FontSizeProperty, Value = 10},
                        new Setter{Property=Label.MarginProperty, Value = new Thickness(0, 0, 0, 0)},
                        new Setter{Property=Label.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand}
                }
				};
				// Aubergine item label at size 10.
				ReturnStyles.Add("DocListItem", objStyleDocListItem);

				Style objStyleDocListSelected = new Style(typeof(Label))
				{
					Setters = {
                        new Setter{Property=Label.TextColorProperty, Value = GlobalAppStyles.Turquoise},
                        new Setter{Property=Label.FontSizeProperty, Value = 10},
                        new Setter{Property=Label.FontAttributesProperty, Value = FontAttributes.Bold},
                        new Setter{Property=Label.MarginProperty, Value = new Thickness(0, 0, 0, 0)},
                        new Setter{Property=Label.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand}
                }
				};
				// Same size as DocListItem but bold and turquoise, marking the selected entry.
				ReturnStyles.Add("DocListSelected", objStyleDocListSelected);

				Style objStyleDocListButton = new Style(typeof(Button))
				{
					Setters = {
                        new Setter{Property=Button.BackgroundColorProperty, Value = GlobalAppStyles.Sand},
                        new Setter{Property=Button.TextColorProperty, Value = GlobalAppStyles.Aubergine},
                        new Setter{Property=Button.WidthRequestProperty, Value = 40},
                        new Setter{Property=Button.HeightRequestProperty, Value = 40},
                        new Setter{Property=Button.FontAttributesProperty, Value = FontAttributes.Bold},
                        new Setter{Property=Button.MarginProperty, Value = new Thickness(0, 0, 0, 0)},
                        new Setter{Property=Button.VerticalOptionsProperty, Value = LayoutOptions.Center},
                        new Setter{Property=Button.TextProperty, Value = TextAlignment.Center}
                }
				};
				// Square 40 by 40 button in Sand with Aubergine text, both of which swap under
				// high contrast.
				ReturnStyles.Add("DocListButton", objStyleDocListButton);

				Style objStylePopupMenu = new Style(typeof(ContentView))
				{
					Setters = {
                        new Setter { Property = ContentView.BackgroundColorProperty, Value =  GlobalAppStyles.Aubergine2},
						new Setter { Property = ContentView.PaddingProperty, Value = new Thickness(1, 1, 1, 1)},
						new Setter { Property = ContentView.MarginProperty, Value = new Thickness(1, 1, 1, 1)},
						new Setter {Property = ContentView.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand},
						new Setter {Property = ContentView.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand}
                }
				};
				// Centred popup frame with 1 unit of padding and margin on every side, in the
				// fixed Aubergine2.
				ReturnStyles.Add("PopupMenu", objStylePopupMenu);

				Style objStylePopupMenuList = new Style(typeof(StackLayout))
				{
					Setters = {
                        new Setter{Property=StackLayout.BackgroundColorProperty, Value = GlobalAppStyles.Aubergine2},
                        new Setter{Property=StackLayout.PaddingProperty, Value = 0},
						new Setter{Property=StackLayout.MarginProperty, Value = 0},
						new Setter{Property=StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand},
						new Setter{Property=StackLayout.VerticalOptionsProperty, Value = LayoutOptions.Start}
                }
				};
				// Fixed aubergine list inside the popup, aligned to the top and start.
				ReturnStyles.Add("PopupMenuList", objStylePopupMenuList);

				Style objStylePopupMenuTitleWrapper = new Style(typeof(StackLayout))
				{
					Setters = {
                        new Setter{Property=StackLayout.BackgroundColorProperty, Value = GlobalAppStyles.AubergineDarkStatic},
                        new Setter{Property=StackLayout.PaddingProperty, Value = new Thickness(0, 0, 0, 0)},
						new Setter{Property=StackLayout.MarginProperty, Value = new Thickness(0, 0, 0, 0)}
                }
				};
				// Fixed dark aubergine band behind the popup title.
				ReturnStyles.Add("PopupMenuTitleWrapper", objStylePopupMenuTitleWrapper);

				Style objStylePopupMenuTitle = new Style(typeof(Label))
				{
					Setters = {
                        new Setter {Property = Label.BackgroundColorProperty, Value = GlobalAppStyles.AubergineDarkStatic},
                        new Setter {Property = Label.TextColorProperty, Value = GlobalAppStyles.White2},
                        new Setter { Property = Label.MarginProperty, Value = new Thickness(20, 1, 20, 1)},
                        new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand}
                    }
				};
				// White2 title text with 20 units of side margin, on the same dark background as
				// its wrapper.
				ReturnStyles.Add("PopupMenuTitle", objStylePopupMenuTitle);

				Style objStylePopupMenuItem = new Style(typeof(Label))
				{
					Setters = {
						new Setter {Property = Label.BackgroundColorProperty, Value = GlobalAppStyles.Aubergine2},
						new Setter {Property = Label.TextColorProperty, Value = GlobalAppStyles.White2},
						new Setter {Property = Label.FontSizeProperty, Value = 12},
						new Setter {Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand},
						new Setter {Property = Label.MarginProperty, Value = new Thickness(10, 1, 10, 1)}
					}
				};
				// Popup entries at size 12 with 10 units of side margin.
				ReturnStyles.Add("PopupMenuItem", objStylePopupMenuItem);

				Style objStylePopupMenuLink = new Style(typeof(Button))
				{
					Setters = {
                        new Setter {Property = Button.BackgroundColorProperty, Value = GlobalAppStyles.Aubergine2},
						new Setter {Property = Button.TextColorProperty, Value = GlobalAppStyles.White2},
						new Setter {Property = Button.HorizontalOptionsProperty, Value = LayoutOptions.Center},
						new Setter {Property = Button.MarginProperty, Value = new Thickness(1, 1, 1, 1)}
                    }
				};
				// Fixed colour link button in popups.
				ReturnStyles.Add("PopupMenuLink", objStylePopupMenuLink);

				Style objStylePopupMenuLinkList = new Style(typeof(StackLayout))
				{
					Setters = {
						new Setter {Property = StackLayout.BackgroundColorProperty, Value = GlobalAppStyles.Aubergine2},
						new Setter {Property = StackLayout.PaddingProperty, Value = new Thickness(1, 1, 1, 1)},
						new Setter {Property = StackLayout.MarginProperty, Value = 0},
						new Setter {Property = StackLayout.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand},
						new Setter {Property = StackLayout.VerticalOptionsProperty, Value = LayoutOptions.Start}
					}
				};
				// Centred stack that holds the popup link buttons.
				ReturnStyles.Add("PopupMenuLinkList", objStylePopupMenuLinkList);

				Style objStylePopupMenuProgressBarBack = new Style(typeof(AbsoluteLayout))
				{
					Setters = {
                    new Setter { Property = AbsoluteLayout.BackgroundColorProperty, Value = GlobalAppStyles.WhiteStatic},
                        new Setter { Property = AbsoluteLayout.PaddingProperty, Value = 0},
                        new Setter { Property = AbsoluteLayout.MarginProperty, Value = new Thickness(10, 0, 10, 0)},
                        new Setter { Property = AbsoluteLayout.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = AbsoluteLayout.VerticalOptionsProperty, Value = LayoutOptions.Center},
                        new Setter { Property = Xamarin.Forms.AbsoluteLayout.HeightRequestProperty, Value = 14}
                }
				};
				// Fixed white track 14 units high with 10 units of side margin.
				ReturnStyles.Add("PopupMenuProgressBarBack", objStylePopupMenuProgressBarBack);

				Style objStylePopupEditor = new Style(typeof(Editor))
				{
					Setters = {
						new Setter { Property = Editor.BackgroundColorProperty, Value = GlobalAppStyles.AubergineDarkStatic},
						new Setter { Property = Editor.TextColorProperty, Value = GlobalAppStyles.WhiteStatic},
						new Setter { Property = Editor.FontSizeProperty, Value = 11},
						new Setter { Property = Editor.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
						new Setter { Property = Entry.MinimumWidthRequestProperty, Value = 150},
						new Setter { Property = Entry.MarginProperty, Value = new Thickness(10, 0, 10, 0)}
                    }

				};
				// Entry.MinimumWidthRequestProperty and Entry.MarginProperty are inherited
				// base-class fields, so they apply to this Editor.
				ReturnStyles.Add("PopupEditor", objStylePopupEditor);

				Style objStyleHamburgerMenu = new Style(typeof(ContentView))
				{
					Setters = {
                        new Setter { Property = ContentView.BackgroundColorProperty, Value = GlobalAppStyles.AubergineDarkStatic},
						new Setter { Property = ContentView.PaddingProperty, Value = new Thickness(10, 1, 10, 1)},
						new Setter { Property = ContentView.MarginProperty, Value = new Thickness(1, 1, 1, 1)},
						new Setter {Property = ContentView.VerticalOptionsProperty, Value = LayoutOptions.Start}
                }
				};
				// Fixed dark aubergine menu container anchored to the top.
				ReturnStyles.Add("HamburgerMenu", objStyleHamburgerMenu);

				// Uses Layout base-class properties, which an AbsoluteLayout inherits, so these
				// setters apply to it.
				Style objStyleHamburgerMenuList = new Style(typeof(AbsoluteLayout))
				{
					Setters = {
                    new Setter {Property = Xamarin.Forms.Layout.PaddingProperty, Value = 0},
						new Setter {Property = Xamarin.Forms.Layout.MarginProperty, Value = 0},
						new Setter {Property = Xamarin.Forms.Layout.HorizontalOptionsProperty, Value = LayoutOptions.Start},
						new Setter {Property = Xamarin.Forms.Layout.VerticalOptionsProperty, Value = LayoutOptions.Start}
					}
				};
				// No padding or margin, anchored top-start.
				ReturnStyles.Add("HamburgerMenuList", objStyleHamburgerMenuList);

				Style objStyleHamburgerMenuItemWrapper = new Style(typeof(StackLayout))
				{
					Setters = {
                        new Setter { Property = StackLayout.BackgroundColorProperty, Value = GlobalAppStyles.AubergineDarkStatic},
                        new Setter {Property = StackLayout.MarginProperty, Value = new Thickness(0, 0, 0, 0)},
						new Setter {Property = StackLayout.VerticalOptionsProperty, Value = LayoutOptions.Start}
					}
				};
				// Dark aubergine row with no margin, anchored to the top.
				ReturnStyles.Add("HamburgerMenuItemWrapper", objStyleHamburgerMenuItemWrapper);

				Style objStyleHamburgerMenuItem = new Style(typeof(Label))
				{
					Setters = {
                        new Setter {Property = Label.BackgroundColorProperty, Value = GlobalAppStyles.AubergineDarkStatic},
						new Setter {Property = Label.TextColorProperty, Value = GlobalAppStyles.White2},
						new Setter {Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Start},
						new Setter {Property = Label.MarginProperty, Value = 0}
					}
				};
				// White2 menu text on the fixed dark background.
				ReturnStyles.Add("HamburgerMenuItem", objStyleHamburgerMenuItem);
			}
			catch (Exception ex)
			{
				// After logging, the method still returns ReturnStyles, which then holds only the
				// styles added before the failure.
				ManageErrors.LogError(7, "GlobalAppStyles - Problem adding one more more of the styles", ex, typeof(GlobalAppStyles).Name, "AddStyles");
			}

			//return the styles so they can be added to the app
			return ReturnStyles;
		}
	}
}
