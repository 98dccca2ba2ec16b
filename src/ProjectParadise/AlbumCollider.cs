/*
 * Centres the album on whichever card enters this trigger: the grid is tweened over 0.3 seconds by
 * that card's horizontal offset, the previously entered card is unselected and the new one
 * selected.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class AlbumCollider : MonoBehaviour
    {

        [SerializeField] GameObject grid;

        private GameObject card;

        private float movDiff;

        private GameObject previous = null;

        private void OnTriggerEnter(Collider other)
        {
            // Card at x 5 and trigger at x 2 gives 3, so the grid is sent to its own x minus 3.
            movDiff = other.transform.position.x - this.transform.position.x;
            card = other.gameObject;
            // The grid moves against the card's offset on either side of the trigger, so the card
            // ends up aligned with the trigger.
            iTween.MoveTo(grid.gameObject, new Vector3(grid.transform.position.x - movDiff, grid.transform.position.y, grid.transform.position.z), 0.3f);

            if (previous != null)
            {
                AlbumCard prevCard = previous.GetComponent<AlbumCard>();

                if (prevCard != null)
                {
                    prevCard.UnselectCard();
                }
            }

            // Stored even when the object has no AlbumCard, in which case the next entry has
            // nothing to unselect.
            previous = other.gameObject;

            AlbumCard albumCard = other.gameObject.GetComponent<AlbumCard>();

            if (albumCard != null)
            {
                albumCard.SelectCard();
            }
        }
    }
}
