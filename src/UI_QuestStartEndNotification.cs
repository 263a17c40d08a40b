/*
 * Shows a quest started or completed banner with a jingle variation and localized status text. A
 * start plays its jingle at once and shows the banner one second later; an end shows it right
 * away. Show schedules Hide after _showDuration, and Hide raises OnQuestEnd only for an end
 * banner. While a banner is playing, OnDisable and OnEnable save and restore the animator state on
 * layer 0, so a banner that is disabled partway through can resume at the same normalized time.
 */
using DarkTonic.MasterAudio;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;

public class UI_QuestStartEndNotification : MonoBehaviour
{
    private float _showDuration = 5f;

    public TextMeshProUGUI TMP_QuestTitle;
    public TextMeshProUGUI TMP_QuestStatus;

    [SoundGroup]
    public string SFX_Jingles;

    public string SFX_variationStart;
    public string SFX_variationEnd;

    public Animator animator;
    private AnimatorStateInfo animinfo;
    /// <summary>
    /// True from Show until Hide; it gates saving and restoring the animator state.
    /// </summary>
    private bool wasPlaying;

    public System.Action OnQuestEnd;
    /// <summary>
    /// Set by ShowQuestStart and ShowQuestEnd; Hide reads it to decide whether to raise OnQuestEnd.
    /// </summary>
    private bool isEnd;

    public TextTable table;
    public void ShowQuestStart(string questName)
    {
        isEnd = false;
        TMP_QuestTitle.text = questName;
        TMP_QuestStatus.text = table.GetField("queststarted").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        PlayStart();
        // Delays the banner by one second after the start jingle begins.
        Invoke("Show", 1);
    }

    public void PlayStart()
    {
        MasterAudio.PlaySoundAndForget(SFX_Jingles, 1, 1f, 1f, SFX_variationStart);
    }

    public void PlayEnd()
    {
        MasterAudio.PlaySoundAndForget(SFX_Jingles, 1, 1f, 1f, SFX_variationEnd);
    }

    public void ShowQuestEnd(string questName)
    {
        isEnd = true;
        TMP_QuestTitle.text = questName;
        TMP_QuestStatus.text = table.GetField("questcomplete").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        PlayEnd();
        Show();
    }

    private void OnDisable()
    {
        if (wasPlaying)
        {
            animinfo = animator.GetCurrentAnimatorStateInfo(0);
        }
    }

    private void OnEnable()
    {
        if (wasPlaying)
        {
            animator.Play(animinfo.fullPathHash, 0, animinfo.normalizedTime);
        }
    }

    private void Show()
    {
        wasPlaying = true;
        // Cycling the active state runs OnDisable and then OnEnable with wasPlaying already true.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        CancelInvoke("Hide");
        // Cancelling first keeps an earlier banner's Hide from cutting this one short.
        Invoke("Hide", _showDuration);
        // When the banner ends, the UI manager shows the quest notice, updates the tracker and saves.
        PlayerGlobalData.Instance.UIMANAGER.Invoke("showQuestNotification", _showDuration);
    }

    public void Hide()
    {
        wasPlaying = false;
        gameObject.SetActive(false);
        if (isEnd)
        {
            OnQuestEnd?.Invoke();
        }
    }
}
