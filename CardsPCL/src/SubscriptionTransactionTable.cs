/*
 * Row shape of a SQLite table recording subscription transactions; the key is stored in an
 * auto-incremented "_id" column.
 */
using SQLite;
using System;

namespace CardsPCL
{
    [Table("SubscriptionTransactionTable")]
    public class SubscriptionTransactionTable
    {
        [PrimaryKey, Column("_id"), AutoIncrement]
        public int Id { get; set; }

        public DateTime SavedDateTime { get; set; }

        public string FullPathToLogFile { get; set; }

        public bool SuccesfulSend { get; set; }

        public string ContentJson { get; set; }
    }
}
