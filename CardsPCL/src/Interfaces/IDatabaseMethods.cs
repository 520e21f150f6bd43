using System;

namespace CardsPCL.Interfaces
{
    /// <summary>What the sign-in steps store on the device.</summary>
    public interface IDatabaseMethods
    {
        void InsertActionJwt(string actionJwt);
        void InsertValidTillRepeatAfter(DateTime validTill, DateTime repeatAfter, string email);
        void InsertLoginAfter(string accessJwt, string accountUrl, int lastSubscriptionId);
    }
}
