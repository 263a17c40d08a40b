/*
 * Pin reference for moving objects. Every frame it copies a target's world position into the
 * PinData, and also its negated yaw unless rotate is off.
 */
using UnityEngine;

namespace Map.Pins
{
    public class PinRefDynamic : PinRef
    {
        public Transform targetTransformPos;
        public Transform targetTransformRot;

        public bool rotate = true;

        /// <summary>
        /// Targets left empty in the Inspector fall back to this object's own transform.
        /// </summary>
        public void Awake()
        {
            if (targetTransformPos == null)
            {
                targetTransformPos = transform;
            }

            if (targetTransformRot == null)
            {
                targetTransformRot = transform;
            }
        }

        private void Update()
        {
            
            if (rotate)
            {
                PinData.SetAngle(-targetTransformRot.rotation.eulerAngles.y);
            }
            
            PinData.SetLocation(targetTransformPos.position);
        }
    }
}
