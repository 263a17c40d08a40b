/*
 * Runs a timing puzzle in which the dish sweeps back and forth between two yaw angles, and each
 * shock either starts the sweep or stops it. A stop counts as a win if the stop point lies within
 * _answerRange of answer. A win records itself in Dialogue System Lua variables, increments a
 * shared counter, saves, updates the objective text as a count out of three, and tweens the dish
 * to the answer angle. Initialize must be called to arm the dish, because canInteract stays false
 * until then and shocks are ignored.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using PixelCrushers.DialogueSystem;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class SatelliteDishRotator : MonoBehaviour
{

  public Collider trigger;
  public bool isRotating;
  /// <summary>
  /// At run time isValid marks the puzzle as solved; in the editor it shows whether debugTest would
  /// pass. doUpdate gates the sweep.
  /// </summary>
  public bool isValid, doUpdate;
  public float speed = 1;

  [Range(0f,1f)]
  public float answer= 0.5f;
  public bool shortWay;

  [Range(0f,360f)]
  public float minAngle= 45;
  [Range(0f,360f)]
  public float maxAngle= 270;

  public Transform visual;

  public Minigame kicableMinigame;
  public MinigameObjectiveZone ObjectiveZone;

  [SoundGroup]
  public string SFX_win;
  [SoundGroup]
  public string SFX_Wrong;

  [VariablePopup(false)]
  public string satVar;
  [VariablePopup(false)]
  public string satNumberVar;


  [ReadOnly]
  public Quaternion MinRotation, MaxRotation;

  [Header("viz")]
  public MeshRenderer VIZ_ball;
  [Header("viz")]
  public MeshRenderer VIZ_ball2;
  public Material mat_off;
  public Material mat_on;



  /// <summary>
  /// Half-width of the accepted window: with answer 0.5 and 0.07, any t from 0.43 to 0.57 wins.
  /// </summary>
  public float _answerRange= 0.07f;

  [Header("debug")]
  public bool doDebug = true;
  [Range(0f, 1f)]
  public float debugTest = 0;
  [ReadOnly]
  public float t;
  float localTime;


  bool canInteract;

  public void OnShocked()
  {
    // Once the dish is solved, or before Initialize has armed it, shocks do nothing.
    if (isValid || !canInteract)
    {
      return;
    }

    // Stopping the sweep checks the current t; a miss leaves the dish stopped, and the next shock
    // starts it again.
    if (isRotating)
    {
      isRotating = false;

      if (checkAnswer(t))
      {
        OnWin();
        MasterAudio.PlaySoundAndForget(SFX_win, 1f, 1f, 1f);
        return;
      }
      else
      {
        MasterAudio.PlaySoundAndForget(SFX_Wrong, 1f, 1f, 1f);

      }
    }
    else
    {
      isRotating = true;
    }
  }



  public void OnWin()
  {
    SetMaterialON();

    canInteract = false;
    isValid = true;
    doUpdate = false;
    DialogueLua.SetVariable(satVar, true);
    // Reads the shared count, adds one and writes it back; at 3 or more a conversation starts at a
    // fixed entry.
    int val = DialogueLua.GetVariable(satNumberVar).AsInt;
    val++;
    DialogueLua.SetVariable(satNumberVar, val);

    PlayerGlobalData.Instance.SaveData();

    kicableMinigame.RefreshObjective((val).ToString() + "/3");

    // Turns to the answer angle itself, whatever t the player stopped on.
    Vector3 newRot = new Vector3(0, Mathf.Lerp(minAngle, maxAngle, answer));
    transform.DORotate(newRot, 1).SetEase(Ease.OutBounce);
    trigger.enabled = false;
    GetComponent<EletrickTarget>().DisableShock();
    PlayerGlobalData.Instance.PLAYER.GetFarElectrikTarget();

    if (val >= 3)
    {
      kicableMinigame._SpiritFragment.StartConversationAtEntry(320);
    }

    // Hides the objective zone two seconds after the win, once the one-second bounce tween has
    // finished.
    Invoke("DisableObjectiveZone", 2);
  }

  void DisableObjectiveZone()
  {
    ObjectiveZone.gameObject.SetActive(false);
    ObjectiveZone.TryHide();
  }


  public void Start()
  {
    t = 0;
  }

  [Button("init)")]
  public void Initialize()
  {
    // A stored true means the dish was already solved: this restores the finished look and
    // objective text and never starts rotating.
    if (DialogueLua.GetVariable(satVar).asBool)
    {
      canInteract = false;
      isValid = true;
      doUpdate = false;
      trigger.enabled = false;
      int val = DialogueLua.GetVariable(satNumberVar).AsInt;
      kicableMinigame.RefreshObjective((val).ToString() + "/3");
      SetMaterialON();

      return;
    }
    canInteract = true;
    doUpdate = true;
    isRotating = true;
    isValid = false;
    SetMaterialOff();
    GetComponent<EletrickTarget>().Enableshock();
  }


  public void Update()
  {
    if (isRotating && doUpdate)
    {
      // localTime advances only while rotating, so a stop freezes the sweep phase and a restart
      // continues from that point.
      localTime += Time.deltaTime;
      // t swings between 0 and 1 on a sine; checkAnswer tests this value, which is also the
      // rotation factor on the next line.
      t = (Mathf.Sin(localTime * speed) + 1) / 2;
      transform.rotation = Slerp(MinRotation, MaxRotation, t,shortWay);
    }
  }

  public void SetMaterialON()
  {
    VIZ_ball.material = mat_on;
    VIZ_ball2.material = mat_on;
  }
  public void SetMaterialOff()
  {
    VIZ_ball.material = mat_off;
    VIZ_ball2.material = mat_off;
  }


  public void OnValidate()
  {
    MinRotation = Quaternion.Euler(0, minAngle, 0);
    MaxRotation = Quaternion.Euler(0, maxAngle, 0);

    if (doDebug)
    {
      transform.rotation = Slerp(MinRotation, MaxRotation, debugTest, shortWay);
    }
    // Recomputed on every inspector change, so the facing ray in the gizmo turns green when
    // debugTest falls inside the answer window.
    isValid = checkAnswer(debugTest);
  }

  public bool checkAnswer(float t)
  {
    // Both bounds are inclusive.
    if (t >= answer - _answerRange && t <= answer + _answerRange)
    {
      return true;
    }

    return false;
  }

  public void OnDrawGizmosSelected()
  {
    // The long green ray shows the solution direction, and the short yellow and magenta rays mark
    // the two ends of the sweep.
    Vector3 solution = Slerp(MinRotation,MaxRotation,answer,shortWay)* Vector3.forward;

    Vector3 min = MinRotation* Vector3.forward;
    Vector3 max = MaxRotation* Vector3.forward;

    Debug.DrawRay(transform.position, solution.normalized * 5, Color.green);
    Debug.DrawRay(transform.position, min.normalized * 0.1f, Color.yellow);
    Debug.DrawRay(transform.position, max.normalized * 0.1f, Color.magenta);



    Color c= Color.red;
    if (isValid)
    {
      c = Color.green;
    }

    Debug.DrawRay(transform.position, transform.forward*0.3f, c);
  }

  /// <summary>
  /// Spherical interpolation done by hand: it takes θ from the dot product, weights p by
  /// sin((1−t)θ) and q by sin(tθ), then divides by sin θ. At t=0 this gives sin θ/sin θ·p, which is
  /// p. With shortWay set and a negative dot, p is negated first so the path takes the shorter arc.
  /// </summary>
  public Quaternion Slerp(Quaternion p, Quaternion q, float t, bool shortWay)
  {
    float dot = Quaternion.Dot(p, q);
    if (shortWay && dot < 0.0f)
    {
      return Slerp(ScalarMultiply(p, -1), q, t, true);
    }

    float theta = Mathf.Acos(dot);

    Quaternion sinOut = ScalarMultiply(p, Mathf.Sin((1 - t) * theta));
    Quaternion sinIn = ScalarMultiply(q, Mathf.Sin(t * theta));

    float recSinTheta = 1 / Mathf.Sin(theta);
    return ScalarMultiply(Add(sinOut, sinIn), recSinTheta);
  }

  public Quaternion ScalarMultiply(Quaternion input, float scalar)
  {
    return new Quaternion(input.x * scalar, input.y * scalar, input.z * scalar,input.w*scalar);
  }

  public Quaternion Add(Quaternion p, Quaternion q)
  {
    return new Quaternion(p.x + q.x, p.y + q.y, p.z + q.z, p.w + q.w);
  }

}
