/*
 * Shows or hides an object by how close it is to the player, and switches a light's shadows to
 * match. Start waits two end-of-frame yields and then caches the MousePlayerController transform.
 * Until then, Update does nothing. After that, every 15th frame CheckDistance compares the
 * distance against the radius and calls Show or Hide. With doOnce, the first check of either kind
 * sets _didIt, which stops all later checks.
 */
using UnityEngine;
using System.Collections;

public class ActivateDistance : MonoBehaviour
{
    Transform player;
    public float distance;
    public GameObject Visual;

    public bool Active;

    public bool doOnce;


    public int frameSkips = 15;

    bool _didIt;


    public Light showCulledLight;

    IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        player = FindObjectOfType<MousePlayerController>().transform;

    }
    public void Update()
    {
        if (player == null)
        {
            return;
        }
        if (doOnce && _didIt) return;
        // Runs only on frames 15, 30, 45 and so on.
        if (Time.frameCount % 15 == 0)
        {
            CheckDistance();
        }
    }
    public void CheckDistance()
    {
        // The test is strict, so a player at exactly distance counts as out of range and gets
        // Hide.
        if (Vector3.Distance(transform.position, player.position) < distance)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    void Show()
    {
        if (doOnce)
        {
            _didIt = true;
        }
        Active = true;



        if (showCulledLight != null)
        {
            showCulledLight.shadows = LightShadows.Hard;
        }

        if (Visual == null)
        {
            return;
        }
        // Skips SetActive when Visual already counts as active in the hierarchy.
        if (Visual.activeInHierarchy)
        {
            return;
        }
        Visual.SetActive(true);
    }

    void Hide()
    {
        if (doOnce)
        {
            _didIt = true;
        }
        Active = false;

        if (showCulledLight != null)
        {
            showCulledLight.shadows = LightShadows.None;
        }


        if (Visual == null)
        {
            return;
        }
        if (Visual.activeInHierarchy == false)
        {
            return;
        }
        Visual.SetActive(false);
    }


    void OnDestroy()
    {

        CancelInvoke("CheckDistance");
    }


    // Debug


    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1, 0, 0, 0.2f);
        // A translucent red sphere with radius distance shows the trigger range in the editor.
        Gizmos.DrawSphere(transform.position, distance);
    }

    void DidOnce()
    {
        enabled = false;
    }







}
