/*
 * Trigger for the trophy grid: when a trophy's collider enters, the grid tweens sideways over 0.3
 * seconds by the trophy's offset from the trigger, the last trophy is unselected and the new one
 * selected.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class TrophyCollider : MonoBehaviour
    {

        [SerializeField] GameObject grid;

        private GameObject card;

        private float movDiff;

        private GameObject previous = null;

        private void OnTriggerEnter(Collider other)
        {
            movDiff = other.transform.position.x - this.transform.position.x;
            card = other.gameObject;
            // The direction depends on which side of the trigger the grid's own origin sits: to
            // the right the offset is added, otherwise subtracted; offset 2 with the grid at x 4
            // and the trigger at x 0 sends the grid to x 6.
            if (grid.transform.position.x > this.transform.position.x)
            {
                iTween.MoveTo(grid.gameObject, new Vector3(grid.transform.position.x + movDiff, grid.transform.position.y, grid.transform.position.z), 0.3f);
            }
            else
            {
                iTween.MoveTo(grid.gameObject, new Vector3(grid.transform.position.x - movDiff, grid.transform.position.y, grid.transform.position.z), 0.3f);
            }

            if (previous != null)
            {
                Trophy prevCard = previous.GetComponent<Trophy>();

                if (prevCard != null)
                {
                    prevCard.UnselectCard();
                }
            }
            previous = other.gameObject;

            
            Trophy trophy = other.gameObject.GetComponent<Trophy>();

            if (trophy != null)
            {
                trophy.SelectCard();
            }
        }
    }
}
