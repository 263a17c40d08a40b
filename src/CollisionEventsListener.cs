/*
 * Relays this object's physics collision and trigger callbacks to subscribers as C# events, but
 * only for contacts with objects tagged Player and only while sending is enabled. Each event
 * passes this listener as its first argument, so one handler subscribed to several listeners can
 * tell which one fired. A Rigidbody is added as a required component, since Unity sends these
 * callbacks only when one of the pair has a rigidbody.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class CollisionEventsListener : MonoBehaviour
{

    /// <summary>
    /// Each event starts with an empty handler, so raising it with no subscribers does nothing
    /// instead of throwing.
    /// </summary>
    public event Action<CollisionEventsListener, UnityEngine.Collision> onCollisionEnter = (CollisionEventsListener a, UnityEngine.Collision b) => { };
    public event Action<CollisionEventsListener, UnityEngine.Collision> onCollisionExit = (CollisionEventsListener a, UnityEngine.Collision b) => { };
    public event Action<CollisionEventsListener, UnityEngine.Collision> onCollisionStay = (CollisionEventsListener a, UnityEngine.Collision b) => { };

    public event Action<CollisionEventsListener, Collider> onTriggerEnter = (CollisionEventsListener a, Collider b) => { };
    public event Action<CollisionEventsListener, Collider> onTriggerExit = (CollisionEventsListener a, Collider b) => { };
    public event Action<CollisionEventsListener, Collider> onTriggerStay = (CollisionEventsListener a, Collider b) => { };


    public void CanSendMessage(bool b)
    {
        canSendMessage = b;
    }
    /// <summary>
    /// When false, every callback below returns before the tag check; Debug_TeleportTrigger
    /// switches it through CanSendMessage.
    /// </summary>
    public bool canSendMessage = true;
       

    #region message bacj to parent
  
    private void OnCollisionEnter(UnityEngine.Collision collision)
    {
        if (!canSendMessage) {
            return;
        }

        if (collision.gameObject.CompareTag("Player"))
        {
            onCollisionEnter?.Invoke(this, collision);
        }

    }

    private void OnCollisionExit(UnityEngine.Collision collision)
    {
        if (!canSendMessage)
        {
            return;
        }
        if (collision.gameObject.CompareTag("Player"))
        {
            onCollisionExit?.Invoke(this, collision);
        }

    }

    /// <summary>
    /// Stay callbacks repeat every physics step while the contact lasts, so subscribers get a
    /// stream of calls, not one.
    /// </summary>
    private void OnCollisionStay(UnityEngine.Collision collision)
    {
        if (!canSendMessage)
        {
            return;
        }
        if (collision.gameObject.CompareTag("Player"))
        {
            onCollisionStay?.Invoke(this, collision);
        }

    }



    private void OnTriggerEnter(Collider other)
    {
        if (!canSendMessage)
        {
            return;
        }
        if (other.gameObject.CompareTag("Player"))
        {
            onTriggerEnter?.Invoke(this, other);
        }

    }

    private void OnTriggerExit(Collider other)
    {
        if (!canSendMessage)
        {
            return;
        }
        if (other.gameObject.CompareTag("Player"))
        {
            onTriggerExit?.Invoke(this, other);
        }

    }

    private void OnTriggerStay(Collider other)
    {
        if (!canSendMessage)
        {
            return;
        }
        if (other.gameObject.CompareTag("Player"))
        {
            onTriggerStay?.Invoke(this, other);
        }

    }

    #endregion

}
