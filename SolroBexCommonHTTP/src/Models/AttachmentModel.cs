/*
 * Pairs an attachment id with its URL and orders attachments by ascending Id when sorted.
 */
using System;

namespace SolroBex.Common.HTTP.Models
{
    public class AttachmentModel : IComparable<AttachmentModel>
    {
        public int Id { get; set; }

        public string Url { get; set; }

        public int CompareTo(AttachmentModel other)
        {
            return Id.CompareTo(other.Id);
        }
    }
}
