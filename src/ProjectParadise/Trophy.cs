using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// A trophy in the album's trophy grid. The one lined up with the TrophyCollider is shown
    /// enlarged, as the album does with its cards.
    /// </summary>
    public class Trophy : MonoBehaviour
    {
        public void SelectCard()
        {
            this.gameObject.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        }

        public void UnselectCard()
        {
            this.gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
    }
}
