/*
 * Forwards a bool value to the Animator parameter named by boolName.
 */
using UnityEngine;

public class AnimatorSetBool : MonoBehaviour {


	[SerializeField]
	Animator animator;
	[SerializeField]
	string boolName;

	public void SetBool(bool b)
	{
		animator.SetBool(boolName, b);
	}
}
