/*
 * Camera script that starts at a fixed position looking 0.4 units left of the target along x.
 * While diceRoll is true, each frame it re-aims at that point and eases toward a spot 2 units
 * above and 0.4 units left of the target. Reset repeats the Start placement.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class FollowDice : MonoBehaviour
    {

        public Transform target;
        public bool diceRoll = false;

        [SerializeField]
        private Transform _startCameraPosition;
        [SerializeField]
        private Transform _startTargetPosition;


        float dist = 5.0f;
        float dist_altura = 50.0f;
        float step = 0.1f;

        void Start()
        {
            transform.position = _startCameraPosition.position;
            Vector3 targetPos = target.position;
            targetPos.x -= 0.4f;
            transform.LookAt(targetPos);
        }

        public void Reset()
        {
            transform.position = _startCameraPosition.position;
            Vector3 targetPos = target.position;
            targetPos.x -= 0.4f;
            transform.LookAt(targetPos);
        }

        void Update()
        {
            if (diceRoll)
            {
                Vector3 targetPos = target.position;
                targetPos.x -= 0.4f;
                transform.LookAt(targetPos);

                Vector3 followPos = target.position;
                followPos.y += 2.0f;
                followPos.x -= 0.4f;
                // A Lerp factor of 0.01 covers 1% of the remaining gap each frame; for example, 10
                // units away moves 0.1 units, so the approach speed depends on the frame rate.
                transform.position = Vector3.Lerp(transform.position, followPos, 0.01f);

                // Caps the camera's z at target.z - 1; with the target at z 5, the camera z never
                // exceeds 4.
                if (transform.position.z > target.position.z - 1.0f)
                {
                    transform.position = new Vector3(transform.position.x, transform.position.y, target.position.z - 1.0f);
                }
            }

        }
    }
}
