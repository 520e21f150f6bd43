namespace CardsAndroid.Interfaces
{
    /// <summary>
    /// Told when a contact was changed elsewhere (e.g. in its bottom sheet), so the list reloads.
    /// </summary>
    public interface IChangeListener
    {
        void OnChangeListener();
    }
}
