using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// Banner ads of the main menu. No ad network is linked in, so the banner is only a scene
    /// object that this hides.
    /// </summary>
    public class AdMobAdsManager : SingletonMonoBehaviour<AdMobAdsManager>
    {
        [SerializeField]
        private GameObject _banner;

        /// <summary>
        /// Removes the banner before a loading screen or a match covers the menu.
        /// </summary>
        public void destroyBanner()
        {
            _banner.SetActive(false);
        }
    }
}
