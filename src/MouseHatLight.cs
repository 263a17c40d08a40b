/*
 * Feeds the antenna minigame's nearest-element distance into the hat light animator each frame,
 * except during a tutorial window in which the value is held at 0 for a given duration.
 */
using System.Collections;
using UnityEngine;

public class MouseHatLight : MonoBehaviour
{
	public Minigame_AntennaMaterials minigame;

	public Animator animator;

	private int idDist;

	private bool _tuto;

	private void Start()
	{
		idDist = Animator.StringToHash("distance");
	}

	private void Update()
	{
		if (minigame != null && !_tuto)
		{
			animator.SetFloat(idDist, minigame.nearElementDist);
		}
	}

	public IEnumerator ShowLightTuto(float duration)
	{
		_tuto = true;
		for (float t = 0f; t < duration; t += Time.deltaTime)
		{
			animator.SetFloat(idDist, 0f);
			yield return null;
		}
		_tuto = false;
	}

	public void StartLightTuto(float t)
	{
		StartCoroutine(ShowLightTuto(t));
	}
}
