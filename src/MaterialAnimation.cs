/*
 * Pulses one float property on one material slot by sampling a curve over time and mapping it
 * between min and max. Start holds animation off for a random 1 to 4 seconds before setting up the
 * material, and SetProperty sets it up earlier when needed.
 */
using System.Collections;
using UnityEngine;

public class MaterialAnimation : MonoBehaviour
{
	public MeshRenderer target;

	public int id;

	public string property = "_EmissivePower";

	private Material mat;

	public AnimationCurve curve;

	public float initVal;

	public float min;

	public float speed = 1f;

	public float max = 1f;

	private int propertyID;

	public bool canAnimate = true;

	private float val;

	public bool delay = true;

	private float offset;

	public IEnumerator Start()
	{
		canAnimate = false;
		yield return new WaitForSeconds(Random.Range(1f, 4f));
		if (mat == null)
		{
			initMaterials();
		}
		canAnimate = true;
	}

	public void initMaterials()
	{
		Material[] materials = target.materials;
		mat = materials[id];
		propertyID = Shader.PropertyToID(property);
		mat.SetFloat(propertyID, initVal);
		if (delay)
		{
			offset = Random.Range(0.1f, 1.2f);
			speed *= Random.Range(0.95f, 1.025f);
		}
	}

	public void Update()
	{
		if (!canAnimate || !target.isVisible)
		{
			return;
		}
		// Example: speed 1, offset 0.5 and time 3.2 give phase 0.7, so the curve is read at 0.7;
		// the % 1 repeats the curve every 1/speed seconds.
		val = Mathf.Lerp(min, max, curve.Evaluate((Time.time * speed + offset) % 1f));
		mat.SetFloat(propertyID, val);
	}

	public void SetProperty(float v)
	{
		if (mat == null)
		{
			initMaterials();
		}
		mat.SetFloat(propertyID, v);
	}
}
