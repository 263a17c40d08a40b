/*
 * Spins the object around its up axis while the player moves in popcorn mode, playing squeaks at
 * random intervals, and resets the rotation when the player stops or movement is overridden.
 * Nothing happens during conversations or outside the game state.
 */
using System;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

public class PopcornMode : MonoBehaviour
{
    public bool popcornModeActivated;
    public MousePlayerController _player;
   
    public float speed = 1500;
    public float currentDir = 1;
    
    [SoundGroup]
    public string squeak;
    float currentSqueakDelay = 0.1f;
    public float timeSinceLastSqueak;
    public Vector2 minMaxSqueakDelay;
    
    bool isRotating;
    void Update()
    {
        if (!popcornModeActivated) return;
        
        if (_player.currentPlayerState == MousePlayerController.PlayerState.inConversation || PlayerGlobalData.Instance.GAMESTATE != PlayerGlobalData.GameState.Game)
        {
            return;
        }
    
        if (_player.OVERRIDEMOVEMENT || !_player.canPopCorn)
        {
            transform.localRotation = Quaternion.identity;
            return;
        }

        // 0.2 is a squared speed, about 0.45 units per second.
        if (_player.GetVelocity().sqrMagnitude >= 0.2)
        {
            isRotating = true;
            // Vector3.Angle returns 0 to 180 and Mathf.Sign gives 1 for zero, so currentDir ends
            // up 1.
            currentDir = Mathf.Sign(Vector3.Angle(_player.transform.forward, _player.GetVelocity().normalized));
            Rotate();
            timeSinceLastSqueak += Time.deltaTime;
            if (timeSinceLastSqueak >= currentSqueakDelay)
            {
                DoSqueak();
            }
        }
        else if(isRotating)
        {
            ResetRot();
        }
    }

    void DoSqueak()
    {
        MasterAudio.PlaySound3DAtTransform(squeak, transform);
        timeSinceLastSqueak = 0;
        // The next gap is drawn between minMaxSqueakDelay.x and .y.
        currentSqueakDelay = UnityEngine.Random.Range(minMaxSqueakDelay.x, minMaxSqueakDelay.y);
    }

    void Rotate()
    {
        // speed is in degrees per second: 1500 turns 25 degrees in a 1/60 s frame.
        transform.Rotate(Vector3.up * Time.deltaTime * speed * currentDir);
    }
    
    void ResetRot()
    {
        isRotating = false;
        transform.localRotation = Quaternion.identity;
    }
    
}
