// Stands in for UnityEngine.UI's drawn components: Graphic, MaskableGraphic, Text and Image.
// Plain stand-in: nothing is drawn; each component holds the state the game sets and reads.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of the UI components that draw something: a tint colour on a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    /// <summary>A graphic that a Mask can clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>A label.</summary>
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";

        public Font font { get; set; }

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        public bool resizeTextForBestFit { get; set; }
    }

    /// <summary>A sprite picture; fillAmount is what a filled bar shows (0 to 1).</summary>
    public class Image : MaskableGraphic
    {
        private Sprite _overrideSprite;
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        /// <summary>Shown instead of sprite while set; reads back sprite when not set.</summary>
        public Sprite overrideSprite
        {
            get { return _overrideSprite != null ? _overrideSprite : sprite; }
            set { _overrideSprite = value; }
        }

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }
    }
}
