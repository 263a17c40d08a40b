/*
 * Keeps the global shader vector _ElekPos at this object's position and moves it far below the
 * scene, to y -9999, when the object is disabled.
 */
using UnityEngine;

public class ShaderSetGlobals_WirePosition : MonoBehaviour
{
	private int id;

	public void OnDrawGizmosSelected()
	{
		Shader.SetGlobalVector("_ElekPos", base.transform.position);
	}

	public void Awake()
	{
		id = Shader.PropertyToID("_ElekPos");
		Shader.SetGlobalVector(id, base.transform.position);
	}

	public void Update()
	{
		Shader.SetGlobalVector(id, base.transform.position);
	}

	public void OnDisable()
	{
		Shader.SetGlobalVector(id, new Vector3(0f, -9999f, 0f));
	}
}
