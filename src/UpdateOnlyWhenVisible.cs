using UnityEngine;

//can be put on light bulbs that are collapsed into a single mesh
//or on the root of an entire room to avoid rendering lights not in sight of the player
public class UpdateOnlyWhenVisible : MonoBehaviour
{

    [SerializeField]
    private MonoBehaviour target;

    /// <summary>
    /// Unity calls this when no camera renders this object's renderer, so it needs a Renderer on
    /// the same GameObject.
    /// </summary>
    private void OnBecameInvisible()
    {
        target.enabled = false;
    }

    private void OnBecameVisible()
    {
        target.enabled = true;
    }
}
