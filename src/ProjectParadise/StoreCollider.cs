/*
 * Acts as a selection zone on a scrolling avatar grid. When an avatar's collider enters the
 * trigger, the grid moves, the previously entered avatar is deselected and the new one
 * preselected; SelectAvatar then confirms the current one. While the last entered avatar is open,
 * Update checks its confirm button every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class StoreCollider : MonoBehaviour
    {
        [SerializeField]
        private GameObject grid;
        private GameObject enteredAvatar;
        private float movDiff;
        private GameObject previous;
        private Avatar avatar;
        /// <summary>
        /// Both this field and avatar hold the last entered object's Avatar; avatar drives Update
        /// and av drives SelectAvatar.
        /// </summary>
        private Avatar av;

        void Update()
        {
            if (avatar != null && avatar.isOpened)
            {
                avatar.CheckConfirmButton();
            }
        }

        void OnTriggerEnter(Collider other)
        {
            avatar = other.gameObject.GetComponent<Avatar>();
            // The entering avatar's horizontal offset from this zone. The grid moves by that
            // offset over 0.7 seconds, opposite to it, which brings the avatar to the zone.
            movDiff = other.transform.position.x - transform.position.x;
            enteredAvatar = other.gameObject;

            iTween.MoveTo(grid.gameObject, new Vector3(grid.transform.position.x - movDiff, grid.transform.position.y, grid.transform.position.z), 0.7f);



            if (previous != null)
            {
                // This local shadows the field and deselects only the previously entered object.
                Avatar avatar = previous.GetComponent<Avatar>();
                if (avatar != null)
                    avatar.DeselectImage();
            }

            // Updated after the deselect so the next entry deselects this one.
            previous = other.gameObject;
            av = other.gameObject.GetComponent<Avatar>();

            // An object without an Avatar gets no preselection, and SelectAvatar then does
            // nothing.
            if (av != null)
                av.GetComponent<Avatar>().PreChoseImage();
        }

        public void SelectAvatar()
        {
            if (av != null)
                av.GetComponent<Avatar>().SelectImage();
        }
    }
}
