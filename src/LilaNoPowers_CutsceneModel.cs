/*
 * Adjusts a mouse model for a cutscene: it can strip the powered look, copy the player's current
 * hat onto the model and apply the golden skin, then remove itself. Awake drops the component at
 * once when all three options are off. Start attaches the hat and launches MouseMaterial_NoPower,
 * which waits for PlayerGlobalData.Instance and then either chains into CheckForGoldenSkin or
 * destroys the component. The golden-skin coroutine also destroys the component when it finishes.
 * When dontDestroy is set, every one of these self-destructions does nothing.
 */
using System;
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;

public class LilaNoPowers_CutsceneModel : MonoBehaviour
{
	public bool NoPowerModel;

	public bool allowGoldenSkin = true;

	public bool allowHats = true;

	public bool dontDestroy;

	[FoldoutGroup("Visuals", 0)]
	public SkinnedMeshRenderer MouseSkinnedMesh;

	[FoldoutGroup("Visuals", 0)]
	public SkinnedMeshRenderer MouseFurA;

	[FoldoutGroup("Visuals", 0)]
	private Material MAT_main;

	[FoldoutGroup("Visuals", 0)]
	private Material MAT_furA;

	[FoldoutGroup("Visuals", 0)]
	public GameObject[] VIZ_Whiskers;

	[FoldoutGroup("Visuals", 0)]
	[ColorUsage(true, true)]
	public Color MouseElectrickColor;

	[FoldoutGroup("Visuals", 0)]
	[ColorUsage(true, true)]
	public Color WhiskerColor_Power;

	[FoldoutGroup("Visuals", 0)]
	[ColorUsage(true, true)]
	public Color MouseGuardianColor;

	[FoldoutGroup("Visuals", 0)]
	[ColorUsage(true, true)]
	public Color WhiskerColor_Guardian;

	[FoldoutGroup("Visuals", 0)]
	public Texture TEX_mouseNoPowers;

	[FoldoutGroup("Visuals", 0)]
	public Texture TEX_mousePower;

	[FoldoutGroup("hats", 0)]
	public Transform HatRoot;

	private GameObject _currentHat;

	public void OnEnable()
	{
		// Sets the global shader float PHOTO to 1 on each enable; nothing here sets it back.
		Shader.SetGlobalFloat("PHOTO", 1f);
	}

	public void Awake()
	{
		// With no no-power swap, no golden skin and no hats, there is nothing left to do, so the
		// component removes itself before Start.
		if (!NoPowerModel && !allowGoldenSkin && !allowHats)
		{
			DestroyThis();
			return;
		}
	}

	[Button("swap")]
	public void SwapModelEditor(MousePlayerController player)
	{
		// Reading .material gives each renderer its own material instance, so the changes below
		// touch only this model.
		MAT_main = MouseSkinnedMesh.material;
		MAT_furA = MouseFurA.material;
		int nameID = Shader.PropertyToID("_EletrickColor");
		int nameID2 = Shader.PropertyToID("_MainTexture");
		int nameID3 = Shader.PropertyToID("_EmissionColor");
		MAT_main.SetColor(nameID, Color.black);
		MAT_furA.SetColor(nameID, Color.black);
		// The texture comes from the passed player rather than from PlayerGlobalData, so this
		// button does not depend on that singleton.
		MAT_main.SetTexture(nameID2, player.TEX_mouseNoPowers);
		MAT_furA.SetTexture(nameID2, player.TEX_mouseNoPowers);
		for (int i = 0; i < VIZ_Whiskers.Length; i++)
		{
			Material material = VIZ_Whiskers[i].GetComponent<MeshRenderer>().material;
			material.SetColor(nameID3, Color.black);
			// Whisker materials go to render queue 3200, after Unity's transparent queue starts at
			// 3000.
			material.renderQueue = 3200;
		}
	}

	public void Start()
	{
		if (allowHats)
		{
			if (_currentHat != null)
			{
				UnityEngine.Object.Destroy(_currentHat);
			}
			// Copies whatever hat the player has spawned; with none, the model stays bare.
			GameObject currentSpawnedHat = PlayerGlobalData.Instance.HATS.currentSpawnedHat;
			if (currentSpawnedHat != null)
			{
				// Parented with worldPositionStays false and then zeroed, so the hat sits exactly
				// on HatRoot.
				GameObject obj = UnityEngine.Object.Instantiate(currentSpawnedHat, HatRoot, false);
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localRotation = Quaternion.identity;
			}
		}
		// Runs even when allowHats is false, because this coroutine also decides when the
		// component removes itself.
		StartCoroutine(MouseMaterial_NoPower());
	}

	public IEnumerator CheckForGoldenSkin()
	{
		// Polls once per frame until the global player data exists, since this can start before
		// that singleton is created.
		while (PlayerGlobalData.Instance == null)
		{
			yield return new WaitForEndOfFrame();
		}
		// Textures change only when the golden upgrade is equipped; in that branch equipped is
		// true, so both renderers get TEX_mouseNoPowers.
		bool equipped = PlayerGlobalData.Instance.upg_golden.equipped;
		if (equipped)
		{
			int nameID = Shader.PropertyToID("_MainTexture");
			MouseSkinnedMesh.material.SetTexture(nameID, equipped ? TEX_mouseNoPowers : TEX_mousePower);
			MouseFurA.material.SetTexture(nameID, equipped ? TEX_mouseNoPowers : TEX_mousePower);
		}
		DestroyThis();
	}

	public IEnumerator MouseMaterial_NoPower()
	{
		while (PlayerGlobalData.Instance == null)
		{
			yield return new WaitForEndOfFrame();
		}
		if (NoPowerModel)
		{
			MAT_main = MouseSkinnedMesh.material;
			MAT_furA = MouseFurA.material;
			int nameID = Shader.PropertyToID("_EletrickColor");
			int nameID2 = Shader.PropertyToID("_MainTexture");
			int nameID3 = Shader.PropertyToID("_EmissionColor");
			MAT_main.SetColor(nameID, Color.black);
			MAT_furA.SetColor(nameID, Color.black);
			// Here the texture comes from the live player through PlayerGlobalData.
			MAT_main.SetTexture(nameID2, PlayerGlobalData.Instance.PLAYER.TEX_mouseNoPowers);
			MAT_furA.SetTexture(nameID2, PlayerGlobalData.Instance.PLAYER.TEX_mouseNoPowers);
			for (int i = 0; i < VIZ_Whiskers.Length; i++)
			{
				Material material = VIZ_Whiskers[i].GetComponent<MeshRenderer>().material;
				material.SetColor(nameID3, Color.black);
				material.renderQueue = 3200;
			}
		}
		// The component ends in one of two ways: through the golden-skin coroutine, or through an
		// immediate DestroyThis.
		if (allowGoldenSkin)
		{
			StartCoroutine(CheckForGoldenSkin());
		}
		else
		{
			DestroyThis();
		}
	}

	private void DestroyThis()
	{
		// Removes only this component, not its GameObject.
		if (!dontDestroy)
		{
			UnityEngine.Object.Destroy(this);
		}
	}

	[Button("Set Guardian Mode")]
	public void MouseMaterial_SetGuardianMode(bool on)
	{
		MAT_main = MouseSkinnedMesh.material;
		MAT_furA = MouseFurA.material;
		int nameID = Shader.PropertyToID("_EletrickColor");
		int nameID2 = Shader.PropertyToID("_EmissionColor");
		// on selects the guardian colours; off restores the electric and power colours set in the
		// inspector.
		MAT_main.SetColor(nameID, on ? MouseGuardianColor : MouseElectrickColor);
		MAT_furA.SetColor(nameID, on ? MouseGuardianColor : MouseElectrickColor);
		for (int i = 0; i < VIZ_Whiskers.Length; i++)
		{
			Material material = VIZ_Whiskers[i].GetComponent<MeshRenderer>().material;
			material.SetColor(nameID2, on ? WhiskerColor_Guardian : WhiskerColor_Power);
			material.renderQueue = 3200;
		}
		// Also publishes the mode as the global shader float GUARDIAN_MODE, 1 or 0.
		Shader.SetGlobalFloat("GUARDIAN_MODE", on ? 1f : 0f);
	}
}
