namespace CardsPCL.Models
{
    /// <summary>
    /// An image on the device before or after upload: Id is set once the server has it.
    /// </summary>
    public class AttachmentModel
    {
        public int? Id { get; set; }
        public string Url { get; set; }
        public byte[] ImageBytes { get; set; }
        public string FileFormat { get; set; }
        public string FormatForServer { get; set; }
    }
}
