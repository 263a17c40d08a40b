/*
 * Drives one entry in a shop list. Init stores the item data and the manager, then RefreshItem
 * fills in the localized title and the energy price and picks the locked, unlocked or bought
 * panels from the data flags. Selection is pushed in from outside: the manager calls
 * OnItemSelected and OnItemDeselected, while hover and click are passed back to the manager. Equip
 * changes write to the item data and also drive the manager's shared radio animator and its active
 * and inactive buttons. Init must run first, because most methods read shopManager.locTable.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using PixelCrushers;
using PixelCrushers.DialogueSystem;

public class UI_ShopItem : MonoBehaviour, IDeselectHandler, ISelectHandler, IPointerEnterHandler, IPointerExitHandler
{
    [HideInInspector]
    public string ItemName;
    [HideInInspector]
    public UI_ShopViewManager shopManager;
    public ItemShopData data;
    public RectTransform rect;
    public GameObject locked;
    public GameObject unlocked;
    public GameObject equipped;
    public GameObject price;
    public TextMeshProUGUI TMP_Title;
    public TextMeshProUGUI TMP_Price_Energy;
    public TextMeshProUGUI TMP_OnOff;
    public TextMeshProUGUI TMP_Locked;
    public Button btn;
    /// <summary>
    /// Filled in Init from this object's own Button component; focus is given through btn instead.
    /// </summary>
    private Button button;
    public GameObject SFX_Select;
    [FoldoutGroup("refs")]
    public Image background;
    [FoldoutGroup("refs")]
    public Image border;
    [FoldoutGroup("refs")]
    public GameObject leftArrow;
    [FoldoutGroup("refs")]
    public GameObject rightArrow;
    [FoldoutGroup("colors")]
    public Color bg_flash;
    [FoldoutGroup("colors")]
    public Color bg_normal;
    [FoldoutGroup("colors")]
    public Color textUnselected;
    [FoldoutGroup("colors")]
    public Color textSelected;
    [FoldoutGroup("colors")]
    public Color bg_unselected;

    #region INIT + CONFIGURATION
    /// <summary>
    /// data and shopManager are assigned before RefreshItem because it reads the manager's text
    /// table and may call SetSkinLock, which reads data. The unselected skin is applied last so a
    /// new entry starts unselected.
    /// </summary>
    public void Init (ItemShopData data, UI_ShopViewManager manager)
    {
        this.data = data;
        shopManager = manager;
        button = GetComponent<Button>();
        RefreshItem(data);
        SFX_Select.SetActive(false);
        SetskinUnselected();
    }

   

    #endregion

    public void OnbtnClick()
    {
        FlashBG();
    }

    #region ITEMSHOP STATES

    /// <summary>
    /// Clicks are dropped while the manager has navigation turned off.
    /// </summary>
    public void OnMouseClick()
    {
        if (!shopManager.canNavigate)
            return;
        shopManager.OnItemClicked(this);
    }
    /// <summary>
    /// FlashBG runs after SetSkinSelected: the background is set to bg_normal, then jumps to
    /// bg_flash and fades back over 0.2 s. btn.Select() moves EventSystem focus to this entry.
    /// </summary>
    public void OnItemSelected()
    {
        SetSkinSelected();

        FlashBG();

        if (shopManager == null)
            shopManager = GameObject.FindObjectOfType<UI_ShopViewManager>();
        btn.Select();
        SFX_Select.SetActive(true);

    }
    public void OnItemDeselected()
    {
        SetskinUnselected();

        SFX_Select.SetActive(false);
    }

  
    #endregion

    /// <summary>
    /// The title key is data.Key plus ".title", so Key "boost" looks up "boost.title". Not revealed
    /// gives the lock skin. Revealed but unbought shows the price. Bought shows the equipped panel,
    /// labeled "active" or "inactive" for non-persistent items and "acquired" for persistent ones.
    /// </summary>
    public void RefreshItem(ItemShopData data)
    {
        TextTable locTable = shopManager.locTable;
        TMP_Title.text = FormattedText.Parse(locTable.GetField(data.Key + ".title").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), null).text;
        // "<sprite=0>" is a TextMesh Pro inline sprite tag, so PriceEnergy 50 shows as the sprite
        // followed by 50.
        TMP_Price_Energy.text = "<sprite=0>" + data.PriceEnergy.ToString();

        if (data.isRevealed == false)
        {
            SetSkinLock();
        }
        else
        {
            SetSkinunLock();

            if (data.purchased == false)
            {
                price.SetActive(true);
                equipped.SetActive(false);
            }
            else
            {
                price.SetActive(false);
                equipped.SetActive(true);

                if (!data.persistent)
                {
                    string s = data.equipped ? "active" : "inactive";
                    TMP_OnOff.text = FormattedText.Parse(shopManager.locTable.GetField(s).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), null).text;
                }
                else
                {
                    TMP_OnOff.text = FormattedText.Parse(locTable.GetField("acquired").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), null).text;
                }
            }
        }
    }

    #region INTERACTIONS

    /// <summary>
    /// Sets only the animator bool, so the radio button moves through its normal transition.
    /// Updates the manager's shared buttons, so it assumes this item is the one shown in the
    /// manager.
    /// </summary>
    public void ChangeEquipState(bool b)
    {
        data.SetEquipped(b);
        string s = b ? "active" : "inactive";
        TMP_OnOff.text = FormattedText.Parse(shopManager.locTable.GetField(s).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), null).text;
        shopManager.radioButton.SetBool("state", b);
        if (b == true)
        {
            shopManager.btn_active.SetActive(true);
            shopManager.btn_inactive.SetActive(false);
        }
        else
        {
            shopManager.btn_active.SetActive(false);
            shopManager.btn_inactive.SetActive(true);
        }
    }
    public void ChangeEquipStateInstant(bool b)
    {
        data.SetEquipped(b);
        string s = b ? "active" : "inactive";
        TMP_OnOff.text = FormattedText.Parse(shopManager.locTable.GetField(s).GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), null).text;
        shopManager.radioButton.SetBool("state", b);
        // Playing "ON" or "OFF" on layer 0 at normalized time 1 jumps straight to the last frame
        // and skips the transition.
        shopManager.radioButton.Play(b ? "ON" : "OFF", 0, 1f);
        if (b == true)
        {
            shopManager.btn_active.SetActive(true);
            shopManager.btn_inactive.SetActive(false);
        }
        else
        {
            shopManager.btn_active.SetActive(false);
            shopManager.btn_inactive.SetActive(true);
        }
    }

    #endregion

    /// <summary>
    /// DOComplete ends any running background tween first, so quick repeated flashes restart from
    /// bg_flash instead of stacking. The independent update keeps the fade running while
    /// Time.timeScale is 0.
    /// </summary>
    public void FlashBG()
    {
        background.enabled = true;
        background.DOComplete();
        background.color = bg_flash;
        background
            .DOColor(bg_normal, 0.2f)
            .SetUpdate(isIndependentUpdate: true);

    }

    /// <summary>
    /// Hover is passed to the manager, which decides the selection; exit, select and deselect
    /// events do nothing here.
    /// </summary>
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        shopManager.SelectFromMouse(this, false);
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {

    }

    public void OnSelect(BaseEventData eventData)
    {

    }

    public void OnDeselect(BaseEventData data)
    {

    }

    /// <summary>
    /// Odin's Button attribute shows these skin methods as inspector buttons for previewing.
    /// </summary>
    [Button("select")]
    public void SetSkinSelected()
    {
        TMP_Title.fontStyle = FontStyles.Bold | FontStyles.Italic;
        TMP_Title.color = textSelected;
        TMP_Price_Energy.fontStyle = FontStyles.Bold | FontStyles.Italic;
        TMP_Price_Energy.color = textSelected;
        TMP_OnOff.fontStyle = FontStyles.Bold | FontStyles.Italic;
        TMP_OnOff.color = textSelected;
        TMP_Locked.fontStyle = FontStyles.Bold | FontStyles.Italic;
        TMP_Locked.color = textSelected;

        border.gameObject.SetActive(true);
        background.color = bg_normal;
        background.enabled = true;
        leftArrow.SetActive(false);
        rightArrow.SetActive(false);
    }
    [Button("unselect")]
    public void SetskinUnselected()
    {
        // Ending the flash tween first stops it from later overwriting bg_unselected.
        background.DOComplete();
        TMP_Title.fontStyle = FontStyles.Italic;
        TMP_Title.color = textUnselected;
        TMP_Price_Energy.fontStyle = FontStyles.Italic;
        TMP_Price_Energy.color = textUnselected;
       
        // Non-persistent items keep a bold on/off label even when unselected. With no data yet,
        // the label's font style is left unchanged.
        if (data != null)
        {
            if (data.persistent == false)
                TMP_OnOff.fontStyle = FontStyles.Bold | FontStyles.Italic;
            else
                TMP_OnOff.fontStyle = FontStyles.Italic;
        }
        TMP_OnOff.color = textUnselected;
        TMP_Locked.fontStyle = FontStyles.Italic;
        TMP_Locked.color = textUnselected;

        background.color = bg_unselected;
        border.gameObject.SetActive(false);
        leftArrow.SetActive(false);
        rightArrow.SetActive(false);
    }

    [Button("lock")]
    public void SetSkinLock()
    {
        locked.SetActive(true);
        unlocked.SetActive(false);
        price.SetActive(true);
        equipped.SetActive(false);
        leftArrow.SetActive(false);
        rightArrow.SetActive(false);
        // The "unlockmenu" text is a format string with PriceLightbulb put into its {0} slot; this
        // step is skipped when there is no data.
        if(data != null)
            TMP_Locked.text = string.Format(FormattedText.Parse(shopManager.locTable.GetField("unlockmenu").GetTextForLanguage(PlayerGlobalData.Instance.LANGUAGE_ID), null).text, data.PriceLightbulb);
        print("PRICE = " + data.PriceLightbulb.ToString());
    }

    [Button("unlock")]
    public void SetSkinunLock()
    {
        locked.SetActive(false);
        unlocked.SetActive(true);
        price.SetActive(true);
        equipped.SetActive(false);
        leftArrow.SetActive(false);
        rightArrow.SetActive(false);
    }

    [Button("bought")]
    public void SetBought()
    {
        locked.SetActive(false);
        unlocked.SetActive(true);
        price.SetActive(false);
        equipped.SetActive(true);
        leftArrow.SetActive(false);
        rightArrow.SetActive(false);
    }


}
