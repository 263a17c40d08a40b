/*
 * Holds one game input's prompt data as an asset: the style name that TextMesh Pro text uses, the
 * current controller button and keyboard key names, and serialized defaults that the two Reset
 * methods copy back over those current names.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "GameBindData", menuName = "_Electricity/GameBinding", order = 2)]
public class GameBindData : ScriptableObject
{

    public string locKeyName;
    public string NameInStyle;

    public string controllerButtonName;
    public string kbdKeyName;

    public InputContext context;

    [SerializeField] private string defaultControllerSpriteName;
    [SerializeField] private string defaultKbdName;
    public bool canRemapController = true;
    public bool canRemapKbd = true;

    public RebindableActions action;


    public void ResetBindsKeyboard()
    {
        kbdKeyName = defaultKbdName;
    }

    public void ResetPromptsController()
    {
        controllerButtonName = defaultControllerSpriteName;
    }


}
