/*
 * Names a media folder under DCIM and a QR file. The middle constant has slashes at both ends so
 * it can be joined between path parts.
 */
namespace CardsAndroid.Constants
{
    public class Paths
    {
        public const string DcimSolroBexs = "DCIM/SolroBexs";

        // ReSharper disable once InconsistentNaming
        public const string FolderSolroBex = "/SolroBexs/";
        public const string QrFileName = "SolroBexs";
    }
}
