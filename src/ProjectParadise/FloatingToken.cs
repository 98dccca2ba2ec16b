using System.Collections;
using UnityEngine;

namespace ProjectParadise
{
    /// <summary>
    /// What the flying resource tokens and "+N" labels share: they face the given camera and move
    /// in straight lines on the frame clock.
    /// </summary>
    public abstract class FloatingToken : MonoBehaviour
    {
        private Camera _camera;

        public void SetCamera(Camera camera)
        {
            _camera = camera;
        }

        private void LateUpdate()
        {
            if (_camera != null)
            {
                transform.rotation = _camera.transform.rotation;
            }
        }

        /// <summary>
        /// Travels from one point to the other, then destroys the object.
        /// </summary>
        protected IEnumerator Move(Vector3 from, Vector3 to, float time)
        {
            yield return StartCoroutine(Travel(from, to, time));
            Destroy(gameObject);
        }

        protected IEnumerator Travel(Vector3 from, Vector3 to, float time)
        {
            float elapsed = 0f;
            transform.position = from;
            while (elapsed < time)
            {
                yield return null;
                elapsed += Time.deltaTime;
                transform.position = Vector3.Lerp(from, to, elapsed / time);
            }
        }
    }
}
