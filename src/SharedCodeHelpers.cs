namespace GarveVia
{
    public static class SharedCodeHelpers
    {
        /// <summary>
        /// Setting IDs of optional display settings; none of them is among the default settings.
        /// </summary>
        public static class SettingRefs
        {
            public const int FontWeightID = 12;
        }
    }
}
