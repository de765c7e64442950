/*
 * Builds a feedback form with a type picker, subject, email and message fields and a send button,
 * inside a swipeable layout wrapped in a scroll view. The constructor stores the type options in
 * the shared FeedbackHelper.FeedbackType before building the page, because the picker menu and the
 * selected-type label both read from it. Tapping the type row opens a popup list whose callbacks
 * record the chosen key and clear the row highlight. Sending checks every field, uploads when
 * online and otherwise saves the item locally, then clears the form once either step reports
 * success.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DataNirvana.AppHelper;
using DataNirvana.DomainModel;
using DataNirvana.DomainModel.Document;
using GarveVia.Code;
using Xamarin.Forms;

namespace GarveVia.Layout
{
    public class Feedback : BaseView
    {
        /// <summary>
        /// Each block comes from BuildFormEntryBlock, and the code relies on Children[0] being the
        /// input control or label and, for the type block, Children[1] being a BoxView.
        /// </summary>
        public StackLayout FeedbackTypeLayout;
        public StackLayout FeedbackSubjectLayout;
        public StackLayout FeedbackEmailLayout;
        public StackLayout FeedbackDescriptionLayout;

        /// <summary>
        /// Key of the chosen feedback type, "1" to "3", or empty when none is chosen; SendFeedback
        /// refuses to send while it is empty.
        /// </summary>
        public string selectedFeedbackTypeOption = "";

        public Feedback()
        {
            // Set up the feedback types
            Dictionary<string, string> ft = new Dictionary<string, string>
            {
                { "1", Lang.Feedback_Type1 },
                { "2", Lang.Feedback_Type2 },
                { "3", Lang.Feedback_Type3 }
            };
            FeedbackHelper.FeedbackType = ft;

            // Create the page
            SetPage(CreatePage());
        }

        public StackLayout CreatePage()
        {
            var sl = new SwipeableStackLayout() { Style = GlobalAppStyles.AllStyles["PageWrapperForms"] };
            // GoLeft is raised by a rightward swipe and GoRight by a leftward one, so swiping left
            // moves forwards.
            sl.GoLeft += (sender, e) => { Default.GoBack(); };
            sl.GoRight += (sender, e) => { Default.GoForwards(); };

            // FEEDBACK TYPE //
            FeedbackTypeLayout = AppHelper.BuildFormEntryBlock(sl, Lang.Feedback_Type, false, new Label { Text = Lang.Feedback_Type, Style = GlobalAppStyles.AllStyles["FeedbackType"] });
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // The menu gets SetSelectedFeedbackType as its selection callback and
                // DoHighlightFeedbackTypeField so it can clear the highlight itself.
                PopupMenuBuilder.BuildGenericListMenu(Lang.Feedback_Type, FeedbackHelper.FeedbackType, SetSelectedFeedbackType, DoHighlightFeedbackTypeField);
                AppHelper.MenuPopUp.Show();
                DoHighlightFeedbackTypeField(true);

            };
            FeedbackTypeLayout.GestureRecognizers.Add(tapGestureRecognizer);

            // FEEDBACK SUBJECT //
            FeedbackSubjectLayout = AppHelper.BuildFormEntryBlock(sl, Lang.Feedback_Subject, true, new EntryExtended { Placeholder = Lang.Feedback_Subject2, Style = GlobalAppStyles.AllStyles["FeedbackBox"] });

            // FEEDBACK EMAIL //
            FeedbackEmailLayout = AppHelper.BuildFormEntryBlock(sl, Lang.Feedback_Email, true, new EntryExtended { Placeholder = Lang.Feedback_Email2, Style = GlobalAppStyles.AllStyles["FeedbackBox"] });

            // FEEDBACK DESCRIPTION //
            FeedbackDescriptionLayout = AppHelper.BuildFormEntryBlock(sl, Lang.Feedback_Message, true, new EditorExtended { Placeholder = Lang.Feedback_Message2, Style = GlobalAppStyles.AllStyles["FeedbackEditor"], HeightRequest = 150 });

            // SEND BUTTON //
            var sendButton = new Button { Text = Lang.Feedback_Send, Style = GlobalAppStyles.AllStyles["FormButton"] };
            sendButton.Clicked += (s, e) => { SendFeedback(); };
            sl.Children.Add(sendButton);

            // Padding to make it easier to swipe.
            sl.Children.Add(AppHelper.GetSwipeablePadding());

            return sl;
        }

        public void SetPage(StackLayout sl)
        {
            ScrollView sv = new ScrollView { Style = GlobalAppStyles.AllStyles["DocumentScrollView"], Content = sl };
            Content = sv;
        }

        /// <summary>
        /// Async void, so failures must be caught here; they are logged, not shown, and finally
        /// hides the loading indicator on every path, even the warning path where it was never
        /// shown.
        /// </summary>
        protected async void SendFeedback()
        {
            FeedbackItem fi = null;

            try
            {
                bool success = false;

                // If a first child is not the control built in CreatePage, the cast yields null
                // and reading Text throws into the catch below.
                string emailAddress = ((FeedbackEmailLayout.Children[0] as EntryExtended)).Text;
                string subject = ((FeedbackSubjectLayout.Children[0] as EntryExtended)).Text;
                string description = ((FeedbackDescriptionLayout.Children[0] as EditorExtended)).Text;

                // check there is a feedback type selected
                if (!String.IsNullOrEmpty(selectedFeedbackTypeOption) && !String.IsNullOrEmpty(emailAddress) && !String.IsNullOrEmpty(subject) && !String.IsNullOrEmpty(description) && IsValid(emailAddress))
                {
                    // Reached only when a type is chosen, all three texts are non-empty and the
                    // email passes IsValid.
                    AppHelper.LoadingShow();

                    fi = new FeedbackItem(AppHelper.DeviceGuid, FeedbackHelper.GetFeedbackType(selectedFeedbackTypeOption), emailAddress, subject, description, DateTime.UtcNow);
                    FeedbackItem.BuildParamsForURL(fi);

                    // Without a connection success stays false and the item goes to the local save
                    // path.
                    if (await AppHelper.CheckInternetConnection()) success = await ManageFeedback.UploadFeedback(fi);

                    if (success) PopupMenuBuilder.BuildGenericOKMenu(Lang.Feedback_Submitted1, Lang.Feedback_Submitted2); // send ok
                    else
                    {
                        // Offline and failed uploads both end here; the saved message is built
                        // either way, and success now reflects only the save.
                        success = await ManageFeedback.SaveFeedback(fi);
                        PopupMenuBuilder.BuildGenericOKMenu(Lang.Feedback_Saved1, Lang.Feedback_Saved2); // saved locally for later
                    }

                    // The form is cleared only after a successful upload or save, the type label
                    // and its colour included.
                    if (success)
                    {
                        (FeedbackSubjectLayout.Children[0] as EntryExtended).Text = "";
                        (FeedbackEmailLayout.Children[0] as EntryExtended).Text = "";
                        (FeedbackDescriptionLayout.Children[0] as EditorExtended).Text = "";
                        SetSelectedFeedbackType("");
                    }
                }
                else
                {
                    PopupMenuBuilder.BuildGenericOKMenu(Lang.Feedback_Warning1, Lang.Feedback_Warning2);
                }
                // Shows whichever OK menu was built above: submitted, saved or the warning.
                AppHelper.MenuPopUp.Show();
            }
            catch (Exception e)
            {
                ManageErrors.LogError(2, "Problem sending the feedback - (internet connection?).", e, this.GetType().Name, "SendFeedback");
            }
            finally
            {
                AppHelper.LoadingHide();
            }
        }

        public bool IsValid(string emailAddress)
        {
            bool isValid = false;

            try
            {
                var match = new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\w]+([-\w]*[\w]+)*\.)+[a-zA-Z]+)|((([01]?[0-9]{1,2}|2[0-4][0-9]|25[0-5]).){3}[01]?[0-9]{1,2}|2[0-4][0-9]|25[0-5]))\z").Match(emailAddress);

                isValid = match.Success;
            }
            catch (FormatException)
            {
                isValid = false;
            }

            return isValid;
        }

        /*
         * Feedback Type
         */
        public void SetSelectedFeedbackType(string feedbackKey)
        {
            // Also the menu's selection callback, so it closes the popup first.
            AppHelper.MenuPopUp.Hide();
            selectedFeedbackTypeOption = feedbackKey;

            Label selectedLabel = (FeedbackTypeLayout.Children[0] as Label);

            // An empty key, as SendFeedback passes after a send, restores the placeholder text and
            // colour.
            if (String.IsNullOrEmpty(feedbackKey))
            {
                selectedLabel.TextColor = GlobalAppStyles.SandDark;
                selectedLabel.Text = Lang.Feedback_Type;
            }
            else
            {
                selectedLabel.TextColor = GlobalAppStyles.AubergineDark;
                // The key must be one stored by the constructor, or the dictionary lookup throws.
                selectedLabel.Text = FeedbackHelper.FeedbackType[feedbackKey];
            }

            DoHighlightFeedbackTypeField(false);
        }
        /// <summary>
        /// Colours the BoxView at Children[1] of the type block: turquoise while the menu is open,
        /// sand otherwise.
        /// </summary>
        public void DoHighlightFeedbackTypeField(bool highlight)
        {
            if (highlight) (FeedbackTypeLayout.Children[1] as BoxView).BackgroundColor = GlobalAppStyles.Turquoise;
            else (FeedbackTypeLayout.Children[1] as BoxView).BackgroundColor = GlobalAppStyles.SandDark;
        }
    }
}
