/*
 * Widens the grid once at start by 420 units per row of two children; 5 children make 3 rows and
 * add 1260 to the width.
 */
using UnityEngine;

namespace ProjectParadise
{
    public class AvatarGrid : MonoBehaviour
    {
        #region Private Parameters
        private const int offSet = 420;
        private const int initialSize = 635;

        private int numberOfRows;
        #endregion

        #region hidden functions

        void Start()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                if (i % 2 == 0)
                {
                    numberOfRows++;
                }
            }
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x + (numberOfRows * offSet), GetComponent<RectTransform>().sizeDelta.y);
        }

        public void Back()
        {
        }

        public void Next()
        {
        }
        #endregion
    }
}
