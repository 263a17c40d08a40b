using Klak.Motion;
using Sirenix.OdinInspector;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class KibblinRenamerTool : MonoBehaviour
{
    
}
