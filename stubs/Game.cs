// Stand-in for the game's classes that the mod uses; marks show what was done.
using System.Collections.Generic;
using UnityEngine;

public class AddPiece
{
	public static bool isSimulating;
	public Dictionary<int, Transform> blockTypes = new Dictionary<int, Transform>();
}

public class MyBlockInfo : MonoBehaviour
{
	public string key1;
	public bool toggleModeEnabled;
}

public class ParticleAddForce : MonoBehaviour
{
}

public class IceTag : MonoBehaviour
{
	public bool frozen;
	public Renderer[] renderers;
	public Texture2D iceTexture;
	public Transform[] sendFrozenMessage;
	public ConfigurableJoint myJoint;
	public bool blackened;

	public virtual void Freeze()
	{
		frozen = true;
	}

	public void MakeBlack()
	{
		blackened = true;
	}
}

public class BleedOnJointBreak : MonoBehaviour
{
	public float deathThreshold = 60f;
	public bool killed;

	public void KillMe(bool spawn)
	{
		killed = true;
	}
}

// Base of the three break components.
public class BreakComponent : MonoBehaviour
{
	public float ForsToBrack = 100f;
	public float forcePower = 10f;
	public float forceRadius = 2f;
	public bool broken;

	public void BreakExplosion(float power, Vector3 position, float radius, int seed)
	{
		broken = true;
	}
}

public class BreakOnForce : BreakComponent
{
}

public class BreakOnForceNoSpawn : BreakComponent
{
}

public class BreakOnForceNoScaling : BreakComponent
{
}
