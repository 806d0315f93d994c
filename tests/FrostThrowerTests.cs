/*
 * xUnit tests boot the mod through Host on the stub engine and judge it by its effects: the
 * registered block, the console command, which objects get tagged, firing on Y, how mist hits
 * reach tags, and what cold does to joints and break components. All state lives in statics, so
 * before each test the constructor clears the scene, the OnLevelLoad singleton, the simulation
 * handler and flag, then boots again.
 */
using System.Collections.Generic;
using FrostThrowerNamespace;
using spaar.ModLoader;
using UnityEngine;
using Xunit;

// One class: its tests run one at a time.
public class FrostThrowerTests
{
	public FrostThrowerTests()
	{
		Application.LoadLevel();
		// Destroyed by hand because, as LoadRegistersBlock211 shows, it survives a level load.
		GameObject.Destroy(OnLevelLoad.Instance.gameObject);
		Game.OnSimulationToggle = null;
		AddPiece.isSimulating = false;
		Host.Boot();
	}

	private static GameObject Stone()
	{
		return Host.LoadLevel(new List<string> { "Stone:BreakOnForce" })[0];
	}

	[Fact]
	public void LoadRegistersBlock211()
	{
		Transform prefab = Game.AddPiece.blockTypes[211];
		MyBlockInfo info = prefab.GetComponent<MyBlockInfo>();
		// The prefab for id 211 is named FrostThrower, bound to y and has toggle mode on.
		Assert.True(prefab.name == "FrostThrower" && info.key1 == "y" && info.toggleModeEnabled);
		OnLevelLoad kept = OnLevelLoad.Instance;
		Application.LoadLevel();
		Assert.True(kept == OnLevelLoad.Instance && kept != null);
	}

	[Fact]
	public void NoneShattersTagsWhileSimulating()
	{
		Assert.Contains("FrostThrower commands:\n\tnone", spaar.Commands.Run("help"));
		GameObject stone = Stone();
		// Outside a simulation "none" leaves the stone unfrozen; once a simulation runs, it
		// answers and two steps later the stone is frozen.
		spaar.Commands.Run("none");
		Host.Step(2);
		Assert.False(stone.GetComponent<IceTag>().frozen);
		Host.StartSimulation(Host.Place());
		Assert.Equal("Well, that was pointless...", spaar.Commands.Run("none"));
		Host.Step(2);
		Assert.True(stone.GetComponent<IceTag>().frozen);
	}

	[Fact]
	public void TagsOnceAfterTheIceTexture()
	{
		// Every texture is removed, Boot's IceTexture included, so nothing is tagged until one is
		// created again.
		foreach(Texture2D texture in Resources.FindObjectsOfTypeAll<Texture2D>())
		{
			GameObject.Destroy(texture);
		}
		GameObject rock = new GameObject("Rock");
		rock.AddComponent<Renderer>();
		rock.AddComponent<Rigidbody>();
		new GameObject("Guard").AddComponent<BleedOnJointBreak>();
		Host.Step(3);
		Assert.Empty(GameObject.FindObjectsOfType<IceTag>());
		new Texture2D(64, 64).name = "IceTexture";
		Host.Step(2);
		NewIceTag tag = rock.GetComponent<NewIceTag>();
		Assert.True(tag.iceTexture.name == "IceTexture" && tag.renderers[0] == rock.GetComponent<Renderer>() && tag.sendFrozenMessage[0] == rock.transform);
		new GameObject("Added").AddComponent<Rigidbody>();
		Game.OnSimulationToggle(true);
		Game.OnSimulationToggle(false);
		// After a body is added and simulation toggled on and off, exactly three NewIceTag
		// components exist.
		Assert.Equal(3, GameObject.FindObjectsOfType<NewIceTag>().Length);
	}

	[Fact]
	public void BlockFiresOnY()
	{
		Transform hold = Host.Place();
		Transform steam = hold.FindChild("SteamParticle");
		Assert.True(steam.position.z == 1.5f && steam.GetComponent<FreezeOnTouch>() != null && steam.GetComponent<ParticleAddForce>() == null);
		ParticleSystem held = Host.StartSimulation(hold).GetComponentInChildren<ParticleSystem>();
		hold.GetComponent<MyBlockInfo>().toggleModeEnabled = false;
		ParticleSystem toggled = Host.StartSimulation(hold).GetComponentInChildren<ParticleSystem>();
		Input.keysDown.Add("y");
		Host.Step(0);
		Input.keysDown.Add("x");
		Input.keysUp.Add("y");
		Host.Step();
		// The first copy was made with toggle mode on, the second with it off. After a press of y
		// and its release, the first emits 0 and the second 20; a second press swaps them.
		Assert.Equal("0 20", held.emissionRate + " " + toggled.emissionRate);
		Input.keysDown.Add("y");
		Host.Step(2);
		Assert.Equal("20 0", held.emissionRate + " " + toggled.emissionRate);
	}

	[Fact]
	public void MistFreezesNearestTaggedAncestor()
	{
		NewIceTag tag = Stone().GetComponent<NewIceTag>();
		GameObject chip = new GameObject("Chip");
		chip.AddComponent<Collider>().transform.position = Vector3.one;
		chip.transform.parent = tag.transform;
		Transform placed = Host.Place();
		Host.Step(10);
		placed.GetComponentInChildren<FreezeOnTouch>().OnParticleCollision(chip);
		FreezeOnTouch mist = Host.StartSimulation(placed).GetComponentInChildren<FreezeOnTouch>();
		mist.OnParticleCollision(chip);
		Host.Step(10);
		// The chip sits at (1, 1, 1), which the stub's ClosestPointOnBounds returns. Hits from the
		// placed block, and from the copy before a second OnSimulationToggle(true), leave cold and
		// lastHitPosition at 0.
		Assert.True(tag.cold == 0f && tag.lastHitPosition.x == 0f);
		GameObject loose = new GameObject("Loose");
		mist.OnParticleCollision(loose);
		loose.AddComponent<Rigidbody>();
		Game.OnSimulationToggle(true);
		mist.OnParticleCollision(loose);
		mist.OnParticleCollision(chip);
		Host.Step(4);
		// After that toggle, a hit on the chip counts for the stone's tag, its nearest tagged
		// ancestor: cold 0.06 and hit x 1. Loose stays at cold 0.
		Assert.True(tag.lastHitPosition.x == 1f && loose.GetComponent<NewIceTag>().cold == 0f);
		Assert.Equal(0.06f, tag.cold, 5);
		tag.frozen = true;
		mist.OnParticleCollision(chip);
		Host.Step();
		// A frozen tag gains no more cold.
		Assert.Equal(0.06f, tag.cold, 5);
	}

	[Fact]
	public void ColdWeakensBlackensAndShatters()
	{
		List<GameObject> level = Host.LoadLevel(new List<string>());
		Transform machine = Host.StartSimulation(Host.Place());
		Host.Step(10);
		// One step of mist: round(0.02 / 0.02) = 1.
		Host.Fire(machine, level, 0.02f);
		Host.Step(3);
		// 0.15 to the power 0.06 is about 0.8924, giving about 892.4, 446.2, 89.24 and 53.54.
		// level[2] is BreakOnForceNoScaling and level[3] BleedOnJointBreak, by the default order.
		float val = Mathf.Pow(0.15f, 0.06f);
		ConfigurableJoint joint = level[0].GetComponent<ConfigurableJoint>();
		NewIceTag tag = level[0].GetComponent<NewIceTag>();
		Assert.Equal(0.06f, tag.cold, 5);
		Assert.Equal(1000f * val, joint.breakForce, 2);
		Assert.Equal(500f * val, joint.breakTorque, 2);
		Assert.Equal(100f * val, level[2].GetComponent<BreakComponent>().ForsToBrack, 3);
		Assert.Equal(60f * val, level[3].GetComponent<BleedOnJointBreak>().deathThreshold, 3);
		// Firings add up: 40 more steps do not blacken, 25 more blacken without freezing, and 35
		// more break all three break components, freeze the tag and kill.
		Host.Fire(machine, level, 0.8f);
		Assert.False(tag.blackened);
		Host.Fire(machine, level, 0.5f);
		Assert.True(tag.blackened && !tag.frozen);
		Host.Fire(machine, level, 0.7f);
		for(int i = 0; i < 3; ++i)
		{
			Assert.True(level[i].GetComponent<BreakComponent>().broken);
		}
		Assert.True(tag.frozen && level[3].GetComponent<BleedOnJointBreak>().killed);
	}
}
