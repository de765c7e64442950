using System;
using System.Collections.Generic;
using DataNirvana.DomainModel.Document;
using FormsPopup;
using GarveVia.Code;
using GarveVia.Layout;
using Xamarin.Forms;

namespace GarveVia
{
    public static class PopupMenuBuilder
    {
        /// <summary>
        /// Sets the popup context menu on the mobile platform
        /// </summary>
        public static void InitialisePopupMenu()
        {
            // Placeholder popup with an empty body at the top-left corner; the builder methods
            // below replace Body before the popup is shown.
            AppHelper.MenuPopUp = new Popup
            {
                Body = new StackLayout(),
                XPositionRequest = 0, // Top left
                YPositionRequest = 0,
                ContentWidthRequest = 1,
                ContentHeightRequest = 1
            };
        }

        /// <summary>
        /// Build up the context menu
        /// </summary>
        public static void BuildContextMenu()
        {
            // Any failure is logged and swallowed, so the popup keeps whatever Body it had before.
            try
            {
                // Menu items start below this header offset; iOS uses a larger value to clear the
                // notch.
                AppHelper.HeaderHeight = 42;
                if (Device.RuntimePlatform == "iOS")
                {
                    // Add extra height for the notch
                    AppHelper.HeaderHeight = 62;
                }

                double accumulateVertical = 0;
                double optionHeight = 30;
                int horizontalPadding = 10;
                int verticalPadding = 5;

                // Screen width divided by the golden ratio, then clamped to 200 (250 when the font
                // weight setting is 2) and 400. A 360-wide screen gives round(222.5) = 222.
                int menuWidth = (int)Math.Round(AppHelper.ScreenWidth / 1.618);

                int menuMinWidth = 200;
                if (ManageSettings.GetSettingValue(SharedCodeHelpers.SettingRefs.FontWeightID).SettingValue == 2)
                {
                    menuMinWidth = 250; // Hardcoded at the moment.
                }
                if (menuWidth < menuMinWidth)
                {
                    menuWidth = menuMinWidth;
                }
                if (menuWidth > 400) // Make sure the menu doesn't get too wide
                {
                    menuWidth = 400;
                }

                // Create layout and background for the context menu
                AbsoluteLayout menuContent = new AbsoluteLayout
                {
                    Style = GlobalAppStyles.AllStyles["HamburgerMenuList"]                    
                };

                // Added first so it sits lowest in z-order; later items are drawn above it and
                // take their own taps, while taps outside the items reach the box and hide the
                // menu.
                menuContent.Children.Add(CreateBackgroundBox()); // Make sure the background is the first child so clicks over the menu area are not sent to it.

                // Add the context menu buttons - for the current category.
                foreach (var contextMenuView in AppHelper.ContextMenuViews) // Load up the content area
                {
                    if (contextMenuView.ShowInContextMenu)
                    {
                        View view = GetView(contextMenuView.Title, contextMenuView.Description, contextMenuView.Navigation, "HamburgerMenuItem", menuWidth, (int)optionHeight, horizontalPadding, verticalPadding);
                        // Post-increment stacks items downward: with header 42 and height 30, the
                        // first item is at 42, the second at 72, the third at 102. The same
                        // counter carries on through the additional items and the iOS padding box.
                        view.TranslationY = AppHelper.HeaderHeight + accumulateVertical++ * optionHeight;
                        menuContent.Children.Add(view);                        
                    }
                }

                // Add the extra items
                foreach (var contextMenuView in AppHelper.AdditionalMenuViews)
                {
                    if (contextMenuView.ShowInContextMenu)
                    {
                        View view = GetView(contextMenuView.Title, contextMenuView.Description, contextMenuView.Navigation, "HamburgerMenuItem", menuWidth, (int)optionHeight, horizontalPadding, verticalPadding);
                        view.TranslationY = AppHelper.HeaderHeight + accumulateVertical++ * optionHeight;
                        menuContent.Children.Add(view);
                    }
                }

                // Add a 40 pixel menu item grey with no text, at the end of the menu (if on a native device)
                // This is to give the menu some breathing space on iOS
                if (Device.RuntimePlatform == "iOS")
                {
                    // Inserted at Count - 2 rather than appended, so the padding box sits before
                    // the last two children instead of at the end; with fewer than two children
                    // this index would be invalid.
                    menuContent.Children.Insert(menuContent.Children.Count - 2, new BoxView // Remember -2 because there's that background blank item at the start.
                    {
                        TranslationX = 0,
                        TranslationY = AppHelper.HeaderHeight + accumulateVertical++ * optionHeight,
                        HeightRequest = 40,
                        WidthRequest = menuWidth,
                        BackgroundColor = GlobalAppStyles.AubergineDarkStatic
                    });
                }

                AppHelper.MenuPopUp.Body = menuContent;
            }
            catch (Exception e)
            {
                ManageErrors.LogError(LogItemCategory.AppErrorSevere, "Problem building the context menu", e, typeof(PopupMenuBuilder).Name, "BuildContextMenu");
            }
        }

        /// <summary>
        /// Given some text return a view with the text and a tap gesture that will take the user to a new page
        /// </summary>        
        public static View GetView(string text, string alternativeText, string navigation, string styleName, int width, int height, int paddingX, int paddingY)            
        {            
            StackLayout menuItemWrapper = new StackLayout
            {
                Style = GlobalAppStyles.AllStyles[styleName + "Wrapper"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(paddingX, paddingY, paddingX, paddingY),
                WidthRequest = (width - (paddingX * 2)),
                HeightRequest = height,
                Opacity = 1
            };

            // The description is shown when present, but navigation always uses the title text.
            string displayText = string.IsNullOrEmpty(alternativeText) ? text : alternativeText;
            Label label = new Label
            {
                Style = GlobalAppStyles.AllStyles[styleName],
                Text = displayText,
                WidthRequest = width
            };

            TapGestureRecognizer onTap = new TapGestureRecognizer();
            onTap.Tapped += (s, e) =>
            {
                AppHelper.GoToPage(text, navigation);
            };
            menuItemWrapper.GestureRecognizers.Add(onTap);
            menuItemWrapper.Children.Add(label);

            return menuItemWrapper;
        }

        /// <summary>
        /// This builds a generic OK / Cancel menu - making sure the OK button is wired up to the given code.
        /// This allows the button click code to be parameterised and a single menu design to be used.
        /// </summary>        
        public static void BuildGenericOKCancelMenu(string title, FormattedString desc1, FormattedString desc2, Action okMethod)
        {
            try
            {
                // Build the linkList wrapper
                StackLayout popupMenu = CreateStackLayoutWrapper(true);

                PopupMenuStackLayoutTemplate(popupMenu, title);

                Label label = new Label
                {
                    Style = GlobalAppStyles.AllStyles["PopupMenuItem"],
                    FormattedText = desc1,
                    WidthRequest = CalcPopupWidth(),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                popupMenu.Children.Add(label);

                // The second description line is added only when it has at least one span; null is
                // allowed.
                if (desc2 != null && desc2.Spans != null && desc2.Spans.Count > 0)
                {
                    Label label2 = new Label
                    {
                        Style = GlobalAppStyles.AllStyles["PopupMenuItem"],
                        FormattedText = desc2,
                        WidthRequest = CalcPopupWidth(),
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };
                    popupMenu.Children.Add(label2);
                }

                StackLayout linkWrapper = new StackLayout
                {
                    Style = GlobalAppStyles.AllStyles["PopupMenuLinkList"],
                    Orientation = StackOrientation.Horizontal
                };

                linkWrapper.Children.Add(CreateButton(DataNirvana.AppHelper.Lang.Popup_OK, ButtonWidth, ButtonClassName, false, okMethod));
                // Cancel hides the menu with no action. OK does not hide it, so okMethod must
                // close or replace the popup itself.
                linkWrapper.Children.Add(CreateButton(DataNirvana.AppHelper.Lang.Popup_Cancel, ButtonWidth, ButtonClassName, true, null));

                popupMenu.Children.Add(linkWrapper);

                // Build up the absolute layout wrapper
                AbsoluteLayout popupAbsLayout = CreateAbsoluteLayoutWrapper(true, popupMenu);

                // Create the final popup
                AppHelper.MenuPopUp.Body = popupAbsLayout;
            }
            catch (Exception e)
            {
                ManageErrors.LogError(LogItemCategory.AppErrorSevere, "Problem building the generic OK cancel menu", e, typeof(PopupMenuBuilder).Name, "BuildGenericOKCancelMenu");
            }
        }
        
        /// <summary>
        /// This builds a generic OK menu showing the given title and content text.
        /// The OK button just hides the menu.
        /// </summary>
        public static void BuildGenericOKMenu(string titleText, string contentText)
        {
            try
            {
                // Build the stack wrapper for the popup menu
                StackLayout popupMenu = CreateStackLayoutWrapper(true);
            
                // Build the menu title
                PopupMenuStackLayoutTemplate(popupMenu, titleText);
            
                // Build the menu 
                Label label = new Label { Style = GlobalAppStyles.AllStyles["PopupMenuItem"], Text = contentText };
                popupMenu.Children.Add(label);
            
                // Build the linkList wrapper
                StackLayout linkWrapper = new StackLayout
                {
                    Style = GlobalAppStyles.AllStyles["PopupMenuLinkList"],
                    Orientation = StackOrientation.Horizontal
                };
            
                linkWrapper.Children.Add(CreateButton(DataNirvana.AppHelper.Lang.Popup_OK, ButtonWidth, ButtonClassName, true, null));
                popupMenu.Children.Add(linkWrapper);
            
                // Build up the absolute layout wrapper
                AbsoluteLayout popupAbsLayout = CreateAbsoluteLayoutWrapper(true, popupMenu);
            
                // Create the final popup
                AppHelper.MenuPopUp.Body = popupAbsLayout;
            }
            catch (Exception e)
            {
                ManageErrors.LogError(LogItemCategory.AppErrorSevere, "Problem building the generic OK menu", e, typeof(PopupMenuBuilder).Name, "BuildGenericOKMenu");
            }
        }

        /// <summary>
        /// This builds the text and buttons for the download menu
        /// </summary>        
        public static void BuildDownloadMenu(string downloadText, int webDocVersionID)
        {
            try
            {                
                // Build the linkList wrapper
                StackLayout popupMenu = CreateStackLayoutWrapper(true);
                
                // Template the Layout wrapper
                PopupMenuStackLayoutTemplate(popupMenu, DataNirvana.AppHelper.Lang.Popup_Download_Progress1);

                // Build text to show
                Label downloadLabel = new Label
                {
                    Style = GlobalAppStyles.AllStyles["PopupMenuItem"],
                    Text = downloadText
                };
                popupMenu.Children.Add(downloadLabel);

                AbsoluteLayout progressBarWrapper = new AbsoluteLayout
                {
                    Style = GlobalAppStyles.AllStyles["PopupMenuProgressBarBack"]
                };

                // Build progress bar front box        
                PopupProgressBarFront = new BoxView
                {
                    BackgroundColor = GlobalAppStyles.AubergineMedium,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = 0,
                    WidthRequest = 1,
                    HeightRequest = 14
                };
                // The front bar is proportionally centred and starts 1 wide; the progress handler
                // widens it through WidthRequest.
                progressBarWrapper.Children.Add(PopupProgressBarFront, new Rectangle(0.5, 0.5, 1, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

                // Build progress bar percentage label         
                PopupLabelDownloadPercent = new Label
                {
                    FontSize = 10,
                    TextColor = GlobalAppStyles.Black2,
                    IsVisible = false,
                    Text = "0%",
                    ClassId = webDocVersionID.ToString()
                };
                progressBarWrapper.Children.Add(PopupLabelDownloadPercent, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);

                popupMenu.Children.Add(progressBarWrapper);

                // Build the linkList wrapper
                StackLayout linkWrapper = new StackLayout
                {
                    Style = GlobalAppStyles.AllStyles["PopupMenuLinkList"],
                    Orientation = StackOrientation.Horizontal
                };
            
                // OK hides the popup and clears the download flag by passing false, so later
                // progress reports stop driving this bar.
                linkWrapper.Children.Add(CreateButton(DataNirvana.AppHelper.Lang.Popup_OK, ButtonWidth, ButtonClassName, SetPopupMenuContextDownloadState, true));
                
                popupMenu.Children.Add(linkWrapper);
                
                // Build up the absolute layout wrapper
                AbsoluteLayout popupAbsLayout = CreateAbsoluteLayoutWrapper(true, popupMenu);
                
                // Create the final popup
                AppHelper.MenuPopUp.Body = popupAbsLayout;

                // Set last, after the body is in place, so the progress handler only acts once the
                // bar and label exist.
                PopupMenuContextIsDownload = true;
            }
            catch (Exception e)
            {
                ManageErrors.LogError(LogItemCategory.AppErrorPart, "Problem building download menu 3", e, typeof(PopupMenuBuilder).Name, "BuildDownloadMenu3");
            }
        }

        /// <summary>
        /// This builds a generic list menu - tapping an item passes its key to the given code.
        /// The cancel button hides the menu and calls the given cancel code.
        /// </summary>
        public static void BuildGenericListMenu(string title, Dictionary<string, string> contentList, Action<string> onListItemClicked, Action<bool> onItemCanceled)
        {
            try
            {
                // Build the stack wrapper for the popup menu
                StackLayout popupMenu = CreateStackLayoutWrapper(true);

                PopupMenuStackLayoutTemplate(popupMenu, title);

                if (contentList != null)
                {
                    // A list item tap passes its key but does not hide the menu; the handler must
                    // close it if needed.
                    foreach (string key in contentList.Keys)
                    {
                        // Build the menu content item and the tap event
                        Label label = new Label { Style = GlobalAppStyles.AllStyles["PopupMenuItem"], Text = contentList[key] };
                        TapGestureRecognizer onTap = new TapGestureRecognizer();
                        onTap.Tapped += (s, e) =>
                        {
                            onListItemClicked?.Invoke(key);
                        };
                        label.GestureRecognizers.Add(onTap);
                        popupMenu.Children.Add(label);
                    }
                }

                StackLayout linkWrapper = new StackLayout
                {
                    Style = GlobalAppStyles.AllStyles["PopupMenuLinkList"],
                    Orientation = StackOrientation.Horizontal
                };
                
                // Cancel hides the menu and passes false to onItemCanceled.
                linkWrapper.Children.Add(CreateButton(DataNirvana.AppHelper.Lang.Popup_Cancel, ButtonWidth, ButtonClassName, onItemCanceled, true));
                popupMenu.Children.Add(linkWrapper);
                
                // Build up the absolute layout wrapper
                AbsoluteLayout popupAbsLayout = CreateAbsoluteLayoutWrapper(true, popupMenu);
                
                // Create the final popup
                AppHelper.MenuPopUp.Body = popupAbsLayout;
            }
            catch (Exception e)
            {
                ManageErrors.LogError(LogItemCategory.AppErrorSevere, "Problem building the generic list menu", e, typeof(PopupMenuBuilder).Name, "BuildGenericListMenu");
            }
        }

        /// <summary>
        /// Add title to the stack popup menu content, with a built in horizontal line, for reuse.
        /// </summary>
        private static void PopupMenuStackLayoutTemplate(StackLayout menuContent, string titleText)
        {
            // Logs and returns without adding a title when the layout is null.
            if (menuContent == null)
            {
                ManageErrors.LogError(LogItemCategory.AppErrorSevere, "PopupMenuStackLayoutTemplate - the given StackLayout was null.", null, typeof(PopupMenuBuilder).Name, "PopupMenuStackLayoutTemplate");
                return;
            }

            menuContent.Style = GlobalAppStyles.AllStyles["PopupMenuList"];
            menuContent.VerticalOptions = LayoutOptions.StartAndExpand;
            menuContent.HorizontalOptions = LayoutOptions.StartAndExpand;
            // Every templated popup gets the same clamped width from CalcPopupWidth.
            menuContent.WidthRequest = CalcPopupWidth();

            // Build the menu title
            Label titleLabel = new Label { Style = GlobalAppStyles.AllStyles["PopupMenuTitle"], Text = titleText };
            StackLayout wrapperTitle = new StackLayout { Style = GlobalAppStyles.AllStyles["PopupMenuTitleWrapper"] };
            wrapperTitle.Children.Add(titleLabel);
            wrapperTitle.Children.Add(new BoxView { Style = GlobalAppStyles.AllStyles["HorizontalLine2"] });
            menuContent.Children.Add(wrapperTitle);                    
        }

        /// <summary>
        /// Build the menu to enable the user to add or edit a bookmark. The value can be pre-populated if you want.
        /// </summary>        
        public static void BuildBookmarkAddOrEditMenu(string editorContent)
        {
            try
            {
                // Build the stack wrapper for the popup menu
                StackLayout popupMenu = CreateStackLayoutWrapper(false);
                
                // Template the Layout wrapper
                PopupMenuStackLayoutTemplate(popupMenu, DataNirvana.AppHelper.Lang.Popup_Bookmark_Add1);
                
                // Build the menu content text
                popupMenu.Children.Add(new Label { Style = GlobalAppStyles.AllStyles["PopupMenuItem"], Text = DataNirvana.AppHelper.Lang.Popup_Bookmark_Add2, Margin = new Thickness(10, 8, 10, 8) }); // Placement line horizontal moves 10 top and bottom too
                
                // Build the editor
                if (editorContent == null)
                {
                    // Null is turned into an empty editor.
                    editorContent = "";
                }
                EditorExtended BookmarkEditor = new EditorExtended
                {
                    Style = GlobalAppStyles.AllStyles["PopupEditor"],
                    HeightRequest = 150,
                    Text = editorContent
                };
                popupMenu.Children.Add(BookmarkEditor);


                // Build as separate editor control so we can wireup focus event.
                BoxView editorUnderline = new BoxView { Style = GlobalAppStyles.AllStyles["FormLine"], Margin = new Thickness(10, 0, 10, 3) };
                popupMenu.Children.Add(editorUnderline);

                BookmarkEditor.Focused += (s, e) => // Make line colour change to signify its active
                {
                    editorUnderline.BackgroundColor = GlobalAppStyles.Turquoise;
                };

                BookmarkEditor.Unfocused += (s, e) =>
                {
                    editorUnderline.BackgroundColor = GlobalAppStyles.SandDark;
                };

                StackLayout linkWrapper = new StackLayout
                {
                    Style = GlobalAppStyles.AllStyles["PopupMenuLinkList"],
                    Orientation = StackOrientation.Horizontal
                };

                // OK saves the bookmark but does not hide the popup, so ManageBookmarks has to
                // close or replace it.
                Button okButton = CreateButton(DataNirvana.AppHelper.Lang.Popup_OK, ButtonWidth, ButtonClassName, false, null);
                linkWrapper.Children.Add(okButton);
                okButton.Clicked += (s, e) =>
                {
                    GarveVia.Code.ManageBookmarks.AddOrEditBookmarkWrapper(AppHelper.CurrentWebDocVersionID, AppHelper.CurrentWebDocContentID, BookmarkEditor.Text);
                };
                linkWrapper.Children.Add(CreateButton(DataNirvana.AppHelper.Lang.Popup_Cancel, ButtonWidth, ButtonClassName, true, null));

                popupMenu.Children.Add(linkWrapper);
                
                // Build up the absolute layout wrapper
                AbsoluteLayout popupAbsLayout = CreateAbsoluteLayoutWrapper(false, popupMenu);
                
                // Create the final popup
                AppHelper.MenuPopUp.Body = popupAbsLayout;
            }
            catch (Exception e)
            {
                ManageErrors.LogError(LogItemCategory.AppErrorPart, "Problem building the add or edit bookmark popup.", e, typeof(PopupMenuBuilder).Name, "BuildBookmarkAddOrEditMenu");
            }
        }

        /// <summary>
        /// Build the 'are you sure you want to delete this bookmark' popup
        /// </summary>        
        public static void BuildBookmarkDeleteConfirmation()
        {
            try
            {
                FormattedString desc = new FormattedString();
                desc.Spans.Add(new Span { Text = DataNirvana.AppHelper.Lang.Question_Start + DataNirvana.AppHelper.Lang.Popup_Bookmark_Delete2 + DataNirvana.AppHelper.Lang.Question_End });

                // The delete confirmation reuses the OK/Cancel menu with no second line; OK runs
                // the delete without hiding the popup.
                BuildGenericOKCancelMenu(DataNirvana.AppHelper.Lang.Popup_Bookmark_Delete1, desc, null, ManageBookmarks.DeleteBookmarkWrapper);
            }
            catch (Exception e)
            {
                ManageErrors.LogError(LogItemCategory.AppErrorSevere, "Problem building the Delete bookmark popup confirmation", e, typeof(PopupMenuBuilder).Name, "BuildBookmarkDeleteConfirmation");
            }
        }

        /// <summary>
        /// Popup instantiation.
        /// </summary>
        public static Popup PopupInstantiate(StackLayout popupContent, double yPositionRatio) 
        {
            // Any negative ratio means "not given" and falls back to the vertical centre.
            if (yPositionRatio < 0)
            {
                yPositionRatio = 0.5;
            }
            
            // Set popup content and wide ratio.
            double menuRatio = PopupRatio; // Use a default        
            double popupWidth = CalcPopupWidth(); // Now calculate the width of the button and make sure we don't go below a certain size or way above it
            if (popupWidth > 0)
            {
                // Width is given as a fraction of the screen; a clamped 500 on a 1000-wide screen
                // gives 0.5.
                menuRatio = popupWidth / AppHelper.ScreenWidth; 
            }

            Popup popup = new Popup
            {                
                XPositionRequest = 0.5, // Centred horizontally
                YPositionRequest = yPositionRatio,
                ContentHeightRequest = PopupRatio,
                ContentWidthRequest = menuRatio
            };

            popup.Body = new ContentView { Style = GlobalAppStyles.AllStyles["PopupMenu"], Content = popupContent };

            return popup;
        }

        /// <summary>
        /// This wires up the progress reporter to the popup menu in content view pages
        /// </summary>
        public static void WireupProgressReporter()
        {
            // Subscribes a new handler on each call, so calling this more than once makes every
            // progress report update and complete the download twice.
            AppHelper.ProgressReporter.ProgressChanged += (s, args) => { // Go fetch the webDocID associated with this progress.               
                // The shared progress record is updated on every report, even when no download
                // popup is open.
                double percentComplete = GarveVia.Code.ManageContent.UpdateProgress(args.WebDocVersionID, args.PercentComplete);

                // If the popup menu is still open and this is the menu with the progress bar in then update this progress bar in that too.
                if (AppHelper.MenuPopUp.IsVisible && PopupMenuContextIsDownload)
                {                    
                    // The download menu stores the version ID it is tracking in the label's
                    // ClassId; progress for any other version is ignored here. A ClassId that
                    // fails to parse leaves 0, which matches no report unless a report carries ID
                    // 0.
                    string webDocVersionIDString = PopupLabelDownloadPercent.ClassId;

                    int webDocVersionIDSentToProgressBar = 0;
                    int.TryParse(webDocVersionIDString, out webDocVersionIDSentToProgressBar );
                    
                    if (args.WebDocVersionID == webDocVersionIDSentToProgressBar)
                    {
                        double popupContextWidth = (PopupLabelDownloadPercent.Parent as AbsoluteLayout).Width;
                        // Width is the bar's share of the parent layout's laid-out width, rounded
                        // up: 37.2% of a 250-wide bar gives ceil(93) = 93. The parent is read as
                        // an AbsoluteLayout, which holds only while the label stays inside the
                        // progress bar wrapper built by BuildDownloadMenu.
                        double newProgressBarSize = Math.Ceiling(percentComplete / 100 * popupContextWidth);

                        // Only redraw when the bar would grow by more than one unit, so frequent
                        // small progress reports don't trigger a relayout each time; above 99.9
                        // always redraws so the final state and the completion step are never
                        // skipped.
                        if (percentComplete > 99.9 || newProgressBarSize > PopupProgressBarFront.Width + 1)
                        {                            
                            // Set the progress bar graphic
                            PopupProgressBarFront.WidthRequest = newProgressBarSize;

                            // Show and align the progress bar percentage label
                            PopupLabelDownloadPercent.IsVisible = true;
                
                            // Set the percentage value
                            string textval = "";
                            // Leading spaces pad the text toward a constant width so the centred
                            // label shifts less as digits are added: 5 becomes "  5%", 42 becomes
                            // " 42%", 100 stays "100%".
                            if (percentComplete < 10) { textval = "  "; }
                            else if (percentComplete < 100) { textval = " "; }

                            PopupLabelDownloadPercent.Text = textval + percentComplete.ToString() + "%";

                            // Test for download complete and that we are still viewing that doc
                            if (percentComplete >= 100)
                            {
                                // Completion path: hide the popup, then take the content ID to
                                // show only when this download is the one ManageContent queued,
                                // otherwise open the document at content ID 0.
                                AppHelper.MenuPopUp.Hide();

                                WebDocVersion webDocVersion = GarveVia.Code.ManageContent.GetWebDocVersion(args.WebDocVersionID);
                                    
                                int webDocContentID = 0;
                                if (GarveVia.Code.ManageContent.WebDocVersionIDToDownload == args.WebDocVersionID)
                                {
                                    webDocContentID = GarveVia.Code.ManageContent.WebDocContentIDToDisplayAfterDownload;
                                }
                                
                                // Both queued IDs are cleared after use so a later download of
                                // another version doesn't open this one's content.
                                GarveVia.Code.ManageContent.WebDocVersionIDToDownload = 0; // Reset variables
                                GarveVia.Code.ManageContent.WebDocContentIDToDisplayAfterDownload = 0;

                                Default.MainContent.Content = new DocumentViewer(webDocVersion.ID, webDocContentID); // Render the doc
                            }
                        }
                    }
                }
            };
        }

        #region BUILD MENU SUPPORTING METHODS..........................................................................................

        /// <summary>
        /// Calc the required pop up width to use i.e. the wider the better, but don't let it get bigger than the max we want.
        /// </summary>
        /// <returns></returns>
        public static double CalcPopupWidth()
        {
            // Width is 0.618 of the screen, at least two buttons plus 20 (2 × 110 + 20 = 240) to
            // avoid wrapping, and at most 500. A 320-wide screen gives 197.8, raised to 240.
            double popupWidth = (AppHelper.ScreenWidth * PopupRatio); // width of the pop up

            if (popupWidth < ((ButtonWidth * 2) + 20)) // make sure we get no text wrapping
            {
                popupWidth = ((ButtonWidth * 2) + 20);
            }
            else if (popupWidth > 500) // Don't let the popups get too wide - e.g on iPads where you don't need the space
            {
                popupWidth = 500;
            }

            return popupWidth;
        }
        
        /// <summary>
        /// Create the cover background box for the context menu
        /// </summary>
        public static BoxView CreateBackgroundBox(bool wireUpOnTap, double opacity, Color backgroundColour)
        {
            // Covers the whole screen at low opacity, so taps outside the popup close it.
            BoxView backgroundBox = new BoxView
            {
                TranslationX = 0,
                TranslationY = 0,
                HeightRequest = AppHelper.ScreenHeight,
                WidthRequest = AppHelper.ScreenWidth,
                HorizontalOptions = LayoutOptions.Fill,
                Opacity = opacity,
                BackgroundColor = backgroundColour
            };

            if (wireUpOnTap)
            {
                TapGestureRecognizer clickedToClose = new TapGestureRecognizer();
                clickedToClose.Tapped += (s, e) =>
                {
                    AppHelper.MenuPopUp.Hide();
                };
                backgroundBox.GestureRecognizers.Add(clickedToClose);
            }

            return backgroundBox;
        }

        /// <summary>
        /// Create the cover background box for the context menu - uses default params
        /// </summary>                
        public static BoxView CreateBackgroundBox()
        {
            return CreateBackgroundBox(true, 0.1, GlobalAppStyles.AubergineDarkStatic);
        }

        /// <summary>
        /// Create a vertical or horizontal stack layout, used as the body
        /// </summary>                
        public static StackLayout CreateStackLayoutWrapper(bool isVerticallyCentred)
        {
            StackLayout menuItems = null;
            // Centred popups use a default StackLayout; the other kind is pinned 50 below the top
            // with no spacing.
            if (isVerticallyCentred)
            {
                menuItems = new StackLayout();
            }
            else
            {
                menuItems = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    TranslationY = 50,
                    Spacing = 0
                };                
            }

            return menuItems;
        }

        /// <summary>
        /// Create an absolute layout wrapper for the given stack layout, adds it and a background box to it
        /// </summary>                
        public static AbsoluteLayout CreateAbsoluteLayoutWrapper(bool isVerticallyCentred, StackLayout contentWrapper)
        {
            AbsoluteLayout absLayout = new AbsoluteLayout();

            // The background goes in first so the content sits above it and gets its own taps.
            absLayout.Children.Add(CreateBackgroundBox());

            if (isVerticallyCentred)
            {
                absLayout.Children.Add(contentWrapper, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional);
            }
            else
            {
                // Non-centred content fills the full height and is centred horizontally.
                absLayout.Children.Add(contentWrapper, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, 1), AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
            }

            return absLayout;
        }

        /// <summary>
        /// Create the OK or cancel button - OK uses the execute method provided.
        /// </summary>        
        /// <param name="text">Display Text for a button</param>
        /// <param name="width">Width of a button in pixel</param>
        /// <param name="className">Style name</param>
        /// <param name="doHideMenu">If the menu should be hidden on clickin this button?</param>
        /// <param name="onTap">What to execute if OK button is clicked</param>
        public static Button CreateButton(string text, int width, string className, bool doHideMenu, Action onTap)
        {
            Button button = CreateButton(text, width, className);

            // The menu is hidden before onTap runs, so onTap can show a new popup without it being
            // hidden right after.
            if (doHideMenu)
            {
                button.Clicked += (s, e) =>
                {
                    AppHelper.MenuPopUp.Hide();
                    onTap?.Invoke();
                };
            }
            else
            {
                button.Clicked += (s, e) =>
                {
                    onTap?.Invoke();
                };
            }

            return button;
        }

        /// <summary>
        /// Create the OK or cancel button - OK uses the execute method provided.
        /// </summary>
        public static Button CreateButton(string text, int width, string className, Action<bool> onTap, bool doHideMenu)
        {
            Button button = CreateButton(text, width, className);

            // The hiding variant passes false to onTap, the non-hiding one true.
            if (doHideMenu)
            {
                button.Clicked += (s, e) =>
                {
                    AppHelper.MenuPopUp.Hide();
                    onTap?.Invoke(false);
                };
            }
            else
            {
                button.Clicked += (s, e) =>
                {
                    onTap?.Invoke(true);
                };
            }

            return button;
        }

        /// <summary>
        /// Create the OK or cancel button - no event wired up.
        /// </summary>        
        public static Button CreateButton(string text, int width, string className)
        {
            Button button = new Button
            {
                Style = GlobalAppStyles.AllStyles[className],
                WidthRequest = width,
                Text = text
            };

            return button;
        }

        #endregion BUILD MENU SUPPORTING METHODS------------------------------------------------

        /// <summary>
        /// Set some static progress bar references to enable checks elsewhere
        /// </summary>        
        public static void SetPopupMenuContextDownloadState(bool isDownloadMenu)
        {
            PopupMenuContextIsDownload = isDownloadMenu;                
        }

        /// <summary>
        /// Sets the classname of the buttons - allows other storage strategies to override and use their own button styles
        /// </summary>
        public static string ButtonClassName = "PopupMenuLink";

        /// <summary>
        /// Button width in pixel
        /// </summary>
        public static int ButtonWidth = 110;

        /// <summary>
        /// Ratio of the popup window relative to screen width
        /// </summary>
        public static double PopupRatio = 0.618; // Based on Golden ratio max width.

        public static Xamarin.Forms.Label PopupLabelDownloadPercent = null;
        public static Xamarin.Forms.BoxView PopupProgressBarFront = null;

        /// <summary>
        /// A flag to determine if the popup is visible or encapsulating download context i.e. from the doc viewer - true if so
        /// </summary>
        public static bool PopupMenuContextIsDownload = false;

    }
}
