/*
 * Fades the attached Image's alpha to zero and back forever with a DOTween tween, using the
 * serialized duration, easing and start delay.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AlphaFade : MonoBehaviour
{
    [SerializeField]
    private float _time;

    [SerializeField]
    private Ease _ease = Ease.Linear;

    [SerializeField]
    private float _delay;

    private Image _image;

    private void Start()
    {
        _image = GetComponent<Image>();
        // A loop count of -1 repeats endlessly, and Yoyo reverses each cycle, so alpha swings
        // between its starting value and zero.
        _image.DOFade(0f, _time).SetDelay(_delay).SetEase(_ease).SetLoops(-1, LoopType.Yoyo);
    }
}
