using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One POST of a form to the game's web API (index.php/ followed by the function), signed with
/// the social token. The answer text goes to a callback, or by SendMessage to the named method of
/// the target object. A failed request answers with an envelope whose code is not 0, so callers
/// take their connection-problem branch.
/// </summary>
public class WebRequest
{
    private const string API_URL = "https://api.example/game-data/index.php/";
    private const string API_DEV_URL = "https://api-dev.example/game-data/index.php/";

    private string _function;
    private string _callback;
    private GameObject _target;
    private WWWForm _form;
    private string _token;

    public WebRequest(string function, string callback, GameObject target, WWWForm form, string token)
    {
        _function = function;
        _callback = callback;
        _target = target;
        _form = form;
        _token = token;
    }

    /// <summary>
    /// Sends the request and hands the answer to the callback method named at construction.
    /// </summary>
    public IEnumerator Send()
    {
        return Send((string data) =>
        {
            if (_target != null && !string.IsNullOrEmpty(_callback))
            {
                _target.SendMessage(_callback, data);
            }
        });
    }

    public IEnumerator Send(Action<string> callback)
    {
        string url = (ProjectParadise.PersistentData.Instance.DevelopmentMode ? API_DEV_URL : API_URL) + _function;

        Dictionary<string, string> headers = _form.headers;
        if (!string.IsNullOrEmpty(_token))
        {
            headers.Add("Token", _token);
        }

        WWW www = new WWW(url, _form.data, headers);
        yield return www;

        string data;
        if (string.IsNullOrEmpty(www.error))
        {
            data = www.text;
        }
        else
        {
            Debug.LogWarning("Request " + _function + " failed: " + www.error);
            data = "{\"result\":{\"code\":-1,\"message\":\"" + www.error.Replace("\"", "'") + "\"}}";
        }

        if (callback != null)
        {
            callback(data);
        }
    }
}
