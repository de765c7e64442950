namespace DataNirvana.DomainModel
{
    /// <summary>
    /// A view (its menu index and 0) or a document section (version and content IDs).
    /// </summary>
    public class HistoryItem
    {
        public HistoryItem(int primaryNavigationID, int secondaryNavigationID)
        {
            PrimaryNavigationID = primaryNavigationID;
            SecondaryNavigationID = secondaryNavigationID;
        }

        public int PrimaryNavigationID { get; }

        public int SecondaryNavigationID { get; }
    }
}
