/*
 * Holds authorization results: account id, email, URL, verification flag, subscriptions and an
 * access JWT; AuthorizeModel only nests the Limitations type used by Subscription.
 */
using System.Collections.Generic;

namespace SolroBex.Common.HTTP.Models
{
    public class AuthorizeRootObject
    {
        public int? AccountID { get; set; }
        public string Email { get; set; }
        public string AccountUrl { get; set; }
        public bool IsVerified { get; set; }
        public List<Subscription> Subscriptions { get; set; }
        public string AccessJwt { get; set; }
    }

    public class AuthorizeModel
    {
        public class Limitations
        {
            /// <summary>
            /// Nullable, so a missing count stays distinct from zero.
            /// </summary>
            public int? InvitationsRemaining { get; set; }
            public int? CardsRemaining { get; set; }
            public bool AllowMultiClients { get; set; }
        }
    }
}
