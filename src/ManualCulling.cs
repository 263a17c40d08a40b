/*
 * Hides a set of GameObjects while a collider tagged "PlayerZoneCollider" overlaps this object's
 * trigger, and shows them again when that collider leaves. The trigger callbacks route into
 * HideObjects and UnhideObjects, and both honour the ignore flag and the hidden flag so that each
 * transition happens only once. Hiding also requires canHide, which reads the game state and the
 * player's state from PlayerGlobalData.Instance. Update re-checks that condition every 15th frame
 * and unhides the objects if it no longer holds.
 */
using UnityEngine;
using Sirenix.OdinInspector;
public class ManualCulling : MonoBehaviour
{
    #region Properties

    private PlayerGlobalData _pgd;
    /// <summary>
    /// Lazily caches PlayerGlobalData.Instance; while Instance is null, every read retries the
    /// lookup.
    /// </summary>
    private PlayerGlobalData playerGlobalData
    { 
        get { 
            if (_pgd == null) { 
                _pgd = PlayerGlobalData.Instance;
                return _pgd;
            } else { 
                return _pgd;
            } 
        }
    }

    [FoldoutGroup("Config")]
    public bool ignore;
    [FoldoutGroup("Read-Only"), ReadOnly]
    public bool hidden;
    [FoldoutGroup("Config")]
    public GameObject[] rends;

    #endregion

    #region Unity Callbacks

    public void Update()
    {
        if (playerGlobalData == null) 
        { 
            return; 
        }

        // Runs only on frames 15, 30, 45 and so on, and reverts a hide once the game state or the
        // conversation rule forbids hiding.
        if (Time.frameCount % 15 == 0 && !canHide() && hidden)
        {
            Debug.Log("Not in playmode, UNHIDE " + gameObject.name);
            UnhideObjects();
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        if (rends != null) 
        {
            for (int i = 0; i < rends.Length; i++)
            {
                Gizmos.DrawLine(transform.position, rends[i].transform.position);
            }
        }
    }

    /// <summary>
    /// Deactivates the objects without setting hidden, so neither UnhideObjects nor the check in
    /// Update will bring them back.
    /// </summary>
    [Button("hide")]
    public void TestHide() 
    {
        for (int i = 0; i < rends.Length; i++)
        {
            rends[i].SetActive(false);
        }
    }

    [Button("show")]
    public void TestShow()
    {
        for (int i = 0; i < rends.Length; i++)
        {
            rends[i].SetActive(true);
        }
    }

    #endregion

    #region Public Methods

    private void HideObjects()
    {
        if (hidden || ignore) 
        { 
            return; 
        }

        if (playerGlobalData == null) 
        { 
            return; 
        }
        
        if (!canHide()) 
        { 
            return; 
        }

        // Any null entry in rends throws partway through, leaving hidden false while some objects
        // are already inactive.
        for (int i = 0; i < rends.Length; i++)
        {
            rends[i].SetActive(false);
        }
        hidden = true;
    }

    private void UnhideObjects()
    {
        if (!hidden || ignore) 
        { 
            return; 
        }

        for (int i = 0; i < rends.Length; i++)
        {
            rends[i].SetActive(true);
        }
        hidden = false;
    }

    public void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("PlayerZoneCollider"))
            HideObjects();
    }

    public void OnTriggerStay(Collider other)
    {
        // Reads the backing field rather than the property, so this does nothing until the
        // property has been read once, which Update does every frame.
        if (_pgd == null) { return; }
        if (other.CompareTag("PlayerZoneCollider"))
            if(canHide())
            HideObjects();
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("PlayerZoneCollider"))
            UnhideObjects();
    }

    /// <summary>
    /// True when GAMESTATE is Game, map or the enum's default value, and the player is not
    /// inConversation. It needs a non-null playerGlobalData, which every caller checks first.
    /// </summary>
    public bool canHide() 
    {
        return (playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.Game ||
                playerGlobalData.GAMESTATE == default(PlayerGlobalData.GameState) ||
                playerGlobalData.GAMESTATE == PlayerGlobalData.GameState.map) &&
               !(playerGlobalData.PLAYER.currentPlayerState == MousePlayerController.PlayerState.inConversation);
    }

    #endregion
}
