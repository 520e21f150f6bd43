/*
 * Pairs a card's integer id with its name.
 */
namespace CardsAndroid.PropertyModels
{
    public class CreatingCardModel
    {
        public int Id { get; set; }
        public string CardName { get; set; }
    }
}
