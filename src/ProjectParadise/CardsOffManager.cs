namespace ProjectParadise
{
    // Responsible for minimzing all cards maximized in game so any buttons can be clicked
    public class CardsOffManager : SingletonMonoBehaviour<CardsOffManager>
    {
        /// <summary>
        /// Closes every maximized card and GUI window so no panel covers buttons.
        /// GUIManager.CloseAll runs last.
        /// </summary>
        public void MinimizeAllCards()
        {
            SingletonMonoBehaviour<BusinessCardCompleteScreen>.Instance.CloseBusinessCard();
            SingletonMonoBehaviour<TerritoryPanel>.Instance.MinimizePanel();
            SingletonMonoBehaviour<PlayerBusinessCardComplete>.Instance.Hide();

            // Auxiliary
            SingletonMonoBehaviour<OtherPlayerBusinessPartners>.Instance.Hide();
            SingletonMonoBehaviour<OtherTerritoryCard>.Instance.MinimizePanel();
            SingletonMonoBehaviour<OtherBusinessCard>.Instance.HideMaximizedCard();

            // Other players
            SingletonMonoBehaviour<OtherCardsManager>.Instance.Hide();

            // GUI Windows
            SingletonMonoBehaviour<GUIManager>.Instance.CloseAll();
        }
    }
}
