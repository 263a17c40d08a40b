/*
 * Enables or disables every collider in the array at once; a null entry throws partway through the
 * loop.
 */
using UnityEngine;

public class ToggleColliders : MonoBehaviour
{
    public Collider[] colliders;

    public void DisableColliders()
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }
    }

    public void EnableColliders()
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = true;
        }
    }
}
