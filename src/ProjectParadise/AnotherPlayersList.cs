/*
 * Every frame, sets the list's height to its starting height plus 175 units per child; a start of
 * 100 with 4 rows gives 800.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class AnotherPlayersList : MonoBehaviour
    {


        private float initialy;

        void Start()
        {
            initialy = GetComponent<RectTransform>().sizeDelta.y;
        }

        void Update()
        {
           
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, initialy + (this.transform.childCount * 175));
        }
    }

}
