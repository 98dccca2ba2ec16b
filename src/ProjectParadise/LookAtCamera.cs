/*
 * Turns this object to face a target, re-aiming only in frames where the target's position has
 * changed since the last aim.
 */
using UnityEngine;




namespace ProjectParadise
{
    class LookAtCamera : MonoBehaviour
    {
        private Transform _transform;
        [SerializeField] private Transform _target;

        private Vector3 _oldLookPosition;


        void Start()
        {
            _transform = transform;
            // A distant starting value, so the first Update aims at the target unless it sits
            // exactly at that point.
            _oldLookPosition = new Vector3(1000f, 1000f, 1000f);
        }

 
        void Update()
        {
            // Only the target's movement triggers a re-aim; if this object moves or the target
            // only rotates, the rotation is not updated.
            if (_target.position == _oldLookPosition) return;
            SetRotation();
            _oldLookPosition = _target.position;
        }


        private void SetRotation()
        {
            _transform.LookAt(_target);
        }
    }
}
