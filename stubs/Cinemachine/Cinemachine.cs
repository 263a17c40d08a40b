// Stand-in for Cinemachine (namespaces Cinemachine, Cinemachine.Utility): plain stand-in; cameras hold what the
// game sets and move nothing. The brain fires CinemachineCore.CameraUpdatedEvent each LateUpdate.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Timeline;

namespace Cinemachine
{
    public static class CinemachineCore
    {
        public static CinemachineBrain.BrainEvent CameraUpdatedEvent = new CinemachineBrain.BrainEvent();
        static CinemachineCore() { Engine.OnReset += () => CameraUpdatedEvent = new CinemachineBrain.BrainEvent(); }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public int m_Priority = 10;
        public Transform m_LookAt;
        public Transform m_Follow;
        public int Priority { get => m_Priority; set => m_Priority = value; }
        public Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        public Transform Follow { get => m_Follow; set => m_Follow = value; }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        // The pipeline stages (body, aim, noise) are components on this object or its children.
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>() ?? GetComponentInChildren<T>(true);
    }

    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        public AxisState m_XAxis = new AxisState { m_MaxSpeed = 300f };
        public AxisState m_YAxis = new AxisState { Value = 0.5f, m_MaxSpeed = 2f };
        public AxisState.Recentering m_YAxisRecentering;
        public AxisState.Recentering m_RecenterToTargetHeading;
    }

    [Serializable]
    public struct AxisState
    {
        public float Value;
        public float m_MaxSpeed;
        public float m_InputAxisValue;

        [Serializable]
        public struct Recentering
        {
            public bool m_enabled;
            /// <summary>
            /// Empty in this stub, so nothing moves, while Cinemachine's RecenterNow starts
            /// recentering the axis at once.
            /// </summary>
            public void RecenterNow() { }
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        [Serializable] public class BrainEvent : UnityEvent<CinemachineBrain> { }

        void LateUpdate() => CinemachineCore.CameraUpdatedEvent?.Invoke(this);
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineTrackedDolly : CinemachineComponentBase
    {
        public float m_PathPosition;
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    public class CinemachineCameraOffset : MonoBehaviour
    {
        public Vector3 m_Offset = Vector3.zero;
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        /// <summary>
        /// Empty in this stub, so no camera shakes, while Cinemachine sends an impulse to cameras
        /// that listen for impulses.
        /// </summary>
        public void GenerateImpulse() { }
    }

    public class CinemachineTrack : TrackAsset { }
}

namespace Cinemachine.Utility
{
    // Cinemachine.Utility holds math helpers the game imports but does not call.
    internal static class UtilityNamespace { }
}
