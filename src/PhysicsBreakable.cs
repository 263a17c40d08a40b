/*
 * Switches a rigidbody between frozen and simulated and, when it is released, throws it with a
 * random impulse and spin. Awake records the start pose, Start can freeze the body and OnEnable
 * can fire DoPhysics, so a piece can wait still until its object is activated. The inspector
 * buttons add a direction marker, test the impulse or reset the piece to its recorded pose.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class PhysicsBreakable : MonoBehaviour
{
	public bool deactivatePhysicsAtStart;

	public bool doPhysicsOnEnable;

	public Vector2 minMaxForce;

	public Vector2 minMaxAgularForce;

	public Rigidbody targetRb;

	public Transform targetDirection;

	public Transform ExplosionSource;

	private Vector3 initPos;

	private Quaternion initRot;

	public void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(base.transform.position, base.transform.position + (targetDirection.position - base.transform.position).normalized * 0.2f);
	}

	[Button("add direction")]
	public void AddTargetDirection()
	{
		GameObject obj = new GameObject(base.gameObject.name + "_TargetDir");
		obj.transform.parent = base.transform;
		obj.transform.localPosition = new Vector3(0f, 0f, 0.1f);
		targetDirection = obj.transform;
	}

	private void Awake()
	{
		initPos = base.transform.position;
		initRot = base.transform.rotation;
	}

	public void Start()
	{
		if (deactivatePhysicsAtStart)
		{
			DeactivatePhysics();
		}
	}

	public void OnEnable()
	{
		if (doPhysicsOnEnable)
		{
			DoPhysics();
		}
	}

	[Button("deactivate phystest ")]
	public void DeactivatePhysicsTest()
	{
		GetRb();
		targetRb.isKinematic = true;
		targetRb.useGravity = false;
		base.transform.position = initPos;
		base.transform.rotation = initRot;
	}

	public void DeactivatePhysics()
	{
		GetRb();
		targetRb.isKinematic = true;
		targetRb.useGravity = false;
	}

	[Button("Test Impulse")]
	public void DoPhysics()
	{
		GetRb();
		targetRb.isKinematic = false;
		targetRb.useGravity = true;
		if (ExplosionSource != null)
		{
			// With an explosion source, the force pushes away from that point with radius 1;
			// otherwise an impulse goes toward targetDirection.
			targetRb.AddExplosionForce(getForce(), ExplosionSource.position, 1f);
		}
		else
		{
			targetRb.AddForce(getForce() * (targetDirection.position - base.transform.position).normalized, ForceMode.Impulse);
		}
		// Spin is a random amount about the local right axis plus a random vector of length up to
		// 250.
		targetRb.angularVelocity = base.transform.right * Random.Range(minMaxAgularForce.x, minMaxAgularForce.y) + Random.insideUnitSphere * 250f;
	}

	private float getForce()
	{
		return Random.Range(minMaxForce.x, minMaxForce.y);
	}

	private void GetRb()
	{
		// Falls back to this object's Rigidbody when none is assigned.
		if (targetRb == null)
		{
			targetRb = GetComponent<Rigidbody>();
		}
	}

	private System.Collections.IEnumerator DeactivatePhysicsDelayed()
	{
		// The integer overload of Random.Range returns a whole number of seconds from 5 to 9.
		float num = Random.Range(5, 10);
		yield return new WaitForSeconds(num);
		DeactivatePhysics();
	}
}
