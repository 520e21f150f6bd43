/*
 * Ensures a table for T exists, falling back to drop and re-create when CreateTable throws a
 * SQLite error.
 */
using SQLite;

namespace CardsPCL.Extension
{
    public static class SQLiteConnectionExtension
    {
        public static void RecreateTable<T>(this SQLiteConnection connection)
        {
            try
            {
                connection.CreateTable<T>();
            }
            catch (SQLiteException)
            {
                // Dropping the table loses any rows it held.
                connection.DropTable<T>();
                connection.CreateTable<T>();
            }
        }
    }
}
