using System.Threading.Tasks;
using CardsPCL.Database.Tables;
using CardsPCL.Extension;

namespace CardsPCL.Database
{
    /// <summary>
    /// Run when the installed app version changes: every table is created anew if its stored form
    /// no longer fits (its rows are then lost), otherwise kept with its rows.
    /// </summary>
    public class InitalizerDataBaseService
    {
        public Task RestoreDB() => Task.Run(() => DatabaseMethods.Use(db =>
        {
            db.RecreateTable<AccountEmailTable>();
            db.RecreateTable<LoginAfterTable>();
            db.RecreateTable<ValidTillRepeatAfterTable>();
            db.RecreateTable<DifferentPurposesTable>();
            db.RecreateTable<EtagTable>();
            db.RecreateTable<CloudSyncTable>();
            db.RecreateTable<LoginedFromTable>();
            db.RecreateTable<SubscriptionStatusTable>();
            db.RecreateTable<CardStatusTable>();
            db.RecreateTable<PersonalNetworksTable>();
            db.RecreateTable<CompanyNetworksTable>();
            db.RecreateTable<CardTable>();
            db.RecreateTable<SubscriptionTransactionTable>();
            return true;
        }));
    }
}
