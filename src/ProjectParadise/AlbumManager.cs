/*
 * Singleton entry point through which other code bumps the album's opened-card counter without
 * holding a reference to the album screen.
 */
namespace ProjectParadise
{    
    ///<summary>
	///======================================================= 
	///		Manager to Album Screen, Card system          
	///======================================================= 
	///</summary>
    public class AlbumManager : SingletonMonoBehaviour<AlbumManager>
    {
        #region VARS
        #region PUBLIC
        #endregion

        #region PRIVATE
        [UnityEngine.SerializeField]
        private AlbumScreen _albumScreen;
        #endregion
        #endregion

        public AlbumManager()
        {
        }

        /// <summary>
        /// Forwards to the serialized album screen, which adds one to its opened count and redraws
        /// the cards label.
        /// </summary>
        public void UpdateCardsValue()
        {
            _albumScreen.SetAlbumValues();
        }
    }
}
