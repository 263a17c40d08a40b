/*
 * Selects one cell of a sprite-sheet face texture by writing a texture offset into a private copy
 * of faceMat assigned to the MeshRenderer. FaceSelect (0 to 319) is scaled onto the sheet's cell
 * count and split into a column and a row, which become the offset. OnValidate and the Prev/Next
 * buttons rebuild the material copy and then push the offset. Because the class runs in edit mode
 * as well, Update pushes the offset every frame only when both DoUpdateSprite and ForceUpdate are
 * set. Otherwise AnimatorUpdate must be called from outside to refresh the sprite.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.UI;

[ExecuteAlways]
public class FaceControl : MonoBehaviour
{
    public bool DoUpdateSprite = true;
    public bool ForceUpdate;
    public bool EditorUpdate;

    public Animator animator;

    public int Columns = 4; // Number of columns in the sprite sheet
    public int Rows = 8;    // Number of rows in the sprite sheet
    public int total = 32;
    [Range(0, 319)]
    public float FaceSelect;

    [ReadOnly]
    public int SelectedRow, SelectedColum;

    public MeshRenderer mr;
    public Material faceMat;
    /// <summary>
    /// Per-instance copy of faceMat, so changing its offset does not alter the shared asset or
    /// other faces.
    /// </summary>
    private Material mat;


    [Title("Lumion")]
    public bool isLumionEyes;
    [Range(0, 1)]
    public float eyeX = 0.5f;
    [Range(0, 1)]
    public float eyeY = 0.5f;
    [Range(0, 1)]
    public float eyeRadius = 0.25f;
    /// <summary>
    /// Cached shader property IDs, filled by GetMaterial before the first SetTextureOffset or
    /// SetFloat.
    /// </summary>
    private int ID_tex, ID_eyeX, ID_eyeY, ID_eyeSize;

    private AnimatorTransitionInfo _transition;
    public bool isInTransition;

    void GetMaterial()
    {
        // Needs both faceMat and mr assigned. Each call creates a new copy, which is why
        // OnValidate destroys the previous one first.
        mat = new Material(faceMat);
        mr.sharedMaterial = mat;

        ID_tex = Shader.PropertyToID("_BaseMap");
        ID_eyeX = Shader.PropertyToID("_eyeX");
        ID_eyeY = Shader.PropertyToID("_eyeY");
        ID_eyeSize = Shader.PropertyToID("_eyeradius");
    }

    void OnValidate()
    {
        if (mat != null)
        {
            DestroyImmediate(mat); // Clean up if necessary
        }
        // Runs on every inspector edit, so each edit replaces the material instead of only
        // updating it.
        GetMaterial();
        UpdateOffset();
    }

    [ButtonGroup("Select")]
    [Button("Prev")]
    public void PrevSprite()
    {
        // Steps ten selection units at a time and keeps the value inside the slider range.
        FaceSelect = Mathf.Clamp(FaceSelect - 10, 0, 319);
        OnValidate();
    }

    [ButtonGroup("Select")]
    [Button("Next")]
    public void NextSprite()
    {
        FaceSelect = Mathf.Clamp(FaceSelect + 10, 0, 319);
        OnValidate();
    }


    private void UpdateOffset()
    {
        if (mat == null)
        {
            GetMaterial();
        }
        // With total 32, FaceSelect 100 gives 100/320*32 = 10 cells, so the column is round(10 %
        // 4) = 2 and the row is ceil(10 / 4) = 3.
        SelectedColum = Mathf.RoundToInt(((FaceSelect/320) * total) % Columns);
        SelectedRow = Mathf.CeilToInt(((FaceSelect / 320) * total) / Columns );

        float offsetX = 1.0f / Columns;
        float offsetY = 1.0f / Rows;
        // Column and row are reduced by one and clamped, so column 0 and column 1 both land on the
        // first cell. For the example, x = 0.25 * 1 = 0.25 and y = 0.125 * 2 = 0.25.
        float x = offsetX * (Mathf.Clamp(SelectedColum - 1, 0, Columns - 1));
        float y = offsetY * (Mathf.Clamp(SelectedRow - 1, 0, Rows - 1));
        // Y is negated so that higher rows move down the texture.
        mat.SetTextureOffset(ID_tex, new Vector2(x, -y));

        // Eye position and radius reach the shader only for materials flagged as Lumion eyes.
        if (isLumionEyes)
        {
          
                mat.SetFloat(ID_eyeX, eyeX);
                mat.SetFloat(ID_eyeY, eyeY);
                mat.SetFloat(ID_eyeSize, eyeRadius);     
        }
    }

    public void AnimatorUpdate()
    {
        // DoUpdateSprite gates this path as well, so a paused face ignores external refresh calls.
        if (DoUpdateSprite)
            UpdateOffset();
    }

    public void Update()
    {
        if(!DoUpdateSprite)
            return;

        if(ForceUpdate)
            UpdateOffset();
    }

    public void UpdateSprites(bool b)
    {
        // Toggled by KibblinFaceBlendingTransition to hold the current cell during a face blend.
        DoUpdateSprite = b;
    }
}
