/*
 * Publishes the player's position and unscaled time to global shader values every frame, and the
 * model's facing direction only every fifth frame.
 */
using UnityEngine;

public class ShaderSetGlobals : MonoBehaviour
{
	[SerializeField]
	private Transform Player;

	[SerializeField]
	private Transform PlayerModel;

	private void Update()
	{
		if (Time.frameCount % 5 == 0)
		{
			Shader.SetGlobalVector("_PlayerDirection", PlayerModel.transform.forward.normalized);
		}
		Shader.SetGlobalVector("PlayerPos", Player.transform.position);
		Shader.SetGlobalFloat("UnscaledTime", Time.unscaledTime);
	}
}
