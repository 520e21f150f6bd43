namespace CardsPCL.Models
{
    /// <summary>Which side of a card is shown.</summary>
    public class CardStatusModel
    {
        public int CardId { get; set; }
        public bool IsFlipped { get; set; }
    }
}
