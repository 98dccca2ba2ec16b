/*
 * Hides the login button when it is enabled while Facebook reports a login, or when SetLogIn is
 * called.
 */
using UnityEngine;
using Facebook.Unity;

namespace ProjectParadise
{
    public class LoginButton : MonoBehaviour
    {
        private void OnEnable()
        {
            if (FB.IsLoggedIn)
            {
                this.gameObject.SetActive(false);
            }
        }

        public void SetLogIn()
        {
            gameObject.SetActive(false);
        }
    }
}
