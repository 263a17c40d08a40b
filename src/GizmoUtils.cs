/*
 * Provides one static method that takes a boolean; its body is empty.
 */
using UnityEngine;

public class GizmoUtils {

    public static void ToggleGizmos(bool gizmosOn)
    {    }
}
