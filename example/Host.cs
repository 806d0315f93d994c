// Plays the host's part on the stand-ins of stubs/: the loaders, the game and the engine's loop.
using System;
using System.Collections;
using System.Collections.Generic;
using Blocks;
using FrostThrowerNamespace;
using spaar.ModLoader;
using UnityEngine;

public static class Host
{
	/// <summary>
	/// Simulated clock in seconds: each physics step in Step adds Time.fixedDeltaTime, and the
	/// wake-up times in waiting are compared with it.
	/// </summary>
	private static float time;
	/// <summary>
	/// HashSet.Add returns false for a behaviour already present, so each behaviour gets Start only
	/// once.
	/// </summary>
	private static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
	/// <summary>
	/// Suspended coroutines, each mapped to the clock time from which Step resumes it.
	/// </summary>
	private static Dictionary<IEnumerator, float> waiting = new Dictionary<IEnumerator, float>();

	public static void Main(string[] args)
	{
		List<string> specs = new List<string>(args);
		int at = specs.IndexOf("--seconds");
		// Without the flag the mist is held for 2.5 seconds. The flag and its value are removed,
		// so only Name:ComponentType specs remain; "--seconds 1 Stone:BreakOnForce" gives 1 second
		// and one spec.
		float seconds = at < 0 ? 2.5f : float.Parse(specs[at + 1]);
		if(at >= 0) specs.RemoveRange(at, 2);
		// Three physics steps and an update start the loader's behaviours. A block is placed
		// before the simulation starts because StartSimulation copies the placed block.
		Boot();
		Step(3);
		List<GameObject> level = LoadLevel(specs);
		Fire(StartSimulation(Place()), level, seconds);
		Print(level);
		string line;
		while((line = Console.ReadLine()) != null)
		{
			Console.WriteLine(spaar.Commands.Run(line));
			Step(3);
			Print(level);
		}
	}

	/// <summary>
	/// Block 56 (a Steam block with a SteamParticle child carrying ParticleSystem and
	/// ParticleAddForce) and a texture named IceTexture exist before OnLoad runs; the tests show
	/// tagging waits for that texture.
	/// </summary>
	public static void Boot()
	{
		GameObject steamBlock = new GameObject("Steam block");
		GameObject steam = new GameObject("SteamParticle");
		steam.AddComponent<ParticleSystem>();
		steam.AddComponent<ParticleAddForce>();
		steam.transform.parent = steamBlock.transform;
		// Kept across level loads, so the Application.LoadLevel call in LoadLevel leaves block 56
		// in place.
		GameObject.DontDestroyOnLoad(steamBlock);
		Game.AddPiece.blockTypes[56] = steamBlock.transform;
		new Texture2D(64, 64).name = "IceTexture";
		FrostThrowerLoader loader = new FrostThrowerLoader();
		loader.OnLoad();
		Console.WriteLine(loader.DisplayName + " by " + loader.Author + ", version " + loader.Version);
	}

	// A frame: physics steps, then Update.
	public static void Step(int count = 1)
	{
		// Runs count + 1 rounds: the first count advance the clock and send FixedUpdate, and the
		// last sends Update without advancing it. Step(3) moves the clock by 0.06 and sends three
		// FixedUpdates and one Update; Step(0) is a lone Update.
		for(int i = 0; i <= count; ++i)
		{
			if(i < count) time += Time.fixedDeltaTime;
			// Iterates over a copy because Resume can put the routine back into waiting.
			foreach(IEnumerator routine in new List<IEnumerator>(waiting.Keys))
			{
				if(waiting[routine] <= time)
				{
					waiting.Remove(routine);
					Resume(routine);
				}
			}
			// The scene is looked up afresh each round, so an object created during a round gets
			// Start and its messages from the next round on.
			foreach(MonoBehaviour behaviour in GameObject.FindObjectsOfType<MonoBehaviour>())
			{
				// A Start that returns an IEnumerator runs as a coroutine; a void Start gives
				// null, which Resume skips.
				if(started.Add(behaviour)) Resume(Send(behaviour, "Start") as IEnumerator);
				Send(behaviour, i < count ? "FixedUpdate" : "Update");
			}
		}
		// Keys are cleared only after all rounds, so a press or release lasts exactly one Step
		// call.
		Input.keysDown.Clear();
		Input.keysUp.Clear();
	}

	private static object Send(MonoBehaviour behaviour, string message)
	{
		// GetMethod with only a name finds public methods, so a private Start or Update is never
		// sent.
		System.Reflection.MethodInfo method = behaviour.GetType().GetMethod(message);
		return method == null ? null : method.Invoke(behaviour, null);
	}

	private static void Resume(IEnumerator routine)
	{
		// Moves the routine to its next yield, which must be a WaitForSeconds, and schedules it
		// that many seconds past the current clock; a finished routine is dropped.
		if(routine != null && routine.MoveNext()) waiting[routine] = time + ((WaitForSeconds)routine.Current).seconds;
	}

	// A level load, then the level's objects.
	public static List<GameObject> LoadLevel(List<string> specs)
	{
		// Root scene objects not kept by DontDestroyOnLoad are destroyed first. With no specs, one
		// target is made per break or bleed component, each named after its type.
		Application.LoadLevel();
		if(specs.Count == 0)
		{
			foreach(string kind in new string[] { "BreakOnForce", "BreakOnForceNoSpawn", "BreakOnForceNoScaling", "BleedOnJointBreak" })
			{
				specs.Add(kind + ":" + kind);
			}
		}
		List<GameObject> level = new List<GameObject>();
		foreach(string spec in specs)
		{
			// "Stone:BreakOnForce" gives an object named Stone with a BreakOnForce component,
			// whose type is looked up in the assembly that holds IceTag.
			GameObject target = new GameObject(spec.Split(':')[0]);
			target.AddComponent<Rigidbody>();
			target.AddComponent<Renderer>();
			target.AddComponent<Collider>();
			ConfigurableJoint joint = target.AddComponent<ConfigurableJoint>();
			joint.breakForce = 1000f;
			joint.breakTorque = 500f;
			target.AddComponent(typeof(IceTag).Assembly.GetType(spec.Split(':')[1]));
			level.Add(target);
		}
		Step(2);
		return level;
	}

	public static Transform Place()
	{
		// Block 211 is registered during Boot. The copy is in the scene, unlike the prefab, and
		// one Step starts it.
		Transform placed = (Transform)GameObject.Instantiate(Game.AddPiece.blockTypes[211]);
		Step();
		return placed;
	}

	// The simulated machine is a copy of the placed block.
	public static Transform StartSimulation(Transform placed)
	{
		Transform machine = (Transform)GameObject.Instantiate(placed);
		AddPiece.isSimulating = true;
		Game.OnSimulationToggle(true);
		Step();
		return machine;
	}

	// Holds Y, the mist hitting every target.
	public static void Fire(Transform machine, List<GameObject> targets, float seconds)
	{
		// Y is down in the first step only. Then round(seconds / 0.02) steps run, 125 for 2.5
		// seconds, and after each step in which the emitter's rate is above zero every target
		// takes one hit.
		FreezeOnTouch mist = machine.GetComponentInChildren<FreezeOnTouch>();
		ParticleSystem emitter = machine.GetComponentInChildren<ParticleSystem>();
		Input.keysDown.Add("y");
		for(int i = 0; i < Math.Round(seconds / Time.fixedDeltaTime); ++i)
		{
			Step();
			if(emitter.emissionRate > 0f)
			{
				foreach(GameObject target in targets)
				{
					mist.OnParticleCollision(target);
				}
			}
		}
		Input.keysUp.Add("y");
		Step();
	}

	private static void Print(List<GameObject> level)
	{
		foreach(GameObject target in level)
		{
			// Expects each target to carry a NewIceTag by now, plus either a BreakComponent or a
			// BleedOnJointBreak.
			NewIceTag tag = target.GetComponent<NewIceTag>();
			BreakComponent breaker = target.GetComponent<BreakComponent>();
			BleedOnJointBreak bleed = target.GetComponent<BleedOnJointBreak>();
			Console.WriteLine(target.name + ": cold " + tag.cold.ToString("0.00") + (tag.blackened ? " blackened" : "") + (tag.frozen ? " frozen" : "")
				+ (breaker != null ? (breaker.broken ? " broken" : "") + ", strength " + breaker.ForsToBrack : (bleed.killed ? " killed" : "") + ", bleed threshold " + bleed.deathThreshold)
				+ ", joint break force " + target.GetComponent<ConfigurableJoint>().breakForce);
		}
	}
}
