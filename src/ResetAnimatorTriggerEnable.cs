/*
 * Clears the listed animator triggers each time the object is enabled, so no pending trigger fires
 * after re-enabling; without an Animator it does nothing.
 */
using UnityEngine;

public class ResetAnimatorTriggerEnable : MonoBehaviour
{
	private Animator animator;

	public string[] triggersToReset;

	public void OnEnable()
	{
		if (animator == null)
		{
			animator = GetComponent<Animator>();
		}
		if (animator != null)
		{
			ResetTriggers();
		}
	}

	private void ResetTriggers()
	{
		for (int i = 0; i < triggersToReset.Length; i++)
		{
			animator.ResetTrigger(triggersToReset[i]);
		}
	}
}
