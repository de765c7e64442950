using System;
using System.Collections.Generic;

using DataNirvana.DomainModel;

namespace GarveVia.Code
{
    ///<summary>
    /// Refactored on the 29th of October 2020 to break down number of mess older methods
    /// and simplify appearance in the Default.cs class.
    ///</summary>
    public static class ManageHistory
    {
        /// <summary>
        /// The most recent view is last; AddNewView caps the list at 100 entries.
        /// </summary>
        public static List<HistoryItem> HistoryItems = new List<HistoryItem>();

        ///<summary>
        /// Method to add a history item to the history list.  Used by the default.cs class.
        ///</summary>
        public static void AddNewView(int primaryNavigationID, int secondaryNavigationID)
        {
            try
            {
                lock (HistoryItems)
                {
                    bool duplicateTest = false;
                    // Only consecutive repeats are dropped, so A, B, A is stored as three entries.
                    if (HistoryItems.Count > 0 && HistoryItems[HistoryItems.Count - 1].PrimaryNavigationID == primaryNavigationID && HistoryItems[HistoryItems.Count - 1].SecondaryNavigationID == secondaryNavigationID)
                    {
                        duplicateTest = true;
                    }

                    if (!duplicateTest)
                    {
                        HistoryItems.Add(new HistoryItem(primaryNavigationID, secondaryNavigationID));
                    }

                    // Trims from the front, dropping the oldest view so the list never holds more
                    // than 100 entries.
                    if (HistoryItems.Count > 100)
                    {
                        HistoryItems.RemoveAt(0);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(3, "Problem adding a history item (" + primaryNavigationID.ToString() + " and " + secondaryNavigationID.ToString() + ") to the list of history items.", ex, typeof(ManageHistory).Name, "AddNewView");
            }
        }

        public static void RemoveLastView()
        {
            try
            {
                lock (HistoryItems)
                {
                    if (HistoryItems.Count > 0)
                    {
                        HistoryItems.RemoveAt(HistoryItems.Count - 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageErrors.LogError(3, "Problem removing the last history item", ex, typeof(ManageHistory).Name, "RemoveLastView");
            }
        }

        ///<summary>
        /// This is called when back/home is called on the PDF viewer in order to 
        /// re-display some form of html view.
        ///</summary>
        public static bool NavigateStack()
        {
            // Returns false when there is no earlier view to return to, and the history is then
            // left as it is.
            bool success = false;

            // Needs two entries: the last is the current view and the one before it is the target.
            if (HistoryItems.Count > 1)
            {
                // The target is read before RemoveLastView, which drops the current view and
                // leaves the target as the new last entry.
                int tempPID = HistoryItems[HistoryItems.Count - 2].PrimaryNavigationID;
                int tempSID = HistoryItems[HistoryItems.Count - 2].SecondaryNavigationID;

                RemoveLastView();

                success = true;
                // A secondary id of zero or less with a primary id under 2000000 is shown as a
                // menu view; anything else opens a document.
                if (tempSID <= 0 && tempPID < 2000000)
                {
                    //Display the PLV
                    Layout.Default.CurrentView = tempPID;
                    //Inform of new view - added 31Oct2020
                    Layout.Default.ShowView();
                }
                else if (AppHelper.CurrentContentStatus != DataNirvana.DomainModel.Document.ContentStatus.Mock)
                {
                    //Display document
                    Layout.Default.MainContent.Content = new Layout.DocumentViewer(tempPID, tempSID);
                }
                else
                {
                    bool nullDocArrived = false;

                    if (tempSID == 0)
                    {
                        // A secondary id of exactly zero is passed on as a null document; negative
                        // ids are not.
                        nullDocArrived = true;
                    }
                    Layout.DocumentViewer.ManageDocView(tempPID, tempSID, nullDocArrived);
                }
            }

            return success;
        }
    }
}
