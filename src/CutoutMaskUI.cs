using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Image whose rendering material draws only where the stencil differs, so it shows everywhere
/// except under a mask.
/// </summary>
public class CutoutMaskUI : Image
{
    Material cutoutMaterial;
    Material cutoutBase;

    public override Material materialForRendering
    {
        get {
            // The copy is made again only when the base material changes; the old copy is destroyed.
            Material baseMaterial = base.materialForRendering;
            if (cutoutMaterial == null || cutoutBase != baseMaterial)
            {
                Destroy(cutoutMaterial);
                cutoutMaterial = new Material(baseMaterial);
                cutoutMaterial.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
                cutoutBase = baseMaterial;
            }
            return cutoutMaterial;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Destroy(cutoutMaterial);
    }
}
