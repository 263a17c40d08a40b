/*
 * Moves the player to checkpoints taken from this object's direct children, and can jump to the
 * first one at Start unless a new game is starting.
 */
using System.Collections.Generic;
using UnityEngine;

public class Debug_Teleport : MonoBehaviour
{
    private MousePlayerController player;
    public List<Transform> Checkpoints = new List<Transform>();
    public bool teleportAtStart = false;

    // Start is called before the first frame update
    void Start()
    {
        player = PlayerGlobalData.Instance.PLAYER;

        // Inspector entries are discarded, so the list always mirrors the children in hierarchy
        // order.
        Checkpoints.Clear();


        foreach (Transform t in transform)
        {
            Checkpoints.Add(t);
        }

        if(teleportAtStart && !PlayerGlobalData.Instance.isNewGame)
        {
            
            Teleport(Checkpoints[0]);
        }

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Teleport(Transform target)
    {

        if(target == null)
        {
            return;
        }
        player.transform.position = target.position;
        player.transform.rotation = target.rotation;
        player.ForwardHelper.transform.localRotation = Quaternion.identity;
        // Sets the turner's stored yaw to the new facing.
        player._VelocityTurner.currentYRotation = target.rotation.eulerAngles.y;
        
        
    }

    public int teleportToNextCheckPoint(int i)
    {
        // Wraps past the end: with 3 checkpoints, i = 2 becomes 3, which exceeds 2, so it resets
        // to 0; the caller keeps the returned index.
        i +=1;
        if(i > Checkpoints.Count -1)
        {
            i = 0;
        }
        Teleport(Checkpoints[i]);
        return i; 
    }


}
