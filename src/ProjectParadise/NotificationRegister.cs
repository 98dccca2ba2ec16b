using Facebook.Unity;
using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// Sits on the "PushWoosh" object and registers the signed-in player's tags with the push
    /// service, so the web API's push messages reach this device. No push service is linked in,
    /// so the tags are only logged.
    /// </summary>
    public class NotificationRegister : MonoBehaviour
    {
        public void RegisterPushTags()
        {
            Debug.Log("Push tags: fbid=" + AccessToken.CurrentAccessToken.UserId + " language=" + LanguageManager.GetLanguage());
        }
    }
}
