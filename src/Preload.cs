/*
 * Runs the boot splash. It creates the saves folder under the persistent data path, fades in the
 * logo, loads build scenes 1 and then 2 additively, and waits until at least four seconds have
 * passed since launch. Then it fades out and unloads scene 0.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class Preload : MonoBehaviour
{
    public CanvasGroup TelrerixLogo;
    public CanvasGroup Background;
    /// <summary>
    /// Compared with Time.realtimeSinceStartup, so it counts from application launch, not from when
    /// Start began.
    /// </summary>
    float minSplashTime = 4f;
    // Use this for initialization
    IEnumerator Start()
    {
        if (!Directory.Exists(Application.persistentDataPath + "/saves"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/saves");
        }


        Background.alpha = 1.0f;
        TelrerixLogo.alpha = 0.0f;

        yield return new WaitForSeconds(1);
        Debug.Log("Start preload process");

        TelrerixLogo.transform.localScale = Vector3.one * 0.95f;
        TelrerixLogo.transform.DOScale(Vector3.one, 1).SetEase(Ease.InOutQuad);
        TelrerixLogo.DOFade(1, 1.5f);



        yield return new WaitForSeconds(1.5f);




        // Scene 1 must finish loading before scene 2 starts, so the persistent scene's objects
        // exist before the main menu loads.
        AsyncOperation asyncOp = SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);
        while (!asyncOp.isDone)
        {
            Debug.Log("Loading Persistent=" + asyncOp.progress + "%");
            yield return null;
        }

        Debug.Log("Loading Persistent DONE");

        asyncOp = SceneManager.LoadSceneAsync(2, LoadSceneMode.Additive);

        yield return new WaitForEndOfFrame();
        while (!asyncOp.isDone)
        {
            Debug.Log("Loading MainMenu=" + asyncOp.progress + "%");
            yield return null;
        }


        // Example: if both loads finish at 3.2 seconds, this waits about 0.8 more; after 4 seconds
        // it does not wait.
        while (Time.realtimeSinceStartup < minSplashTime)
        {
            Debug.Log(string.Format("waiting for min splash time = {0}/{1}", Time.realtimeSinceStartup, minSplashTime));
            yield return null;
        }

        Debug.Log("Loading MainMenu DONE");

        TelrerixLogo.DOFade(0, 0.5f);
        yield return new WaitForSeconds(0.5f);
        Background.DOFade(0, 1);
        yield return new WaitForSeconds(2);



        // Tweens are killed before unloading so none keep running on objects destroyed with scene
        // 0.
        TelrerixLogo.DOKill();
        TelrerixLogo.transform.DOKill();
        Background.DOKill();

        Debug.Log("Unloading Preload");
        SceneManager.UnloadSceneAsync(0);
    }

    public void Update()
    {
        Cursor.visible = false;
    }
}
