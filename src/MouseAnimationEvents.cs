/*
 * Plays footstep and climbing sounds through MasterAudio when animation events call step or
 * treillisStep. step plays a 3D sound at this transform, choosing the sound group from
 * currentGround. This class changes currentGround only for the grass override.
 */
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using UnityEngine;

public class MouseAnimationEvents : MonoBehaviour
{
	public GroundMaterialType currentGround;

	[SoundGroup]
	[BoxGroup("sounds", true, false, 0)]
	public string footstepSound;

	[SoundGroup]
	[BoxGroup("sounds", true, false, 0)]
	public string footstepSound_metal;

	[SoundGroup]
	[BoxGroup("sounds", true, false, 0)]
	public string footstepSound_wood;

	[SoundGroup]
	[BoxGroup("sounds", true, false, 0)]
	public string footstepSound_water;

	[SoundGroup]
	[BoxGroup("sounds", true, false, 0)]
	public string footstepSound_grass;

	[SoundGroup]
	[BoxGroup("sounds", true, false, 0)]
	public string footstepSound_gravel;

	[SoundGroup]
	[BoxGroup("sounds", true, false, 0)]
	public string footstepSound_cloth;

	public bool useOverride;

	public GroundMaterialType overrideType = GroundMaterialType.gravel;

	[SoundGroup]
	public string ClimbtreillisSound;

	private Transform tr;

	private void Start()
	{
		tr = base.transform;
	}

	public void step()
	{
		// The override writes over currentGround, so the replacement lasts until something else
		// sets it. For example, with overrideType gravel, a grass step plays the gravel group and
		// every later step stays gravel.
		if (useOverride && currentGround == GroundMaterialType.grass)
		{
			currentGround = overrideType;
		}
		switch (currentGround)
		{
		case GroundMaterialType.normal:
			MasterAudio.PlaySound3DAtTransformAndForget(footstepSound, base.transform);
			break;
		case GroundMaterialType.metal:
			MasterAudio.PlaySound3DAtTransformAndForget(footstepSound_metal, base.transform);
			break;
		case GroundMaterialType.wood:
			MasterAudio.PlaySound3DAtTransformAndForget(footstepSound_wood, base.transform);
			break;
		case GroundMaterialType.water:
			MasterAudio.PlaySound3DAtTransformAndForget(footstepSound_water, base.transform);
			break;
		case GroundMaterialType.grass:
			MasterAudio.PlaySound3DAtTransformAndForget(footstepSound_grass, base.transform);
			break;
		case GroundMaterialType.cloth:
			MasterAudio.PlaySound3DAtTransformAndForget(footstepSound_cloth, base.transform);
			break;
		case GroundMaterialType.gravel:
			MasterAudio.PlaySound3DAtTransformAndForget(footstepSound_gravel, base.transform);
			break;
		// Any ground value without its own case uses the normal footstep group.
		default:
			MasterAudio.PlaySound3DAtTransformAndForget(footstepSound, base.transform);
			break;
		}
	}

	public void treillisStep()
	{
		// The climbing sound is played without a position, unlike the footsteps.
		MasterAudio.PlaySoundAndForget(ClimbtreillisSound);
	}
}
