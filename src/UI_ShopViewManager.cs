/*
 * Runs the shop screen. Show pauses the game, rebuilds one row per visible entry of the global
 * upgrades array and selects the first row. Update then turns menu input into moving the
 * selection, buying or closing. Each selection calls UpdateDescription, which fills the detail
 * panel and shows one of the purchase, active, inactive or acquired buttons. A purchase asks the
 * statue manager for confirmation; ConfirmBuy then marks the upgrade, saves, takes the energy and
 * animates the counter. The canNavigate flag gates input, and until the tutorial purchase is done
 * the selection is pinned to the first row.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using InControl;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_ShopViewManager : MonoBehaviour
{
    public UI_ShopItem ShopItemPrefab;
    public GameObject SeparatorPrefab;

    public LightbulbsStatueManager statueManager;
    /// <summary>
    /// Snapshot of found lightbulbs, taken at each rebuild; a clue upgrade whose lightbulb price is
    /// above it stays hidden.
    /// </summary>
    public int CurrentLightbulbsCount;

    [BoxGroup("UI")]
    public Transform ShopItemsListRoot;
    [BoxGroup("UI")]
    public ScrollRectFocusSelection ScrollSelect;
    [BoxGroup("UI")]
    public TextMeshProUGUI TMP_Title;
    [BoxGroup("UI")]
    public TextMeshProUGUI TMP_Description;
    [BoxGroup("UI")]
    public TextMeshProUGUI TMP_ButtonText;
    [BoxGroup("UI")]
    public TextMeshProUGUI TMP_ActionLabelButton;
    [BoxGroup("UI")]
    public TextMeshProUGUI TMP_foundLightbulbs;
    [BoxGroup("UI")]
    public TextMeshProUGUI TMP_totalLightbuls;
    [BoxGroup("UI")]
    public TextMeshProUGUI TMP_Energy;

    [BoxGroup("UI")]
    public GameObject btn_purchase;
    [BoxGroup("UI")]
    public GameObject btn_active;
    [BoxGroup("UI")]
    public GameObject btn_inactive;
    [BoxGroup("UI")]
    public GameObject btn_acquired;

    [BoxGroup("UI")]
    public GameObject ActionLabelButton;

    [BoxGroup("UI")]
    public Sprite LockedIcon;

    [BoxGroup("UI")] public Image DescImage;
    [BoxGroup("UI")] public string KeyLocked;
    [BoxGroup("UI")] public CanvasGroup OverlayDialogue;
    [BoxGroup("UI")] public Color descriptionColor;


    /// <summary>
    /// Rows in the same order as the row objects under ShopItemsListRoot, except that the separator
    /// is a child there but not in this list.
    /// </summary>
    private List<UI_ShopItem> ShopItems = new List<UI_ShopItem>();

    /// <summary>
    /// Checked by Update, SelectFromMouse and OnItemClicked. Show, UnlockRevealSeq and focused
    /// mouse selection clear it; ReactivateNavigation or the end of the reveal sets it again.
    /// </summary>
    public bool canNavigate = true;
    public float delayBetweenInputs = 0.25f;

    public Animator radioButton;
    public GameObject CameraShop;
    public PixelCrushers.TextTable locTable;

    /// <summary>
    /// Translucent black tint for the description image while an upgrade is unaffordable or
    /// unrevealed; the reveal fades from it to white.
    /// </summary>
    private Color lockedColor = new Color(0, 0, 0, 0.75f);
    /// <summary>
    /// Data of the selected row. TryPurchase, ConfirmBuy, UpdateDescription and the reveal all act
    /// on it, so SelectItem has to run before any of them.
    /// </summary>
    private ItemShopData selectedUpgrade;

    [HideInInspector]
    public UI_Manager manager;

    public void Start()
    {
        manager = PlayerGlobalData.Instance.UIMANAGER;
    }

    [Button("Show")]
    public void Show()
    {
        // Show can run before Start has cached the manager, so the lookup is repeated here.
        if (manager == null)
        {
            manager = PlayerGlobalData.Instance.UIMANAGER;
        }

        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Pause;
        // Update reads these inputs, so they are set before the object is activated.
        MenuInputs = manager.MenuInputs;

        var value = PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound();
        var finalText = value.ToString();

        // Pads to two digits: 7 shows as "07", while 12 stays "12".
        if (value < 10)
        {
            finalText = "0" + finalText;
        }

        TMP_foundLightbulbs.text = finalText;

        var valueTotal = PlayerGlobalData.Instance.LIGHTBULBS.TotalGameLightbulbs();

        currentDelay = 1;
        // Reset on each opening, so OnShopClosed only learns of purchases made during this visit.
        _boughtSomething = false;
        // Must come before SelectItem(0), which indexes the freshly built ShopItems list.
        InitShopItems();
        gameObject.SetActive(true);
        SelectItem(0, false);
        // A value of 1 scrolls the list back to its top.
        ScrollSelect.mScrollRect.verticalNormalizedPosition = 1;
        manager.gameView.Hide();

        TMP_totalLightbuls.text = "/" + valueTotal;
        RefreshEnergyUI(PlayerGlobalData.Instance.ENERGY);
        canNavigate = false;
        // During the tutorial sequence navigation stays off, and this method does not turn it back
        // on.
        if (!statueManager.isInTutorialSequence)
        {
            StartCoroutine(ReactivateNavigation());
        }
        CameraShop.SetActive(true);
        PlayerGlobalData.Instance.QUALITY.SetMenuQuality(true);
    }

    private void InitShopItems()
    {
        CurrentLightbulbsCount = PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound();

        ShopItems.Clear();
        foreach (Transform transform in ShopItemsListRoot)
        {
            Destroy(transform.gameObject);
        }
        // The separator is among them: it still compares non-null this frame, so it is let go here.
        Separator = null;

        var upgradesList = PlayerGlobalData.Instance.upgrades;
        // Read from a Dialogue System Lua variable whose name the statue manager holds.
        var golden = DialogueLua.GetVariable(statueManager.GoldenVar).AsBool;
        for (var i = 0; i < upgradesList.Length; i++)
        {
            // Only clue upgrades get hidden recomputed here; other upgrades keep their stored
            // flag. A clue is hidden when no clues remain or the golden variable is true.
            // Otherwise it depends on price: priced at 5 with 3 bulbs found it is hidden, and with
            // 5 found it is shown.
            if (upgradesList[i].isClueUpgrade)
            {
                if (PlayerGlobalData.Instance.LIGHTBULBS.GetRemainingClueNumber() <= 0 || golden)
                {
                    upgradesList[i].hidden = true;
                }
                else
                {
                    upgradesList[i].hidden = upgradesList[i].PriceLightbulb > CurrentLightbulbsCount;
                }
            }

            if (!upgradesList[i].hidden)
            {
                // Rows are parented to the list root in array order; RefreshOrder then moves the
                // special rows.
                var item = Instantiate(ShopItemPrefab.gameObject, ShopItemsListRoot).GetComponent<UI_ShopItem>();
                item.data = upgradesList[i];
                ShopItems.Add(item);
                item.Init(upgradesList[i], this);
            }
        }

        // Selection starts over at the top; the caller chooses which row is actually selected.
        currentIndex = 0;
        RefreshOrder();
    }


    /// <summary>
    /// Moves the clue row, then the golden row, to the front, so the golden row ends up first.
    /// priority counts the visible special rows, and the separator goes at that sibling index, just
    /// after them. With both visible, priority is 2 and the order is golden, clue, separator, then
    /// the rest.
    /// </summary>
    public void RefreshOrder()
    {
        var upgradesList = PlayerGlobalData.Instance.upgrades;
        UI_ShopItem goldenItem = null;
        UI_ShopItem clueItem = null;
        var priority = 0;
        foreach (var item in ShopItems)
        {
            // If several visible rows are golden, only the last one found is moved; the same holds
            // for clue rows.
            if (item.data.golden && !item.data.hidden)
            {
                goldenItem = item;
                priority++;
            }

            if (item.data.isClueUpgrade && !item.data.hidden)
            {
                clueItem = item;
                priority++;
            }
        }

        if (clueItem != null)
        {
            ShopItems.Remove(clueItem);
            ShopItems.Insert(0, clueItem);
            clueItem.transform.SetAsFirstSibling();
        }

        if (goldenItem != null)
        {
            ShopItems.Remove(goldenItem);
            ShopItems.Insert(0, goldenItem);
            goldenItem.transform.SetAsFirstSibling();
        }

        if (priority > 0)
        {
            // The separator is created once per rebuild. Being a child of the root, it is also
            // destroyed and let go by InitShopItems, so this null check recreates it after a rebuild.
            if (Separator == null)
            {
                Separator = Instantiate(SeparatorPrefab, ShopItemsListRoot);
            }

            Separator.transform.SetSiblingIndex(priority);
        }
    }

    [Button("Hide")]
    public void Hide()
    {
        if (statueManager.isInShopDialogue || !statueManager.tutorialBoughtDone)
        {
            return;
        }

        PlayerGlobalData.Instance.QUALITY.SetMenuQuality(false);
        // Deactivating stops a running energy countdown before it stops its loop sound.
        MasterAudio.StopAllOfSound(shopsounds);
        gameObject.SetActive(false);
        statueManager.OnShopClosed(_boughtSomething);
        CameraShop.SetActive(false);
    }

    private void Update()
    {
        // Handles at most one action per frame, in the order up, down, submit, close.
        if (!canNavigate || statueManager.isInShopDialogue)
        {
            return;
        }

        if (currentDelay < 0.25f)
        {
            currentDelay += Time.unscaledDeltaTime;
        }

        // A stick must be pushed past 0.7 before a move counts as a press, which keeps small drift
        // from changing the selection.
        MenuInputs.MoveLeft.StateThreshold = 0.7f;
        MenuInputs.MoveUp.StateThreshold = 0.7f;
        MenuInputs.MoveDown.StateThreshold = 0.7f;
        MenuInputs.MoveRight.StateThreshold = 0.7f;

        MenuInputs.Submit.RepeatDelay = 0.5f;
        MenuInputs.Submit.FirstRepeatDelay = 0.5f;

        if (MenuInputs.MoveUp.WasPressed)
        {
            SelectUp();
            currentDelay = 0;
        }
        else if (MenuInputs.MoveDown.WasPressed)
        {
            SelectDown();
            currentDelay = 0;
        }
        else if (MenuInputs.Submit.WasPressed)
        {
            OnItemClicked(SelectedShopItem);
            currentDelay = 0.25f;
        }
        else if (manager.MenuInputs.Close.IsPressed || manager.MenuInputs.Cancel.IsPressed)
        {
            Hide();
            currentDelay = 0;
        }

        // Pause and the in-shop flag are set again every frame while the shop is navigable.
        PlayerGlobalData.Instance.inShop = true;
        PlayerGlobalData.Instance.GAMESTATE = PlayerGlobalData.GameState.Pause;
    }

    public IEnumerator ReactivateNavigation(float t = 0.5f)
    {
        // A realtime wait, so navigation comes back even while Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(t);
        canNavigate = true;
    }

    public void SelectUp()
    {
        // Clamped at the ends, not wrapped; during the tutorial the selection is forced to row 0.
        currentIndex--;
        if (currentIndex < 0)
        {
            currentIndex = 0;
        }

        if (!statueManager.tutorialBoughtDone)
        {
            currentIndex = 0;
        }

        SelectItem(currentIndex, true);
    }

    public void SelectDown()
    {
        currentIndex++;
        if (currentIndex >= ShopItems.Count)
        {
            currentIndex = ShopItems.Count - 1;
        }

        if (!statueManager.tutorialBoughtDone)
        {
            currentIndex = 0;
        }

        SelectItem(currentIndex, true);
    }


    /// <summary>
    /// Checks run in this order: shop dialogue, too few lightbulbs, not yet bought (energy check,
    /// then a confirmation request), persistent, and finally an equip toggle. With a price of 3
    /// bulbs and 2 found, it returns early.
    /// </summary>
    public void TryPurchase()
    {
        if (statueManager.isInShopDialogue)
        {
            return;
        }

        if (PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound() < selectedUpgrade.PriceLightbulb)
        {
            // Navigation is only restarted when it is currently off.
            if (!canNavigate)
            {
                StartCoroutine(ReactivateNavigation(0.2f));
            }

            return;
        }

        if (!selectedUpgrade.purchased)
        {
            //let s check the energy
            if (PlayerGlobalData.Instance.ENERGY < selectedUpgrade.PriceEnergy)
            {
                statueManager.OnShopNotEnoughMoney();
                return;
            }

            statueManager.OnShopAskConfirmation();
            return;
        }

        // A persistent upgrade cannot be toggled once bought, so only navigation is restored.
        if (selectedUpgrade.persistent)
        {
            StartCoroutine(ReactivateNavigation(0.2f));
            return;
        }

        // Bought, non-persistent upgrades toggle between equipped and unequipped.
        SelectedShopItem.ChangeEquipState(!selectedUpgrade.equipped);
        SelectedShopItem.RefreshItem(selectedUpgrade);
        StartCoroutine(ReactivateNavigation(0.2f));
    }

    private bool _boughtSomething;

    public void ConfirmBuy()
    {
        // A clue upgrade can be bought repeatedly: each purchase shows the next clue, and it only
        // becomes purchased once no further clue is possible.
        if (selectedUpgrade.isClueUpgrade)
        {
            var bulbsManager = PlayerGlobalData.Instance.LIGHTBULBS;
            if (bulbsManager.CheckIfCluePossible())
            {
                bulbsManager.DisplayNextClue();
            }

            if (!bulbsManager.CheckIfCluePossible())
            {
                selectedUpgrade.purchased = true;
            }
        }
        else
        {
            selectedUpgrade.purchased = true;
            selectedUpgrade.SetEquipped(true);
            if (selectedUpgrade.golden)
            {
                // Buying a golden upgrade reorders the rows; currentIndex is not updated here to
                // follow them.
                RefreshOrder();
            }
        }

        _boughtSomething = true;

        UpdateDescription();
        PlayerGlobalData.Instance.SaveData();
        // The counter animates from the current energy down by the price. CollectEnergy, given a
        // negative amount, then applies the deduction itself.
        StartCoroutine(EnergyUICountdownSeq(PlayerGlobalData.Instance.ENERGY,
            PlayerGlobalData.Instance.ENERGY - selectedUpgrade.PriceEnergy));
        PlayerGlobalData.Instance.CollectEnergy(-selectedUpgrade.PriceEnergy);
        SelectedShopItem.RefreshItem(selectedUpgrade);
        CheckForAchievements(selectedUpgrade);
        if (selectedUpgrade == PlayerGlobalData.Instance.upg_photo)
        {
            statueManager.PhotoBought();
        }
    }

    /// <summary>
    /// Ignores its argument and checks every purchase flag on each call, so any purchase can unlock
    /// any achievement whose condition already holds.
    /// </summary>
    public void CheckForAchievements(ItemShopData data)
    {
        AchievementsManager manager = PlayerGlobalData.Instance.ACHIEVEMENTS;
        PlayerGlobalData pgd = PlayerGlobalData.Instance;
        if (pgd.upg_golden.purchased)
        {
            manager.UnlockUniqueAchievement(manager.ach_shopGolden);
        }

        if (pgd.upg_photo.purchased)
        {
            manager.UnlockUniqueAchievement(manager.ach_shopPhoto);
        }

        if (pgd.upg_teleport1.purchased)
        {
            manager.UnlockUniqueAchievement(manager.ach_shopTeleport);
        }

        if (pgd.upg_mapEast.purchased &&
            pgd.upg_mapWest.purchased &&
            pgd.upg_mapNorth.purchased &&
            pgd.upg_mapSouth.purchased)
        {
            manager.UnlockUniqueAchievement(manager.ach_shopMaps);
        }
    }

    public IEnumerator EnergyUICountdownSeq(int start, int end)
    {
        var currentValue = start;
        var difference = start - end;
        // Duration grows with the amount spent: 0 gives 0.5 s, 125 gives 1.5 s, and 250 or more is
        // capped at 2.5 s.
        var duration = Mathf.Lerp(0.5f, 2.5f, Mathf.Clamp01(difference / 250f));
        MasterAudio.PlaySoundAndForget(shopsounds,1,1f,0f,sfx_energyLoop);
        for (var t = 0f; t < duration; t += Time.unscaledDeltaTime)
        {
            currentValue = Mathf.RoundToInt(Mathf.Lerp(start, end, t / duration));
            RefreshEnergyUI(currentValue);
            // Completing the previous punch first keeps the per-frame punches from stacking;
            // SetUpdate(true) runs the tweens on unscaled time.
            TMP_Energy.transform.DOComplete();
            TMP_Energy.transform.DOPunchScale(Vector3.one * 0.25f, 0.2f).SetUpdate(true);
            yield return null;
        }

        // This stops every sound in the shop group, which ends the energy loop.
        MasterAudio.StopAllOfSound(shopsounds);
        RefreshEnergyUI(end);
        TMP_Energy.transform.DOComplete();
        TMP_Energy.transform.DOPunchScale(Vector3.one * 0.5f, 0.5f).SetUpdate(true);
        MasterAudio.PlaySoundAndForget(shopsounds,1,1f,0f,sfx_energyEnd);
        // After the final punch has had time to play, the scale is reset so the label ends at its
        // normal size.
        yield return new WaitForSecondsRealtime(0.5f);
        TMP_Energy.transform.DOComplete();
        TMP_Energy.transform.localScale = Vector3.one;
    }

    public IEnumerator UnlockRevealSeq()
    {
        canNavigate = false;
        // The flag is set at once, so a second SelectItem during the animation won't start another
        // reveal. The waits here use WaitForSeconds, which follows Time.timeScale, unlike the
        // realtime waits elsewhere.
        selectedUpgrade.isRevealed = true;
        DescImage.sprite = selectedUpgrade.sprite;
        DescImage.color = lockedColor;
        TMP_Description.alpha = 0;
        DescImage.transform.localScale = Vector3.one * 1.15f;
        DescImage.DOColor(Color.white, 0.5f).SetEase(Ease.OutBack).SetUpdate(true);
        DescImage.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack).SetUpdate(true);
        yield return new WaitForSeconds(0.5f);

        MasterAudio.PlaySoundAndForget(shopsounds,1,1f,0f,sfx_reveal);

        RefreshSprite();
        TMP_Description.DOFade(1, 0.5f);
        yield return new WaitForSeconds(0.2f);
        SelectedShopItem.FlashBG();
        TMP_Description.color = descriptionColor;
        canNavigate = true;
    }

    public void RefreshSprite()
    {
        selectedUpgrade.isRevealed = true;
        SelectedShopItem.RefreshItem(selectedUpgrade);
        UpdateDescription();
    }

    /// <summary>
    /// During the tutorial any row is redirected to row 0. An item not in the list selects nothing,
    /// although a focused call has already locked navigation for 0.5 s.
    /// </summary>
    public void SelectFromMouse(UI_ShopItem item, bool focus)
    {
        if (!canNavigate)
        {
            return;
        }

        if (!statueManager.tutorialBoughtDone)
        {
            if (item != ShopItems[0])
            {
                item = ShopItems[0];
            }
        }


        if (focus)
        {
            canNavigate = false;
            StartCoroutine(ReactivateNavigation());
        }

        for (var i = 0; i < ShopItems.Count; i++)
        {
            if (ShopItems[i] == item)
            {
                SelectItem(i, focus);
                return;
            }
        }
    }

    public void SelectItem(int q, bool focus)
    {
        // The previous row is told it was deselected before the new one takes over.
        if (SelectedShopItem != null)
        {
            DeselectItem();
        }

        currentIndex = q;
        SelectedShopItem = ShopItems[q];
        SelectedShopItem.OnItemSelected();
        if (focus)
        {
            ScrollSelect.CenterOnItem(SelectedShopItem.rect);
        }

        selectedUpgrade = SelectedShopItem.data;
        OnItemSelected?.Invoke();

        // Finishing any running image tweens before starting new ones keeps quick selection
        // changes from leaving a tween half done.
        DescImage.transform.DOComplete();
        DescImage.DOComplete();
        DescImage.DOFade(1, 0.8f).SetUpdate(true);

        DescImage.transform.localScale = Vector3.one * 1.15f;
        DescImage.transform.DOScale(Vector3.one, 0.3f).SetUpdate(true);
        UpdateDescription();
        // With a price of 4 and 4 bulbs found, an unrevealed item starts its reveal; with 3 found
        // it stays locked.
        if (PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound() >= selectedUpgrade.PriceLightbulb)
        {
            if (!selectedUpgrade.isRevealed)
            {
                StartCoroutine(UnlockRevealSeq());
            }
        }
    }

    public void OnItemClicked(UI_ShopItem item)
    {
        if (!canNavigate)
        {
            return;
        }

        // During the tutorial, clicks on any row but the first are ignored, and only revealed
        // items go on to TryPurchase.
        if (!statueManager.tutorialBoughtDone)
        {
            if (item != ShopItems[0])
            {
                return;
            }
        }

        SelectFromMouse(item, true);
        if (item.data.isRevealed)
        {
            TryPurchase();
        }
    }

    public void ActionButtonClicked()
    {
        // Uses currentIndex rather than SelectedShopItem; the two match after SelectItem.
        var item = ShopItems[currentIndex];
        if (item == null)
        {
            return;
        }

        if (item.data.isRevealed)
        {
            TryPurchase();
        }
    }

    public void DeselectItem()
    {
        SelectedShopItem.OnItemDeselected();
    }

    private UI_ShopItem SelectedShopItem;
    public UnityEvent OnItemSelected;
    [ReadOnly] public int currentIndex;

/// <summary>
/// Shows one of four states. Locked (unaffordable or unrevealed) shows the unlock text with the
/// bulb price and no buttons. Bought and toggleable shows active or inactive with an equip label.
/// Bought and persistent shows acquired. Anything else shows the purchase button with the energy
/// price.
/// </summary>
public void UpdateDescription()
    {
        TMP_Title.text = locTable.GetField(selectedUpgrade.Key + ".title")
            .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        if (PlayerGlobalData.Instance.LIGHTBULBS.TotalLightbulbsFound() < selectedUpgrade.PriceLightbulb ||
            !selectedUpgrade.isRevealed)
        {
            btn_purchase.SetActive(false);
            btn_active.SetActive(false);
            btn_inactive.SetActive(false);
            btn_acquired.SetActive(false);
            TMP_Title.gameObject.SetActive(true);
            // The "unlock" entry is a format string; its {0} receives the lightbulb price.
            TMP_Description.text =
                string.Format(
                    locTable.GetField("unlock")
                        .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID),
                    selectedUpgrade.PriceLightbulb);
            ActionLabelButton.SetActive(false);
            DescImage.color = lockedColor;
            DescImage.sprite = selectedUpgrade.sprite;
            radioButton.gameObject.SetActive(false);
            return;
        }

        DescImage.color = Color.white;
        DescImage.sprite = selectedUpgrade.sprite;
        if (selectedUpgrade.isClueUpgrade)
        {
            // A clue's description is a format string; its {0} receives the number of clues left.
            TMP_Description.text =
                string.Format(locTable.GetField(selectedUpgrade.Key + ".desc")
                        .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID),
                    PlayerGlobalData.Instance.LIGHTBULBS.GetRemainingClueNumber());
        }
        else
        {
            TMP_Description.text = locTable.GetField(selectedUpgrade.Key + ".desc")
                .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        }

        TMP_Title.text = locTable.GetField(selectedUpgrade.Key + ".title")
            .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        TMP_ButtonText.text = string.Format(locTable.GetField("purchase")
            .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), selectedUpgrade.PriceEnergy);

        if (selectedUpgrade.purchased)
        {
            if (!selectedUpgrade.persistent)
            {
                btn_purchase.SetActive(false);
                btn_active.SetActive(selectedUpgrade.equipped);
                btn_inactive.SetActive(!selectedUpgrade.equipped);
                btn_acquired.SetActive(false);
                ActionLabelButton.SetActive(true);
                radioButton.gameObject.SetActive(true);
                
                //Equip
                MasterAudio.PlaySoundAndForget(shopsounds,1,1f,0f,sfx_equip);
                
                SelectedShopItem.ChangeEquipStateInstant(selectedUpgrade.equipped);

                TMP_ActionLabelButton.text = "<style=\"menu/submit\"> " +
                                             locTable.GetField(selectedUpgrade.equipped ? "deactivate" : "activate")
                                                 .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
                return;
            }

            btn_purchase.SetActive(false);
            btn_active.SetActive(false);
            btn_inactive.SetActive(false);
            btn_acquired.SetActive(true);
            ActionLabelButton.SetActive(false);
            radioButton.gameObject.SetActive(false);
            return;
        }

        //buy
        btn_purchase.SetActive(false);
        btn_purchase.SetActive(true);
        StartCoroutine(RefreshContentFitter());
        btn_active.SetActive(false);
        btn_inactive.SetActive(false);
        btn_acquired.SetActive(false);
        radioButton.gameObject.SetActive(false);
        TMP_ActionLabelButton.text = "<style=\"menu/submit\"> " + locTable.GetField("buy")
            .GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID);
        ActionLabelButton.SetActive(true);
    }

    public RectTransform forceRebuildOnEnable;
    public ContentSizeFitter forceContentFitter;

    IEnumerator RefreshContentFitter()
    {
        // Waiting until the end of the frame lets this frame's text changes land before the layout
        // is rebuilt.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.MarkLayoutForRebuild(forceRebuildOnEnable);
        forceContentFitter.SetLayoutVertical();
        forceContentFitter.SetLayoutHorizontal();
    }

    public void RefreshEnergyUI(int val)
    {
        var value = val;
        var finalText = value.ToString();
        // The same two-digit padding as the lightbulb count: 5 shows as "05", while 120 stays
        // "120".
        if (value < 10)
        {
            finalText = "0" + finalText;
        }

        TMP_Energy.text = finalText;
    }

    #region sound

    /// <summary>
    /// The MasterAudio sound group used by every shop sound; the sfx_ strings below choose within
    /// it, as the last argument of each PlaySoundAndForget call.
    /// </summary>
    [BoxGroup("sounds")] [SoundGroup] public string shopsounds;
    [BoxGroup("sounds")] public string sfx_energyLoop;
    [BoxGroup("sounds")] public string sfx_energyEnd;
    [BoxGroup("sounds")] public string sfx_equip;
    [BoxGroup("sounds")] public string sfx_reveal;
    #endregion

    /// <summary>
    /// Taken from the UI manager in Show.
    /// </summary>
    private MenuActionsSet MenuInputs;
    private GameObject Separator;
    private float currentDelay;
}
