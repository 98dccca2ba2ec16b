/*
 * Loops a hand marker: after _delay seconds it jumps back to where it started and moves linearly
 * on y to _endPosition's height over _time seconds, then repeats. Start records the start
 * position, and Moveto and OnFinish chain each other through iTween's oncomplete message and a
 * coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialHand : MonoBehaviour
{
    [SerializeField]
    private float _time = 1f;

    [SerializeField]
    private GameObject _endPosition;

    [SerializeField]
    private float _delay;

    private Vector3 _startPosition;

    private void Start()
    {
        _startPosition = transform.position;
        OnFinish();
    }

    private void Moveto()
    {
        var hash = new Hashtable();
        hash.Add("time", _time);
        hash.Add("oncompletetarget", gameObject);
        hash.Add("oncomplete", "OnFinish");
        hash.Add("easetype", "linear");
        // Only y is given, so x and z keep their current values during the move.
        hash.Add("y", _endPosition.transform.position.y);
        iTween.MoveTo(gameObject, hash);
    }

    private void OnFinish()
    {
        StartCoroutine(Reset());
    }

    private IEnumerator Reset()
    {
        yield return new WaitForSeconds(_delay);

        transform.position = _startPosition;
        Moveto();
    }
}
