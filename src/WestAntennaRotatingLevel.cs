/*
 * One ring of a stacked rotating puzzle, with four rotation states that each map to a stored Euler
 * rotation, Rot0 to Rot3. A turn steps the state with wraparound and tweens to the stored pose.
 * When the turn ends, the ring checks whether it is connected: the bottom ring needs state 0, a
 * middle ring needs itself and the ring below at 0, and the top ring needs itself and both rings
 * below at 0. It then changes its light colours and fires its hooks and OnRotationComplete.
 * OnEnable sets the state and lights from the Lua variable West.StoryFlag, and two coroutines fade
 * the LEDs one by one.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class WestAntennaRotatingLevel : MonoBehaviour
{
    /// <summary>
    /// This ranges from 0 to 3, and 0 is the connected position that OnTurnComplete checks for.
    /// </summary>
    public int currentState;
    public int startState;
    public int winState;

    public WestAntennaRotatingLevel levelAbove;
    /// <summary>
    /// The top ring reads levelBelow.levelBelow, so it needs two rings assigned below it. A middle
    /// ring needs one.
    /// </summary>
    public WestAntennaRotatingLevel levelBelow;

    public bool isTopLevel;
    public bool isBottomLevel;

    /// <summary>
    /// StoreCurrentStateRot fills these in the editor, one for each state.
    /// </summary>
    [SerializeField] private Vector3 Rot0;
    [SerializeField] private Vector3 Rot1;
    [SerializeField] private Vector3 Rot2;
    [SerializeField] private Vector3 Rot3;

    [SerializeField]
    public GameObject VFXLightOn;


    [FoldoutGroup("Hooks")]
    public UnityEvent OnConnected;
    [FoldoutGroup("Hooks")]
    public UnityEvent OnDisconnected;
    [FoldoutGroup("Hooks")]
    public UnityEvent OnRotate;
    public System.Action OnRotationComplete;

    [FoldoutGroup("Feedback Viz")]
    public MeshRenderer[] LightsOnOff;
    public GameObject CrossOff;
    [ColorUsage(false, true)]
    public Color Color_On;
    [ColorUsage(false, true)]
    public Color Color_Off;
    /// <summary>
    /// Built lazily by GetMaterials from Renderer.material, which returns a separate material for
    /// each renderer, so colour changes affect only this ring.
    /// </summary>
    private Material[] LightbulbsMats;
    private int shader_lightbulbEmi;
    public AnimationCurve curveSeq;

    private void Awake()
    {
        shader_lightbulbEmi = Shader.PropertyToID("_MainColor");
    }

    public void OnEnable()
    {
        var val = DialogueLua.GetVariable("West.StoryFlag").AsInt;


        if (val < 6)
        {
            //current state
            currentState = startState;
            TurnOffMat();
        }
        if (val == 6)
        {
            currentState = startState;
            UpdateMaterials(false);
        }
        if (val == 7 || val == 8)
        {
            UpdateMaterials(true);
            currentState = winState;
        }
        applyRot();
    }



    [Button("Store rotation")]
    public void StoreCurrentStateRot()
    {
        if (currentState == 0)
        {
            Rot0 = transform.localRotation.eulerAngles;
        }
        if (currentState == 1)
        {
            Rot1 = transform.localRotation.eulerAngles;
        }
        if (currentState == 2)
        {
            Rot2 = transform.localRotation.eulerAngles;
        }
        if (currentState == 3)
        {
            Rot3 = transform.localRotation.eulerAngles;
        }
    }

    [Button("APPLY rotation")]
    public void applyRot()
    {
        transform.localRotation = Quaternion.Euler(GetRotFromState(currentState));
    }


    [Button("Turn Right")]
    public void TurnRight()
    {
        // Finishes any running turn first, so rapid presses never start from a half-rotated pose;
        // a finished turn that completes the tower stops the rings before this one turns.
        transform.DOComplete();
        if (!canRotate)
        {
            return;
        }
        if (currentState == 3)
        {
            currentState = 0;
        }
        else
        {
            currentState++;
        }
        OnRotate?.Invoke();
        // This is a 1 s OutBounce tween. The connection check runs only when it finishes, so a
        // bounce still in progress has not been judged yet.
        transform.DOLocalRotate(GetRotFromState(currentState), 1).SetEase(Ease.OutBounce).OnComplete(OnTurnComplete);
    }

    [Button("Turn Left")]
    public void TurnLeft()
    {
        // Turning left from state 0 wraps to 3.
        transform.DOComplete();
        if (!canRotate)
        {
            return;
        }
        if (currentState == 0)
        {
            currentState = 3;
        }
        else
        {
            currentState--;
        }
        OnRotate?.Invoke();
        transform.DOLocalRotate(GetRotFromState(currentState), 1).SetEase(Ease.OutBounce).OnComplete(OnTurnComplete);
    }

    public void OnTurnComplete()
    {
        if (isTopLevel)
        {
            if ((levelBelow.currentState == 0) && levelBelow.levelBelow.currentState == 0 && currentState == 0)
            {
                UpdateMaterials(true);
                OnConnected?.Invoke();
            }
            else
            {
                UpdateMaterials(false);
                OnDisconnected?.Invoke();
            }
        }
        else if (isBottomLevel)
        {
            if (currentState == 0)
            {
                UpdateMaterials(true);
                OnConnected?.Invoke();
            }
            else
            {
                UpdateMaterials(false);
                OnDisconnected?.Invoke();
            }
        }
        else
        {
            if ((levelBelow.currentState == 0) && currentState == 0)
            {
                UpdateMaterials(true);
                OnConnected?.Invoke();
            }
            else
            {
                UpdateMaterials(false);
                OnDisconnected?.Invoke();
            }
        }
        OnRotationComplete?.Invoke();
    }

    public Vector3 GetRotFromState(int state)
    {
        if (state == 0)
        {
            return Rot0;
        }
        if (state == 1)
        {
            return Rot1;
        }
        if (state == 2)
        {
            return Rot2;
        }
        if (state == 3)
        {
            return Rot3;
        }
        return Rot0;
    }


    public void GetMaterials()
    {
        LightbulbsMats = new Material[LightsOnOff.Length];
        for (int i = 0; i < LightsOnOff.Length; i++)
        {
            LightbulbsMats[i] = LightsOnOff[i].material;
        }
    }


    public void UpdateMaterials(bool isOn)
    {
        if (LightbulbsMats == null)
        {
            GetMaterials();
        }

        Color tarColor = isOn ? Color_On : Color_Off;
        for (int i = 0; i < LightbulbsMats.Length; i++)
        {
            LightbulbsMats[i].DOComplete();
            LightbulbsMats[i].DOColor(tarColor, shader_lightbulbEmi, Random.Range(0.1f, 0.35f)).SetEase(Ease.InOutBack);
        }
        CrossOff.SetActive(!isOn);

    }

    [Button("turn off")]
    public void TurnOffMat()
    {
        if (LightbulbsMats == null)
        {
            GetMaterials();
        }

        Color tarColor = Color.black;
        for (int i = 0; i < LightbulbsMats.Length; i++)
        {
            LightbulbsMats[i].DOComplete();
            LightbulbsMats[i].SetColor(shader_lightbulbEmi, Color.black);
        }

    }


    public void LightUpLeds()
    {
        StartCoroutine(LightUpSeq());
    }
    public IEnumerator LightUpSeq()
    {
        Color tarColor = Color_Off;
        TurnOffMat();
        for (int i = 0; i < LightbulbsMats.Length; i++)
        {
            LightbulbsMats[i].DOComplete();
            LightbulbsMats[i].DOColor(tarColor, shader_lightbulbEmi, Random.Range(0.1f, 0.35f)).SetEase(curveSeq);
            Destroy(Instantiate(VFXLightOn, LightsOnOff[i].transform.position, Random.rotation), Random.Range(1f, 3f));
            yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));
        }
    }

    public void LightOffLeds()
    {
        StartCoroutine(LightOffSeq());
    }

    public IEnumerator LightOffSeq()
    {
        Color tarColor = Color.black;
        for (int i = 0; i < LightbulbsMats.Length; i++)
        {
            LightbulbsMats[i].DOComplete();
            LightbulbsMats[i].DOColor(tarColor, shader_lightbulbEmi, Random.Range(0.1f, 0.35f)).SetEase(curveSeq);
            yield return new WaitForSeconds(Random.Range(0.2f, 0.8f));
        }
    }

    /// <summary>
    /// When false, a turn call still completes any running tween but does not start a new one.
    /// </summary>
    public bool canRotate = true;
}
