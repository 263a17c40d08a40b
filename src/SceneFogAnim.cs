/*
 * Blends the scene's fog colour and distances between two FogSetting values while fading a black
 * background sprite. It can also drive fog directly from inspector values for cutscenes. StartFog
 * and StopFog each stop running coroutines, set the sprite's fade range and run Cr_animateFog
 * between FogA and FogB; StopFog does nothing unless StartFog ran more recently. In cutscene mode,
 * OnEnable saves the current fog, OnDisable restores it, and Update copies the currentFog values
 * into RenderSettings while DoUpdate is on.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;

[ExecuteAlways]
public class SceneFogAnim : MonoBehaviour
{
	public FogSetting FogA;

	public FogSetting FogB;

	public SpriteRenderer bgSprite;

	private float _startAlpha;

	/// <summary>
	/// The coroutine reads _startAlpha and _endAlpha, so they must be set before Animate is called.
	/// </summary>
	private float _endAlpha = 0.7f;

	private bool isFogOn;

	private FogSetting _startingFog;

	[BoxGroup("CutsceneFogAnim", true, false, 0)]
	public bool cutsceneFog;

	[BoxGroup("CutsceneFogAnim", true, false, 0)]
	public bool DoUpdate;

	[BoxGroup("CutsceneFogAnim", true, false, 0)]
	public Color currentFogColor;

	[BoxGroup("CutsceneFogAnim", true, false, 0)]
	public float currentFogStart;

	[BoxGroup("CutsceneFogAnim", true, false, 0)]
	public float currentFogEnd;

	[BoxGroup("CutsceneFogAnim", true, false, 0)]
	public bool animateColor;

	[BoxGroup("CutsceneFogAnim", true, false, 0)]
	public bool animateStartEnd;

	[Button("A to B")]
	public void TestAtoB()
	{
		// The test buttons reuse whatever fade range the last StartFog or StopFog left.
		StopAllCoroutines();
		Animate(FogA, FogB, 1f);
	}

	[Button("B to A")]
	public void TestBtoA()
	{
		StopAllCoroutines();
		Animate(FogB, FogA, 1f);
	}

	public void StopFog()
	{
		if (isFogOn)
		{
			StopAllCoroutines();
			isFogOn = false;
			_startAlpha = 0.7f;
			_endAlpha = 0f;
			Animate(FogB, FogA, 2f);
		}
	}

	public void StartFog()
	{
		StopAllCoroutines();
		isFogOn = true;
		_startAlpha = 0f;
		_endAlpha = 0.7f;
		Animate(FogA, FogB, 1f);
	}

	public void Animate(FogSetting from, FogSetting to, float duration)
	{
		StartCoroutine(Cr_animateFog(from, to, duration));
	}

	private IEnumerator Cr_animateFog(FogSetting from, FogSetting to, float duration)
	{
		bgSprite.gameObject.SetActive(true);
		float t = 0f;
		while (t < duration)
		{
			float t2 = t / duration;
			// The sprite fade ends after 0.3 seconds whatever the duration; for example, at t 0.15
			// with duration 2, the fog is 7.5% of the way along but the sprite is halfway.
			float t3 = Mathf.Clamp01(t / 0.3f);
			RenderSettings.fogColor = Color.Lerp(from._color, to._color, t2);
			RenderSettings.fogStartDistance = Mathf.Lerp(from._start, to._start, t2);
			RenderSettings.fogEndDistance = Mathf.Lerp(from._end, to._end, t2);
			bgSprite.color = new Color(0f, 0f, 0f, Mathf.Lerp(_startAlpha, _endAlpha, t3));
			yield return null;
			// Unscaled time keeps the fog animating while the time scale is 0.
			t += Time.unscaledDeltaTime;
		}
		// The sprite is hidden only after a fade to fully transparent, which only StopFog sets up.
		if (_endAlpha == 0f)
		{
			bgSprite.gameObject.SetActive(false);
		}
	}

	[ContextMenu("Get Fog Color")]
	public void GetCurrentFog()
	{
		_startingFog._color = RenderSettings.fogColor;
		_startingFog._start = RenderSettings.fogStartDistance;
		_startingFog._end = RenderSettings.fogEndDistance;
	}

	public void OnEnable()
	{
		if (cutsceneFog)
		{
			_startingFog._color = RenderSettings.fogColor;
			_startingFog._start = RenderSettings.fogStartDistance;
			_startingFog._end = RenderSettings.fogEndDistance;
		}
	}

	[ContextMenu("Revert Fog Color")]
	public void OnDisable()
	{
		if (cutsceneFog)
		{
			RenderSettings.fogColor = _startingFog._color;
			RenderSettings.fogStartDistance = _startingFog._start;
			RenderSettings.fogEndDistance = _startingFog._end;
		}
	}

	[ContextMenu("Start Fog to currentFog")]
	public void ApplyStartFog()
	{
		currentFogEnd = _startingFog._end;
		currentFogStart = _startingFog._start;
		currentFogColor = _startingFog._color;
	}

	public void Update()
	{
		if (cutsceneFog && DoUpdate)
		{
			if (animateColor)
			{
				RenderSettings.fogColor = currentFogColor;
			}
			if (animateStartEnd)
			{
				RenderSettings.fogStartDistance = currentFogStart;
				RenderSettings.fogEndDistance = currentFogEnd;
			}
		}
	}
}
