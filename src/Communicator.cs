/*
 * Sends web requests from a Unity object that persists across scenes. Each SendRequest reads the
 * Facebook access token when a user is logged in, or uses an empty string otherwise. It then
 * builds a WebRequest from the function name, form and token, and runs that request's Send
 * coroutine on this object. One overload reports back by callback name on a target GameObject; the
 * other reports through a string delegate.
 */
using UnityEngine;
using Facebook.Unity;

public class Communicator : SingletonMonoBehaviour<Communicator> {
    private static Communicator instance;
    void Start() {
        // Unity stops a component's coroutines when it is destroyed, so keeping the object alive
        // lets pending requests finish across scene loads.
        DontDestroyOnLoad(gameObject);
    }
    public void SendRequest( string _function,
                        string _callback,
                        GameObject _target,
                        WWWForm wwwForm)
    {
        string token = string.Empty;
        if (FB.IsLoggedIn) {
            token = AccessToken.CurrentAccessToken.TokenString;
        }
       
        WebRequest Request = new WebRequest(_function,
                                _callback,
                                _target,
                                wwwForm,
                                token);

        StartCoroutine(Request.Send());
    }

    public void SendRequest( string _function,
                        System.Action<string> callback,
                        WWWForm wwwForm)
    {
        string token = string.Empty;
        if (FB.IsLoggedIn) {
            token = AccessToken.CurrentAccessToken.TokenString;
        }

        WebRequest Request = new WebRequest(_function,
                                string.Empty,
                                null,
                                wwwForm,
                                token);

        StartCoroutine(Request.Send(callback));
    }
}
