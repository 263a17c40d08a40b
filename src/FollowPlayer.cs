/*
 * Each physics step places this object at the player's position plus Offset, caching the player's
 * transform once it is found.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour
{
    public Vector3 Offset = Vector3.zero;


    Transform player;

    public void FixedUpdate()
    {
        if(player == null)
        {
            player = PlayerGlobalData.Instance.PLAYER.transform;
        }

        transform.position = player.position + Offset;

    }
}
