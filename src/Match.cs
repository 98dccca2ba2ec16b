/*
 * Shows one ongoing match entry: its room name, an avatar loaded from an fbid, turn text and a
 * countdown label. Init stores the room data and starts Updatetime, which subtracts real elapsed
 * time from _time each frame and draws it as hh:mm:ss; OnEnable restarts it when at least one
 * second remains. TurnTimeoutCallback resets the countdown from a JSON reply or destroys the
 * entry, and CheckTurn destroys it once the given turn number runs more than 96 past the one
 * shown. Clicked rejoins the room behind the wait overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SimpleJSON;
using ProjectParadise;

public class Match : MonoBehaviour
{
    [SerializeField]
    Image avatarImage;
    [SerializeField]
    Text title;
    [SerializeField]
    Text turnIndication;
    [SerializeField]
    Text timeToEnd;

    int _actorId;
    string _roomName;
    string _fbid;
    /// <summary>
    /// Seconds left in the countdown.
    /// </summary>
    float _time;
    /// <summary>
    /// realtimeSinceStartup at the last tick, so the countdown uses unscaled real time.
    /// </summary>
    float _lastTime;

    public void Init(string title)
    {

    }

    public void Init(string title, int actorId, string turnIndication, string timeout, string fbid)
    {
        // Setup only happens while the parent object is active; otherwise nothing is stored and no
        // countdown starts.
        if (transform.parent.gameObject.activeSelf && transform.parent.gameObject.activeSelf)
        {
            _fbid = fbid;
            // The label shows the name as Utils.GetRoomName formats it, while the raw name is kept
            // for rejoining.
            this.title.text = Utils.GetRoomName(title);
            _actorId = actorId;
            _roomName = title;

            // The picture arrives through a callback; a null sprite leaves the current image in
            // place.
            SingletonMonoBehaviour<PersistentData>.Instance.GetPlayerPic(fbid, delegate (Sprite sprite)
            {
                if (sprite != null)
                {
                    avatarImage.overrideSprite = sprite;
                }
            });

            if (turnIndication != null)
            {
                this.turnIndication.text = turnIndication;
            }
            _lastTime = Time.realtimeSinceStartup;
            // timeout must be a numeric string, since float.Parse throws on anything else.
            _time = float.Parse(timeout);
            // A coroutine can't start on an inactive object; OnEnable starts it later if time
            // remains.
            if (gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine(Updatetime());
            }
        }
    }

    IEnumerator Updatetime()
    {
        // With zero or less time the label is cleared and the loop below never runs.
        if (_time <= 0)
        {
            timeToEnd.text = string.Empty;
        }
        while (_time > 0)
        {
            // If 0.5 seconds passed since the last frame, 100 seconds left become 99.5.
            float deltaTime = Time.realtimeSinceStartup - _lastTime;
            _time -= deltaTime;

            UpdateTimeLabel();

            _lastTime = Time.realtimeSinceStartup;
            yield return 0;
        }
    }

    void UpdateTimeLabel()
    {
        // Fractions are dropped first: 3725.8 seconds gives 1, 2 and 5, drawn as "01:02:05".
        int hours = ((int)_time) / 3600;
        int minutes = (((int)_time) % 3600) / 60;
        int seconds = ((int)_time) % 60;

        timeToEnd.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
    }

    private void OnEnable()
    {
        // Less than one second left leaves the label as it is and starts no countdown.
        if (_time < 1)
        {
            return;
        }
        StartCoroutine(Updatetime());
    }

    private void OnDisable()
    {
        StopCoroutine(Updatetime());
    }

    void TurnTimeoutCallback(string data)
    {
        JSONNode json = JSON.Parse(data);

        // Result code 0 means success, and the new countdown comes from
        // next_turn_timeout_in_seconds.
        if (json["result"]["code"].AsInt == 0)
        {
            int timeOut = json["result"]["data"]["next_turn_timeout_in_seconds"].AsInt;

            _time = timeOut;
            _lastTime = Time.realtimeSinceStartup;

            // Under one second, the label shows a fixed "Next Turn" text instead of counting down.
            if(_time < 1)
            {
                timeToEnd.text = "Next Turn";
            }
            else if (gameObject.activeSelf)
            {
                StartCoroutine(Updatetime());
            }
        }
        else
        {
            InitialScreen screen = ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen)) as InitialScreen;
            // Any nonzero result code removes this entry from the list.
            Destroy(gameObject);
        }
    }

    void CheckTurn(int turnPassed)
    {
        // The turn text is read as "passed / max": with "10 / 120" and turnPassed 110 the
        // difference is 100, so the entry is destroyed. Unreadable text leaves localPassTurn at 0.
        string[] turn = turnIndication.text.Split('/');

        int localPassTurn = 0;
        int.TryParse(Utils.RemoveEmptySpace(turn[0]), out localPassTurn);

        int difference = turnPassed - localPassTurn;

        if (difference > 96)
        {
            InitialScreen screen = ScreenManager.Instance.GetScreenTypeOf(typeof(InitialScreen)) as InitialScreen;
            Destroy(gameObject);
        }
    }

    public void Clicked()
    {
        // The wait overlay is shown before the rejoin request goes out.
        SingletonMonoBehaviour<PleaseWait>.Instance.Show();
        GameMultiplayerClient.Instance.RejoinRoom(_roomName, _actorId);
    }
}
