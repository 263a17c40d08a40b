/*
 * Turns a face between front, left and right poses according to how the camera's side lines up
 * with the reference transform. It also passes the reference's forward to the child sprites'
 * materials. Start caches the main camera and each child sprite's material, and the buttons record
 * the current local rotation as a pose.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class SpiritFace_FollowCam : MonoBehaviour
{
    Transform cam;


    public Quaternion frontRotation;
    public Quaternion leftRotation;
    public Quaternion rightRotation;


    // Start is called before the first frame update
    void Start()
    {
        cam = Camera.main.transform;

        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();

        spriteMats = new Material[sprites.Length];
        for (int i = 0; i < sprites.Length; i++)
        {
            spriteMats[i] = sprites[i].material;

        }
    }

    [Button("set front")]
    public void SetFront()
    {
        frontRotation = transform.localRotation;
    }

    [Button("set left")]
    public void SetLeft()
    {
        leftRotation = transform.localRotation;
    }

    [Button("set right")]
    public void SetRight()
    {
        rightRotation = transform.localRotation;
    }


    public bool doFace = true;
    public Transform refTransform;
    [ReadOnly] public float SideDot; 

    SpriteRenderer[] Face_sprites;
    Material[] spriteMats; 

    // Update is called once per frame
    void Update()
    {
        if (!doFace)
        {
            return;
        }       

        Vector3 camForward = cam.transform.right.normalized;
        Vector3 faceForward = refTransform.forward.normalized;
        camForward.y = 0; faceForward.y = 0;

        // Both vectors are flattened; a reference facing the camera's left gives 1 and the full
        // left pose, while a perpendicular one gives 0 and the front pose.
        SideDot = -Vector3.Dot(camForward, faceForward);
       

        var targetRotation = Mathf.Sign(SideDot) > 0 ? leftRotation : rightRotation;
        var targetDot = Mathf.Abs(SideDot);


        transform.localRotation = Quaternion.LerpUnclamped(frontRotation, targetRotation, Mathf.Abs(targetDot));
        UpdateShaderDir();
    }


    [Button("update shader dir")]
    public void UpdateShaderDir()
    {
        for (int i = 0; i < spriteMats.Length; i++)
        {
            // Update calls this after the rotation while doFace is set, so the shader's _dir
            // follows the reference every frame.
            spriteMats[i].SetVector("_dir", refTransform.forward.normalized);

        }
    }
}
