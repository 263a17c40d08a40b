/*
 * Builds and drives the scrollable note journal list. Show takes the menu inputs from UI_Manager
 * and rebuilds rows in InitEntries from every NotesManager entry whose state is Show or Answered.
 * It then selects the first row or shows the empty placeholder. Update polls those inputs behind a
 * short unscaled cool-down and moves currentIndex with wraparound. SelectEntry keeps a single
 * highlighted row and centers it on the next frame's end. Zoom and HideZoom open and close a full
 * picture overlay and set the pause view's canScrollPages and isInPopup flags, which Hide also
 * restores if the view closes mid-zoom.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class UI_NoteJournalViewManager : MonoBehaviour
{
    public UI_Manager _manager;
    public NotesManager _noteManager;
    public PlayerGlobalData gameManager;
    public MenuActionsSet MenuInputs;


    public UI_NoteJournalEntry entryPrefab;

    public List<UI_NoteJournalEntry> entries;

    public RectTransform[] entriesRect;

    UI_NoteJournalEntry selectedEntry;

    public ScrollRectFocusSelection scrollSnap;
    public int currentIndex;

    public RectTransform rect;
    
    public GameObject empty;
    public UnityEngine.Audio.AudioMixer masterMixer;

    public Transform EntriesRoot;

    public NoteJournalEntryData[] EntriesData;


    public CanvasGroup zoomCanvas;
    public Image clueImage;

    float currentDelay;

    public bool isInZoom;

    public float delayBetweenInputs = 0.01f;


    public void Show()
    {
        if (_manager != null)
        {
            MenuInputs = _manager.MenuInputs;
        }

        // Rows are rebuilt before the panel is activated, so SelectEntry(0) below finds the fresh
        // list.
        InitEntries();

        gameObject.SetActive(true);

        // Starting at 1.0 counts the cool-down as already elapsed for any delayBetweenInputs up to
        // one second, so the first frame reads input.
        currentDelay = 1.0f;

        if (entries.Count > 0)
        {
            SelectEntry(0);
            empty.gameObject.SetActive(false);
        }
        else
        {
            empty.gameObject.SetActive(true);
        }
    }

    public void InitEntries()
    {
        //destroy objects that were created with the startup delay
        foreach (Transform child in EntriesRoot)
        {
            // Destroy takes effect at the end of the frame, so old rows still sit under
            // EntriesRoot while new ones are added. Only the new ones go into the rebuilt entries
            // list.
            Destroy(child.gameObject);
        }

        entries = new List<UI_NoteJournalEntry>();

        foreach (NoteJournalEntryData _ in _noteManager.JournalEntries.Values)
        {
            NotesManager.EntryState state = _noteManager.GetNoteState(_);

            if (state == NotesManager.EntryState.Show || state == NotesManager.EntryState.Answered)
            {
                var entry = Instantiate(entryPrefab.gameObject, EntriesRoot).GetComponent<UI_NoteJournalEntry>();
                // The answer shows only when the note is Answered and the UI manager's
                // hideClueAnswers is off.
                entry.InitData(_, (state == NotesManager.EntryState.Answered && !_manager.hideClueAnswers), this);
                entries.Add(entry);
            }
        }

        // entriesRect matches entries index for index. SelectUp and SelectDown wrap on its length,
        // and SelectFromMouse finds a row's index by matching its rect.
        entriesRect = new RectTransform[entries.Count];
        for (int i = 0; i < entriesRect.Length; i++)
        {
            entriesRect[i] = entries[i].rect;
        }
    }

    public IEnumerator GoToPanel(int go)
    {
        // Waiting until the end of the frame lets the layout place newly created rows before the
        // scroll centers on one.
        yield return new WaitForEndOfFrame();
        scrollSnap.CenterOnItem(entriesRect[go]);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        // Turning the component off stops Update from polling inputs while hidden.
        enabled = false;

        //destroy objects that were created with the startup delay
        foreach (Transform child in EntriesRoot)
        {
            Destroy(child.gameObject);
        }

        if (isInZoom || zoomCanvas.gameObject.activeSelf)
        {
            isInZoom = false;
            PlayerGlobalData.Instance.UIMANAGER.pauseView.canScrollPages = true;
            PlayerGlobalData.Instance.UIMANAGER.isInPopup = false;
            zoomCanvas.alpha = 0;
            clueImage.sprite = null;
            zoomCanvas.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // With no rows, no input is read, so SelectUp, SelectDown and Submit never index an empty
        // list.
        if (entries.Count <= 0)
            return;

        #region delaying inputs posibility
        // After a move, currentDelay is 0. With the default 0.01 at 60 fps (about 0.0167 s a
        // frame), the next frame only adds time and the one after accepts input, so a held
        // direction moves every second frame.
        if (currentDelay < delayBetweenInputs)
        {
            currentDelay += Time.unscaledDeltaTime;
            return;
        }
        #endregion

        #region setting map action threshold
        var up = MenuInputs.MoveUp;
        var down = MenuInputs.MoveDown;
        // An analog push must reach 0.7 before MoveUp or MoveDown counts as pressed.
        up.StateThreshold = 0.7f;
        down.StateThreshold = 0.7f;
        #endregion

        if (isInZoom)
        {
            // Submit counts only on a new press, so the press that opened the picture does not
            // close it. Cancel and Close use IsPressed, but isInZoom turns false at once, so
            // HideZoom starts only once.
            if (MenuInputs.Submit.WasPressed || MenuInputs.Cancel.IsPressed || MenuInputs.Close.IsPressed)
            {
                StartCoroutine(HideZoom());
                return;
            }
        }
        else
        {
            // IsPressed rather than WasPressed lets a held direction repeat, paced only by the
            // cool-down above.
            if (MenuInputs.MoveUp.IsPressed)
            {
                SelectUp();
                currentDelay = 0.0f;
                return;
            }

            if (MenuInputs.MoveDown.IsPressed)
            {
                SelectDown();
                currentDelay = 0.0f;
                return;
            }

            if (MenuInputs.Submit.WasPressed)
            {
                Submit();
                currentDelay = 0.0f;
            }
        }
    }



    public void SelectUp()
    {
        // With 3 rows, moving up from index 0 gives -1, which wraps to 2. SelectDown wraps 3 back
        // to 0 the same way.
        currentIndex--;
        if (currentIndex < 0)
        {
            currentIndex = entriesRect.Length - 1;
        }

        SelectEntry(currentIndex);
    }

    public void SelectDown()
    {
        currentIndex++;
        if (currentIndex >= entriesRect.Length)
        {
            currentIndex = 0;
        }
        SelectEntry(currentIndex);
    }

    public void Submit()
    {
        // Relies on selectedEntry being set. Show selects row 0 whenever rows exist, and Update
        // returns early when there are none.
        if (selectedEntry.CanZoom())
            Zoom();
    }

    public void Zoom()
    {
        PlayerGlobalData.Instance.UIMANAGER.pauseView.canScrollPages = false;
        PlayerGlobalData.Instance.UIMANAGER.isInPopup = true;

        isInZoom = true;
        // Resetting the cool-down makes Update wait at least one frame before it reads the close
        // inputs.
        currentDelay = 0;
        // The overlay is made transparent before activation so that it fades in from zero instead
        // of flashing at full alpha.
        zoomCanvas.alpha = 0;
        clueImage.sprite = selectedEntry._data.picture;
        zoomCanvas.gameObject.SetActive(true);
        zoomCanvas.DOComplete();
        zoomCanvas.DOFade(1, 0.5f).SetUpdate(true);
    }

    public IEnumerator HideZoom()
    {
        isInZoom = false;
        currentDelay = 0;
        zoomCanvas.DOComplete();
        zoomCanvas.DOFade(0, 0.25f).SetUpdate(true);
        // The wait matches the 0.25 s fade, so the popup flags are released and the sprite cleared
        // only once the overlay is invisible.
        yield return new WaitForSecondsRealtime(0.25f);
        PlayerGlobalData.Instance.UIMANAGER.pauseView.canScrollPages = true;
        PlayerGlobalData.Instance.UIMANAGER.isInPopup = false;
        clueImage.sprite = null;
        zoomCanvas.gameObject.SetActive(false);
    }

    public void SelectEntry(int i)
    {
        // The previous row is dimmed first, so at most one row keeps its border.
        if (selectedEntry != null)
        {
            selectedEntry.OnDeselected();
        }
        currentIndex = i;
        selectedEntry = entries[currentIndex];
        selectedEntry.OnSelected();
        // Each selection starts its own centering coroutine for the new index.
        StartCoroutine(GoToPanel(currentIndex));
    }

    public void SelectFromMouse(UI_NoteJournalEntry entry)
    {
        // Linear search by rect. An entry whose rect is not in the array selects nothing.
        for (int i = 0; i < entriesRect.Length; i++)
        {
            if (entry.rect == entriesRect[i])
            {
                SelectEntry(i);
                break;
            }
        }
    }
}
