using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Image whose rendering material draws only where the stencil differs, so it shows everywhere
/// except under a mask.
/// </summary>
public class CutoutMaskUI : Image
{
    public override Material materialForRendering
    {
        get {
            // A new Material is made on every get of this property.
            Material material = new Material(base.materialForRendering);
            material.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            return material;
        }
    }
}
