/*
 * Lists uploaded attachment ids plus one logo id, as public fields.
 */
using System.Collections.Generic;

namespace SolroBex.Common.HTTP.Models
{
    public class AttachmentsUploadModel
    {
        public List<int> AttachmentsIds;
        public int LogoId;
    }
}
