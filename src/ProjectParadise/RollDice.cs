/*
 * Simulates a physical die. While idle it spins in place with gravity off. A PlayDice call drops
 * it, and once its rigidbody sleeps, the child face highest in world space gives the result. After
 * the die settles, FixedUpdate reads that face and starts a coroutine that reports to DiceManager
 * after 1.5 s and resets the die 1.5 s later. ResetDice and ForceReset return the die and camera
 * to their start transforms and restore the idle spin; only ResetDice honours disableReset.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    public class RollDice : MonoBehaviour
    {
        bool diceRolling;
        public int result;
        public int DiceResult
        {
            get { return result; }
        }
        public bool isRolling
        {
            get { return diceRolling; }
        }
        [SerializeField]public bool disableReset;
        [SerializeField]FollowDice cameraFollowDice;
        [SerializeField]Transform initialPositionDice;
        [SerializeField]Transform initialPositionCamera;
        [SerializeField]Transform CameraTransform;
        /// <summary>
        /// True during the idle spin before a throw; the PlayDice overloads set it false to release
        /// the die.
        /// </summary>
        bool roll_dice = true;
        float roll_x = 20f;
        float roll_y = 10f;
        float roll_z = 20f;
        /// <summary>
        /// Stops the face check from running more than once per settle; reset paths and the flagged
        /// PlayDice overloads re-arm it.
        /// </summary>
        bool verifyDiceFaces = true;

        /// <summary>
        /// Each activation moves the die and camera to their start points and gives the die a
        /// random orientation. Angular velocity is capped at 20 so the large starting torque cannot
        /// spin it without limit.
        /// </summary>
        void OnEnable()
        {
            transform.position = initialPositionDice.position;
            CameraTransform.position = initialPositionCamera.position;
            roll_x = Random.Range(0f, 360f);
            roll_y = Random.Range(0f, 360f);
            roll_z = Random.Range(0f, 360f);
            transform.Rotate(new Vector3(roll_x, roll_y, roll_z));
            GetComponent<Rigidbody>().maxAngularVelocity = 20f;
            GetComponent<Rigidbody>().AddTorque(new Vector3(1900, 1500, 1400));
        }

        void FixedUpdate()
        {
            if (roll_dice)
            {
                // The applied torque grows each step; each axis wraps to a random lower value with
                // a fixed extra rotation so the idle spin never settles into a pattern. For
                // example, roll_x climbing from 300 by 5 per step passes 700 after 81 steps.
                GetComponent<Rigidbody>().AddTorque(new Vector3(roll_x, roll_y, roll_z));
                if (roll_x > 700)
                {
                    roll_x = Random.Range(0f, 600f);
                    transform.Rotate(new Vector3(90f, 97f, 230f));
                }
                else
                {
                    roll_x += 5f;
                }

                if (roll_y > 500)
                {
                    roll_y = Random.Range(0f, 290);
                    transform.Rotate(new Vector3(30, 90, 33));
                }
                else
                {
                    roll_y += 10f;
                }

                if (roll_z > 600)
                {
                    roll_z = Random.Range(0f, 500f);
                    transform.Rotate(new Vector3(33, 33, 90));
                }
                else
                {
                    roll_z += 5f;
                }
            }
            else
            {
                // Only set once the die has been released, so a sleeping rigidbody during the idle
                // spin is never read as a result.
                diceRolling = true;
            }
            if (GetComponent<Rigidbody>().IsSleeping() && diceRolling && verifyDiceFaces)
            {
                verifyDiceFaces = false;
                diceRolling = false;
                // Starts below any expected face height. Children without a DiceFace are skipped,
                // and on equal heights the earlier child keeps the result.
                var highestValue = -10.0f;
                for (int i = 0; i < transform.childCount; i++)
                {
                    var child = transform.GetChild(i);
                    if (highestValue < child.position.y)
                    {
                        var diceFace = child.GetComponent<DiceFace>();
                        if (diceFace != null)
                        {
                            highestValue = child.position.y;
                            result = diceFace.numberFace;
                        }
                    }
                }
                // Delays reporting and the reset so the settled die stays visible.
                StartCoroutine(Wait(1.5f));
            }
        }
        /// <summary>
        /// Unlike the overloads without a bool, this one also sets disableReset and re-arms
        /// verifyDiceFaces.
        /// </summary>
        public void PlayDice(bool disable)
        {
            verifyDiceFaces = true;
            disableReset = disable;
            result = 0;
            GetComponent<Rigidbody>().useGravity = true;
            roll_dice = false;
            cameraFollowDice.diceRoll = true;
        }
        /// <summary>
        /// Points DiceManager at the given label before the throw.
        /// </summary>
        public void PlayDice(UnityEngine.UI.Text label, bool disable)
        {
            verifyDiceFaces = true;
            disableReset = disable;
            DiceManager.Instance.SetLabel(label);
            result = 0;
            GetComponent<Rigidbody>().useGravity = true;
            roll_dice = false;
            cameraFollowDice.diceRoll = true;
        }
        public void PlayDice(UnityEngine.UI.Text label)
        {
            DiceManager.Instance.SetLabel(label);
            result = 0;
            GetComponent<Rigidbody>().useGravity = true;
            roll_dice = false;
            cameraFollowDice.diceRoll = true;
        }
        public void PlayDice()
        {
            result = 0;
            GetComponent<Rigidbody>().useGravity = true;
            roll_dice = false;
            cameraFollowDice.diceRoll = true;
        }
        /// <summary>
        /// Does nothing while disableReset is set, which leaves the die where it landed until
        /// ForceReset is called.
        /// </summary>
        public void ResetDice()
        {
            if (!disableReset)
            {
                roll_x = Random.Range(20f, 360f);
                roll_y = Random.Range(10f, 360f);
                roll_z = Random.Range(50f, 360f);
                transform.Rotate(new Vector3(roll_x, roll_y, roll_z));
                GetComponent<Rigidbody>().AddTorque(new Vector3(1900, 1500, 1400));
                GetComponent<Rigidbody>().useGravity = false;
                roll_dice = true;
                cameraFollowDice.diceRoll = false;
                CameraTransform.position = initialPositionCamera.position;
                transform.position = initialPositionDice.position;
                verifyDiceFaces = true;
                diceRolling = false;
                cameraFollowDice.Reset();
            }
        }
        public void ForceReset()
        {
            roll_x = Random.Range(20f, 360f);
            roll_y = Random.Range(10f, 360f);
            roll_z = Random.Range(50f, 360f);
            transform.Rotate(new Vector3(roll_x, roll_y, roll_z));
            GetComponent<Rigidbody>().AddTorque(new Vector3(1900, 1500, 1400));
            GetComponent<Rigidbody>().useGravity = false;
            roll_dice = true;
            cameraFollowDice.diceRoll = false;
            CameraTransform.position = initialPositionCamera.position;
            transform.position = initialPositionDice.position;
            verifyDiceFaces = true;
            diceRolling = false;
            cameraFollowDice.Reset();
        }

        /// <summary>
        /// Reports the value to DiceManager, then resets the die, waiting waitTime before each
        /// step.
        /// </summary>
        IEnumerator Wait(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            DiceManager.Instance.SetValue();
			yield return new WaitForSeconds(waitTime);
			ResetDice();
		}
        /// <summary>
        /// Deactivating and then calling Active runs OnEnable again, which re-randomises the die's
        /// start.
        /// </summary>
        public void Desactive()
        {
            gameObject.SetActive(false);
        }
        public void Active()
        {
            gameObject.SetActive(true);
        }
    }
}
