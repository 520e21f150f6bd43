namespace SolroBex.Common.HTTP.Models
{
    /// <summary>
    /// One card read by its id (GET /cards/{id}); same fields as a card list item.
    /// </summary>
    public class CardsDataModel : CardListModel
    {
    }
}
