/*
 * The inspector Check button logs whether the assigned text currently overflows its box.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

public class UI_DialogueTextWrap : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI text;

    [Button("Check")]
    void Test()
    {
        print(text.isTextOverflowing);
    }
}
