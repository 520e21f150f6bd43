using CardsPCL.Database;

namespace CardsAndroid.Tools
{
    /// <summary>
    /// The map hint's "show again" flag, kept in the database.
    /// </summary>
    public static class MapHintSettings
    {
        private static readonly DatabaseMethods _databaseMethods = new DatabaseMethods();

        public static bool GetShowMapHint() => _databaseMethods.GetShowMapHint();

        public static void InsertMapHint(bool showMapHint) => _databaseMethods.InsertMapHint(showMapHint);
    }
}
