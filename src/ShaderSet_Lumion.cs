/*
 * Gives a core material the offset from this object to VelocityTr as _Velocity. With ForceUpdate
 * on, it also moves VelocityTr back toward this object each frame, so the offset shrinks over
 * time.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[ExecuteAlways]
public class ShaderSet_Lumion : MonoBehaviour
{
	public bool ForceUpdate;

	public bool EditorUpdate;

	public Transform VelocityTr;

	public MeshRenderer Core_rend;

	[ReadOnly]
	public Vector3 _vel;

	public float reshapeSpeed = 5f;

	private Material _lumionCoreMat;

	private int ID_vel;

	public void OnDrawGizmos()
	{
		if (VelocityTr != null)
		{
			Debug.DrawLine(base.transform.position, base.transform.position + _vel, Color.green);
		}
	}

	[Button("Refresh refs")]
	public void GetRefs()
	{
		if (Application.isEditor && !Application.isPlaying)
		{
			// Outside play mode the shared material is edited, so no instance is created in the
			// editor; in play mode .material gives a per-renderer copy.
			_lumionCoreMat = Core_rend.sharedMaterial;
		}
		else
		{
			_lumionCoreMat = Core_rend.material;
		}
		ID_vel = Shader.PropertyToID("_Velocity");
	}

	public void Update()
	{
		if (ForceUpdate)
		{
			UpdateLumionShader();
			if (VelocityTr != null)
			{
				// Example: offset (1,0,0), reshapeSpeed 5 and deltaTime 0.02 move VelocityTr 0.1
				// toward this object.
				VelocityTr.transform.position += -_vel * reshapeSpeed * Time.deltaTime;
			}
		}
	}

	public void UpdateLumionShader()
	{
		if (_lumionCoreMat == null)
		{
			GetRefs();
		}
		_vel = VelocityTr.transform.position - base.transform.position;
		_lumionCoreMat.SetVector(ID_vel, _vel);
	}
}
