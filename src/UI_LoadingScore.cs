/*
 * Shows a one-line summary of happiness, energy and lightbulbs with sprite icons, 0.2 s after
 * start. It shows nothing when returning to the title, on a new game, when the three values add up
 * to zero or less, or when the story flag is below 3. Before the game has started, the lightbulb
 * count comes from summaryData; afterwards it comes from the live lightbulb tracker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.UnityGUI;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class UI_LoadingScore : MonoBehaviour
{

    public TextMeshProUGUI txt;
    public GameObject txtContainer;
    public IEnumerator Start() {
        yield return new WaitForSeconds(0.2f);
        DisplayScore();
    }

    public void DisplayScore() {
        // Hidden by default; only the final else branch turns it back on.
        txtContainer.gameObject.SetActive(false);

        if (PlayerGlobalData.Instance != null) {
      
               
                if (PlayerGlobalData.Instance.goingBackToTitle  || PlayerGlobalData.Instance.isNewGame) {
                    return;
                }
                int lb = 0;
                // If summaryData is null before the game starts, lb stays 0.
                if (!PlayerGlobalData.Instance.hasStarted) {
                    //if the game hasn't started yet
                    if (PlayerGlobalData.Instance.summaryData != null) {
                        lb = PlayerGlobalData.Instance.summaryData.lightulb;  
                    }
                } else {
                    lb = PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound();
                }

                
                int _happiness = PlayerGlobalData.Instance.HAPPINESS;
                int _energy = PlayerGlobalData.Instance.ENERGY;

                // Example: happiness 0, energy 0 and 0 lightbulbs hides the line; any positive
                // total with story flag 3 or more shows it.
                if (_happiness + _energy + lb <= 0 || PlayerGlobalData.Instance.GetStoryFlag() < 3) {
                    txtContainer.gameObject.SetActive(false);
                    return;
                } else {
                    // The sprite indices select icons from the text's sprite asset. Values are
                    // padded, so 3 becomes "03" and 12 stays "12".
                    txt.text = string.Format("<sprite=1> {0}     <sprite=0> {1}     <sprite=4> {2}",formatStringInt(_happiness),formatStringInt(_energy),formatStringInt(lb));
                    txtContainer.gameObject.SetActive(true);
                    return;
                }
        }
    }

    string formatStringInt(int n) {
        // Numbers below ten get one leading zero; ten and above are returned unchanged.
        if (n < 10) {
            return "0"+n.ToString();
        } 
        return n.ToString();
    }

}
