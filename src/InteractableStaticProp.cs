/*
 * A shockable prop that, on each hit, plays a shock animation with a random speed. If an object is
 * hidden inside it, EjectSequence freezes game time and flies that object along a curved path,
 * watched through a dedicated camera. If nothing is hidden, it flashes its emissive materials and
 * drops energy collectibles, then moves its visuals to a non-conductive layer once the hit limit
 * is reached. HideObjectInside arms the ejection. EjectSequence runs on unscaled time and restores
 * timeScale at its end, and ForceStopEjectSequence can abort it.
 */
using System.Collections;
using Cinemachine;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

public class InteractableStaticProp : EletrickTarget {

    public event VoidEvent OnPropsHit;
    public delegate void VoidEvent(InteractableStaticProp itc);

    public Transform HiddenObject;
    public Animator animator;

    public float shockCooldown = 1f;

    [FoldoutGroup("EjectProps Anim")]
    public GameObject[] visuals;

    /// <summary>
    /// Layer names used to switch the visuals between conductive and non-conductive.
    /// </summary>
    [FoldoutGroup("EjectProps Anim")]
    private string layer_Energy = "Conductive";

    [FoldoutGroup("EjectProps Anim")]
    private string layer_Empty = "Default";

    /// <summary>
    /// -1 means the main material of every visual. Any other value selects only the material at
    /// that index on the first visual.
    /// </summary>
    [FoldoutGroup("EjectProps Anim")]
    public int matID = -1;
    [FoldoutGroup("EjectProps Anim")]
    public AnimationCurve EjectYCurve;
    [FoldoutGroup("EjectProps Anim")]
    public Transform EjectStartPos;
    [FoldoutGroup("EjectProps Anim")]
    public Transform EjectEndPos;
    [FoldoutGroup("EjectProps Anim")]
    public float EjectAnimTime;
    [FoldoutGroup("EjectProps Anim")]
    [Range(0.01f, 0.499f)]
    public float EjectCurveBias;
    [FoldoutGroup("EjectProps Anim")]
    public CinemachineVirtualCamera EjectCamera;
    [FoldoutGroup("EjectProps Anim")]
    public float EjectDelay;
    [FoldoutGroup("EjectProps Anim")]
    public bool KeepCameraAtPlayerPosition = true;

    [ShowIf("previewCurve")]
    [FoldoutGroup("EjectProps Anim")]
    public int previewCount = 256;

    [ShowIf("previewCurve")]
    [FoldoutGroup("EjectProps Anim")]
    public bool onlyWhenSelected = true;

    [FoldoutGroup("EjectProps Anim")]
    public bool previewCurve;

    private bool canEject;

    [FoldoutGroup("Energy Drop")]
    private EnergyCollectibleSpawner energySpawner;
    [FoldoutGroup("Energy Drop")]
    public bool dropEnergyOnHit = true;

    [FoldoutGroup("Energy Drop")]
    public bool overrideEnergyDirection;

    [FoldoutGroup("Energy Drop")]
    public int MinEnergy = 1;

    [FoldoutGroup("Energy Drop")]
    public int MaxEnergy = 3;
    [FoldoutGroup("Energy Drop")]
    private int currentHits;
    private int emiID = -1;

    /// <summary>
    /// The shader property ID is looked up once and then cached.
    /// </summary>
    private int emissiveID {
        get {
            if (emiID == -1)
                emiID = Shader.PropertyToID("_EmissionColor");
            return emiID;
        }
        set => emiID = value;
    }

    [FoldoutGroup("Energy Drop")]
    public Transform energySpawn;

    /// <summary>
    /// Start forces this to 1, so energy drops only on the first hit.
    /// </summary>
    private int _MaxHits = 1;

    [ReadOnly]
    public float lastEnergyTime;

    private bool matsInitialized;
    private Material[] mats;

    public override void Start() {
        base.Start();

        if (energySpawn == null)
            energySpawn = transform;

        _MaxHits = 1;

        lastEnergyTime = 0;
    }

    void initializeMats() {
        if (matID == -1) {
            mats = new Material[visuals.Length];
            for (int i = 0; i < visuals.Length; i++) {

                // Renderer.material gives each renderer its own material instance, so the flash
                // does not change shared materials.
                mats[i] = visuals[i].GetComponent<MeshRenderer>().material;



            }
        } else {
            mats = new Material[1];
            mats[0] = visuals[0].GetComponent<MeshRenderer>().materials[matID];


        }

        matsInitialized = true;
    }

    public override void OnHit() {
        base.OnHit();
        if (OnPropsHit != null)
            OnPropsHit(this);
        animator.speed = Random.Range(0.8f, 1.2f);
        animator.Play("shock", 0, 0);

        // Ejection needs both an object and canEject, which HideObjectInside sets.
        if (HiddenObject != null && canEject) {
            HiddenObject.gameObject.SetActive(true);
            StartCoroutine(EjectSequence());
        }
        // Energy drops only when nothing is hidden inside. The spawner is found lazily, first
        // through the neighborhood manager and then by searching the scene.
        if (dropEnergyOnHit && HiddenObject == null) {
            if (energySpawner == null)
                energySpawner = PlayerGlobalData.Instance._neighborhoodManager.EnergySpawner;

            if (energySpawner == null)
                energySpawner = FindObjectOfType<EnergyCollectibleSpawner>();

            currentHits++;

            PropsMaterialShock();
            if (overrideEnergyDirection) {
                // The integer Random.Range excludes its upper bound. With MinEnergy 1 and
                // MaxEnergy 3 this drops 1 or 2 energy.
                energySpawner.SpawnEnergy(Random.Range(MinEnergy, MaxEnergy), energySpawn, energySpawn.forward);
            } else {
                energySpawner.SpawnEnergy(Random.Range(MinEnergy, MaxEnergy), energySpawn);
            }

            // Once the hit limit is reached, drops stop and the visuals leave the conductive
            // layer.
            if (currentHits >= _MaxHits) {
                dropEnergyOnHit = false;

                for (int i = 0; i < visuals.Length; i++) {
                    visuals[i].layer = LayerMask.NameToLayer(layer_Empty);
                }
            }
        }
    }

    public void SetLayerConductive(bool b) {
        for (int i = 0; i < visuals.Length; i++) {
            visuals[i].layer = LayerMask.NameToLayer(b ? layer_Energy : layer_Empty);
        }
    }


    /// <summary>
    /// Sets the layer again from the hit count. It does not reset currentHits, so a prop that is
    /// used up stays non-conductive.
    /// </summary>
    public void ResetState() {
        if (currentHits >= _MaxHits) {
            dropEnergyOnHit = false;

            for (int i = 0; i < visuals.Length; i++) {
                visuals[i].layer = LayerMask.NameToLayer(layer_Empty);
            }
        } else {
            for (int i = 0; i < visuals.Length; i++) {
                visuals[i].layer = LayerMask.NameToLayer(layer_Energy);
            }
        }
    }

    public void PropsMaterialShock() {
        if (!matsInitialized)
            initializeMats();

        if (matID == -1) {
            for (int i = 0; i < mats.Length; i++) {

                mats[i].DOComplete();
                // Color components above 1 give an HDR glow. SetUpdate(true) lets the fade back to
                // black run even while timeScale is 0.
                mats[i].SetColor(emissiveID, new Color(1.86f, 1.46f, 0.46f, 1.0f));
                mats[i].DOBlendableColor(Color.black, emissiveID, Random.Range(0.17f, 0.35f)).SetUpdate(true);

            }
        } else {
            mats[0].DOComplete();
            mats[0].SetColor(emissiveID, new Color(1.86f, 1.46f, 0.46f, 1.0f));
            mats[0].DOBlendableColor(Color.black, emissiveID, Random.Range(0.17f, 0.35f)).SetUpdate(true);

        }
    }

    public void ShowClue() {

    }

    /// <summary>
    /// The object is hidden and parked 10 units below the eject start, and the eject camera aims at
    /// it.
    /// </summary>
    public void HideObjectInside(Transform tr) {
        HiddenObject = tr;
        tr.gameObject.SetActive(false);

        tr.position = EjectStartPos.position;
        tr.position += new Vector3(0, -10, 0);
        EjectCamera.LookAt = tr;
        canEject = true;

        animator.SetBool("hasSpirit", true);
    }

    public void DetachHiddenObject() {
        animator.SetBool("hasSpirit", false);

        HiddenObject = null;
        canEject = false;
    }

    public void FocusCamera() {

        // The camera is unparented so it stays in place on its own while active. Optionally it
        // starts from the player's camera position.
        EjectCamera.transform.parent = null;
        if (KeepCameraAtPlayerPosition)
            EjectCamera.transform.position = PlayerGlobalData.Instance.PLAYER._camera.position;
        EjectCamera.gameObject.SetActive(true);

    }

    public void StopCamera() {
        EjectCamera.gameObject.SetActive(false);
        EjectCamera.transform.parent = transform;
    }

    public bool isInEjectSequence;
    public IEnumerator EjectSequence() {
        isInEjectSequence = true;
        FocusCamera();
        // Game time is frozen during the ejection, so every wait and step below uses realtime or
        // unscaled delta.
        Time.timeScale = 0f;

        yield return new WaitForSecondsRealtime(EjectDelay);
        float duration = EjectAnimTime;

        var curve = EjectYCurve;
        Vector3 targetPos = EjectEndPos.position;
        Vector3 originPos = EjectStartPos.position;
        Vector3 pos = originPos;
        float bias = EjectCurveBias;

        if (HiddenObject != null) {
            Vector3 lookAt = targetPos;
            lookAt.y = HiddenObject.transform.position.y;

            HiddenObject.transform.LookAt(lookAt, Vector3.up);
        }

        // t counts seconds and is never divided by duration, and the curve is also evaluated at t.
        // Lerp clamps remappedTime above 1, so past one second the object holds the end position
        // plus the curve height.
        for (float t = 0; t < duration; t += Time.unscaledDeltaTime) {
            float remappedTime = 0;
            float b = 0f;
            float c = 10;

            // EjectCurveBias is limited to 0.01–0.499, so b = (0.5 - bias) * 20. For example, a
            // bias of 0.25 gives b = 5. At t = 0.5, t^5 is about 0.031, so the object is only
            // about 3% of the way and accelerates late.
            if (bias < 0.5f) {
                b = (0.5f - bias) * 2f * c;
            } else if (bias > 0.5f) {
                b = 1f / ((bias - 0.5f) * 2f * c);
            } else {
                b = 1f;
            }

            remappedTime = Mathf.Pow(t, b);

            pos = Vector3.Lerp(originPos, targetPos, remappedTime);
            pos.y += curve.Evaluate(t);
            HiddenObject.transform.position = pos;
            yield return null;
        }

        HiddenObject = EjectEndPos;

        if (isInEjectSequence) {
            DetachHiddenObject();
        }

        StopCamera();
        // A short realtime pause follows the camera switch before normal time resumes.
        yield return new WaitForSecondsRealtime(0.1f);
        Time.timeScale = 1f;
        isInEjectSequence = false;
        animator.updateMode = AnimatorUpdateMode.Normal;
    }

    /// <summary>
    /// Stops every coroutine on this component, including any running ejection, then restores time,
    /// the camera and the hidden-object state.
    /// </summary>
    public void ForceStopEjectSequence() {
        StopAllCoroutines();
        Time.timeScale = 1f;
        StopCamera();
        isInEjectSequence = false;
        DetachHiddenObject();
    }
}
