using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise
{
    /// <summary>
    /// A floating "+N" label. On the map it rises from a point and faces the given camera; on the
    /// UI it appears beside a target (left, right or centred) and drifts up. Either way it
    /// destroys itself when the motion ends.
    /// </summary>
    public class ResourceNumberQuantity : FloatingToken
    {
        private const float BOARD_RISE = 1f;
        private const float UI_OFFSET = 100f;
        private const float UI_RISE = 50f;
        private const float UI_TIME = 1f;

        public Text textValue;

        /// <summary>
        /// Rises one unit from position over time seconds.
        /// </summary>
        public void UpValueBoard(Vector3 position, float time)
        {
            StartCoroutine(Move(position, position + new Vector3(0f, BOARD_RISE, 0f), time));
        }

        /// <summary>
        /// Direction 0 puts the label left of position, 1 right of it, any other value on it.
        /// </summary>
        public void SpawValue2D(Vector3 position, int direction, string text)
        {
            textValue.text = text;

            Vector3 start = position;
            if (direction == 0)
            {
                start.x -= UI_OFFSET;
            }
            else if (direction == 1)
            {
                start.x += UI_OFFSET;
            }

            StartCoroutine(Move(start, start + new Vector3(0f, UI_RISE, 0f), UI_TIME));
        }
    }
}
