/*
 * Runs a digit-entry answer panel inside a dialogue: the player moves between UI_NumberSelector
 * digits, changes their values, and then submits or cancels. Show is a coroutine that picks the
 * four-digit or price selector set, resets it, and holds input off for a short delay.
 * OnNumberUpdated rebuilds the entered number from each selector's currentValue and writes whether
 * it equals the awaited answer into the Lua variable Quest.Question. Submitting highlights the
 * digits, writes that result again, and after one second hides the panel and sends the sequencer
 * message ValidateAnswer. Cancelling stops the conversation and asks the current minigame to
 * cancel.
 */
using DG.Tweening;
using InControl;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UI_NumberResponseMenu : MonoBehaviour
{
    /// <summary>
    /// Points at either defaultSelectors or priceSelectors, chosen by Show; index and
    /// selectedNumber always refer into this array.
    /// </summary>
    UI_NumberSelector[] currentSelectors;
    public UI_NumberSelector selectedNumber;
    [HideInInspector] public int index;
    /// <summary>
    /// Input cooldown: any handled move, submit or cancel resets currentDelay to 0. Input is then
    /// ignored until delay (0.1 s) of unscaled time has built up again.
    /// </summary>
    float currentDelay = 1f;
    float delay = 0.1f;

    [HideInInspector] public bool canValidate=true;

    /// <summary>
    /// Written by OnNumberUpdated; for example, selector values 0, 4, 2, 7 concatenate to "0427",
    /// which parses to 427.
    /// </summary>
    public int currentResponse;
    public int awaitedResponse;
    public CharacterActionsSet PlayerInputs;

    public Button BTN_Validate, BTN_Cancel;
    MenuActionsSet _menuInputs;

    [HideInInspector] public bool isInExitSeq;

    [Title("specials selectors")]
    public GameObject DefaultSelectorsContainer;
    public GameObject PriceSelectorsContainer;
    public UI_NumberSelector[] defaultSelectors;
    public UI_NumberSelector[] priceSelectors;
    public CanvasGroup canvasGroup;

    public GameObject UI_buttons;
    public GameObject MouseUI;
    private void Start()
    {
        PlayerInputs = PlayerGlobalData.Instance.PLAYER.PlayerInputs;
    }

    /// <summary>
    /// _menuInputs stays null until the first Show, so Update does nothing before the panel has
    /// been shown once.
    /// </summary>
    public void Update()
    {
        if (canValidate == false) return;

        if (isInExitSeq == true) return;

        if (_menuInputs == null) return;

        //mouseUI
        MouseUI.gameObject.SetActive((PlayerGlobalData.Instance.UsingKeyboard == false && PlayerGlobalData.Instance.ControllerInputs == false && isInExitSeq == false &&canValidate==true));

        
        if (currentDelay < delay)
        {
            // Unscaled time keeps the cooldown running even if the game is paused with timeScale
            // 0.
            currentDelay += Time.unscaledDeltaTime;
            return;
        }

        // A stick or trigger must pass 70% deflection before a direction counts as pressed.
        _menuInputs.MoveLeft.StateThreshold = 0.7f;
        _menuInputs.MoveUp.StateThreshold = 0.7f;
        _menuInputs.MoveDown.StateThreshold = 0.7f;
        _menuInputs.MoveRight.StateThreshold = 0.7f;

        // Only one direction is handled per frame, in the order up, down, right, left. Submit and
        // cancel are still checked in the same frame.
        if (_menuInputs.MoveUp.WasPressed)
        {
            selectedNumber.Increment();
            currentDelay = 0;
        }
        else
        if (_menuInputs.MoveDown.WasPressed)
        {
            selectedNumber.Decrement();
            currentDelay = 0;
        } 
        else if (_menuInputs.MoveRight.WasPressed)
        {
            SelectRight();
            currentDelay = 0;
        }
        else
        if (_menuInputs.MoveLeft.WasPressed)
        {
            SelectLeft();
            currentDelay = 0;
        }


        if (_menuInputs.Submit.WasPressed)
        {
            ValidateResponse();
            currentDelay = 0;
            return;
        } 

        if (_menuInputs.Cancel.WasPressed)
        {
            CancelResponse();
            currentDelay = 0;
            return;
        }
    }

    /// <summary>
    /// Wraps around: with four selectors, moving left from index 0 goes to index 3.
    /// </summary>
    void SelectLeft()
    {
        selectedNumber.Deselect(); 
        
        hasmoved = true;
        index--;
        if (index < 0)
        {
            index = currentSelectors.Length - 1;
        }
        selectedNumber = currentSelectors[index];
        selectedNumber.Select();
    }

    /// <summary>
    /// Wraps around: with four selectors, moving right from index 3 goes back to index 0.
    /// </summary>
    void SelectRight()
    {
        selectedNumber.Deselect(); hasmoved = true;
        index++;
        if (index > currentSelectors.Length - 1)
        {
            index = 0;
        }
        selectedNumber = currentSelectors[index];
        selectedNumber.Select();
    }

    /// <summary>
    /// isInExitSeq is set first so Update ignores input during setup. Unknown selector types fall
    /// back to the four-digit set.
    /// </summary>
    public IEnumerator Show(int awaited, NumberSelectorType type)
    {
        isInExitSeq = true;
        canvasGroup.alpha = 0;

        gameObject.SetActive(true);

        switch (type)
        {
            case NumberSelectorType.four:
                currentSelectors = defaultSelectors;
                DefaultSelectorsContainer.gameObject.SetActive(true);
                PriceSelectorsContainer.gameObject.SetActive(false);
                break;
            case NumberSelectorType.threePrice:
                DefaultSelectorsContainer.gameObject.SetActive(false);
                PriceSelectorsContainer.gameObject.SetActive(true);
                currentSelectors = priceSelectors;
                break;

            default:
                currentSelectors = defaultSelectors;
                DefaultSelectorsContainer.gameObject.SetActive(true);
                PriceSelectorsContainer.gameObject.SetActive(false);
                break;
        }

        for (int i = 0; i < currentSelectors.Length; i++)
        {
            currentSelectors[i].Deselect();
            currentSelectors[i].ResetValue();
        }
        awaitedResponse = awaited;

        index = 0;
        hasmoved = false;
        selectedNumber = currentSelectors[index];
        selectedNumber.Select();
        for (int i = 0; i < currentSelectors.Length; i++)
        {
            defaultSelectors[i].Start();
        }
        

        // Resets the answer flag so a true left from an earlier question cannot count for this
        // one.
        DialogueLua.SetVariable("Quest.Question", false);

        _menuInputs = PlayerGlobalData.Instance.UIMANAGER.MenuInputs;

        canvasGroup.alpha = 1;
        yield return null;
        // The first yield waits one frame and the second waits 0.25 s of scaled time before input
        // is enabled.
        yield return new WaitForSeconds(0.25f);

        // Starting above delay (0.25 > 0.1) lets the first input after opening register
        // immediately.
        currentDelay = 0.25f;
        canValidate = true;
        isInExitSeq = false;
        UI_buttons.SetActive(true);
    }

    /// <summary>
    /// Only the selector containers and buttons are hidden. StopAllCoroutines also halts a pending
    /// Show coroutine, so a cancel during setup leaves input disabled.
    /// </summary>
    public void Hide()
    {
        DefaultSelectorsContainer.gameObject.SetActive(false);
        PriceSelectorsContainer.gameObject.SetActive(false);
        UI_buttons.SetActive(false);
        StopAllCoroutines();
    }

    /// <summary>
    /// Sets isInExitSeq so Update ignores input from this point on.
    /// </summary>
    public void CancelResponse()
    {
        MouseUI.gameObject.SetActive(false);
        isInExitSeq = true;
        Hide();
        DialogueManager.StopConversation();
        PlayerGlobalData.Instance.currentMinigame.CancelMinigameRequest();
    }

    /// <summary>
    /// canValidate is cleared before the exit sequence starts, so a second submit cannot start it
    /// again.
    /// </summary>
    public void ValidateResponse()
    {
        if (canValidate == false) return;
        // Submit is refused until the player has moved between digits at least once since Show.
        if (hasmoved == false) return;

        canValidate = false;
        MouseUI.gameObject.SetActive(false);
        UI_buttons.SetActive(false);
        StartCoroutine(ValidateResponseExitSeq());
    }
    bool hasmoved = false;
    /// <summary>
    /// The Lua flag is written again from currentResponse just before the answer message. The
    /// message is sent after the 1 s scaled-time wait, once the panel is hidden.
    /// </summary>
    private IEnumerator ValidateResponseExitSeq()
    {
        isInExitSeq = true;

        for (int i = 0; i < currentSelectors.Length; i++)
        {
            currentSelectors[i].Highlight();
        }

        print ("current = " + currentResponse + " / awaited = " + awaitedResponse);

        if (currentResponse == awaitedResponse)
        {
            DialogueLua.SetVariable("Quest.Question", true);
        }
        else
        {
            DialogueLua.SetVariable("Quest.Question", false);
        }

        yield return new WaitForSeconds(1f);
        Hide();
        Sequencer.Message("ValidateAnswer");
    }

    /// <summary>
    /// int.Parse drops leading zeros, so "0427" gives 427 and must match an awaitedResponse of 427.
    /// </summary>
    public void OnNumberUpdated()
    {
        string outputvalue = "";
        for (int i = 0; i < currentSelectors.Length; i++)
        {
            outputvalue += currentSelectors[i].currentValue;
        }

        currentResponse = int.Parse(outputvalue);

        if (currentResponse == awaitedResponse)
        {
            DialogueLua.SetVariable("Quest.Question", true);
          
        }
        else
        {

            DialogueLua.SetVariable("Quest.Question", false);
         
        }
    }
}
/// <summary>
/// four selects defaultSelectors and threePrice selects priceSelectors in Show.
/// </summary>
public enum NumberSelectorType
{
    four,threePrice
}
