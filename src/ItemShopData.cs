/*
 * Holds one shop item's data as an asset created from the editor menu: purchase, equip and reveal
 * flags, a sprite, a key and two prices.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "ShopItem", menuName = "_Electricity/Upgrade", order = 1)]
public class ItemShopData : ScriptableObject
{

    public bool purchased;
    public bool equipped;
    public bool persistent;
    
    public Sprite sprite;

    public bool hidden;
    public bool isRevealed;
    public bool isClueUpgrade;

    [SerializeField]
    public string Key = "ItemName";

    [SerializeField]
    [GUIColor(0.2f, 0.4f, 1f)]
    public int PriceLightbulb = 5;
    [SerializeField]
    [GUIColor(1f, 0.8f, 0.1f)]
    public int PriceEnergy = 100;

    public System.Action<bool> OnEquippedStateChanged;    // Event triggered when we change the equipped state
    /// <summary>
    /// Fires the event on every call, even when newState equals the current flag; the flag is set
    /// first so handlers see the new value.
    /// </summary>
    public void SetEquipped(bool newState)
    {
        this.equipped = newState;
        OnEquippedStateChanged?.Invoke(newState);
    }


    //for journal entries
    public bool golden;
}
