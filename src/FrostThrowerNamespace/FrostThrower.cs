/*
 * Weakens and then breaks physics objects that the block's particle stream hits. `OnLevelLoad`
 * waits until it finds a texture named `"IceTexture"`. It then attaches a `NewIceTag` to each
 * object with a `BleedOnJointBreak` or `Rigidbody` that lacks an `IceTag`, and repeats this on
 * every simulation toggle. `FrostThrower` sets up a particle stream whose emission follows the
 * bound key. `FreezeOnTouch` walks from each hit object up to the nearest `IceTag` and calls
 * `Freeze`. On a `NewIceTag`, `Freeze` starts a short countdown during which `FixedUpdate` adds
 * cold, scales break thresholds down and finally breaks the object.
 */
using UnityEngine;
using System.Collections; 
using System.Collections.Generic;
using spaar.ModLoader;

namespace FrostThrowerNamespace
{
	public class NewIceTag : IceTag
	{
		/// <summary>
		/// Counts the physics steps still left to add cold. Each `Freeze` resets it to 3, so cold
		/// keeps rising only while hits arrive at least every three steps.
		/// </summary>
		private int frozenThisFixedUpdate = 0; 
		/// <summary>
		/// Physics seconds of exposure: at 1 the object turns black, at 2 it breaks.
		/// </summary>
		public float cold = 0f; 
		/// <summary>
		/// These originals are captured once, so each scaling starts from unweakened values instead
		/// of compounding.
		/// </summary>
		private float orgTorqueForce = 0f; 
		private float orgBreakForce = 0f; 
		private float originalForce = 0f;
		private BleedOnJointBreak bleedOnJointBreak; 
		public Vector3 lastHitPosition = Vector3.zero; 
		private BreakOnForce breakOnForce; 
		private BreakOnForceNoScaling breakOnForceNoScaling; 
		private BreakOnForceNoSpawn breakOnForceNoSpawn; 
		private bool checkedForComponents = false; 
		private bool isCold = false; 
		
		/// <summary>
		/// The first call in a simulation caches components and original thresholds. Only the first
		/// of `BreakOnForce`, `BreakOnForceNoSpawn` and `BreakOnForceNoScaling` that exists is
		/// used.
		/// </summary>
		public override void Freeze()
		{
			if(AddPiece.isSimulating)
			{
				if(!checkedForComponents)
				{
					checkedForComponents = true; 
					bleedOnJointBreak = GetComponent<BleedOnJointBreak>();
					rigidbody.drag = 0; 
					myJoint = GetComponent<ConfigurableJoint>(); 
					if(myJoint != null)
					{
						orgTorqueForce = myJoint.breakTorque; 
						orgBreakForce = myJoint.breakForce; 
					}
					breakOnForce = GetComponent<BreakOnForce>();
					if (breakOnForce == null)
					{
						breakOnForceNoSpawn = GetComponent<BreakOnForceNoSpawn>();
						if (breakOnForceNoSpawn == null)
						{
							breakOnForceNoScaling = GetComponent<BreakOnForceNoScaling>();
							if (breakOnForceNoScaling != null)
							{
								originalForce = breakOnForceNoScaling.ForsToBrack;
							}
						}
						else
						{
							originalForce = breakOnForceNoSpawn.ForsToBrack;
						}
					}
					else
					{
						originalForce = breakOnForce.ForsToBrack;
					}
				}
				frozenThisFixedUpdate = 3; 
			}
		}

		/// <summary>
		/// Resets `cold` and the component lookup, so the cached values come from this simulation's
		/// objects.
		/// </summary>
		public void Start()
		{
			if(AddPiece.isSimulating)
			{
				cold = 0f;
				renderers = GetComponentsInChildren<Renderer>();
				checkedForComponents = false; 
			}
		}
		
		public void FixedUpdate()
		{
			if(frozenThisFixedUpdate > 0)
			{
				frozenThisFixedUpdate--; 
				// With a 0.02 step, one `Freeze` adds 0.06, and reaching 1 takes about 50 steps of
				// continued hits.
				cold += Time.fixedDeltaTime; 
				if(!isCold && cold >= 1f)
				{
					MakeBlack(); 
					isCold = true; 
				}
				else if(cold >= 2f)
				{
					frozen = true; 
					frozenThisFixedUpdate = 0; 
					if(bleedOnJointBreak != null) bleedOnJointBreak.KillMe(false); 
					if (breakOnForce != null)
					{
						breakOnForce.BreakExplosion(breakOnForce.forcePower, lastHitPosition, breakOnForce.forceRadius, 0);
					}
					else if (breakOnForceNoSpawn != null)
					{
						breakOnForceNoSpawn.BreakExplosion(breakOnForceNoSpawn.forcePower, lastHitPosition, breakOnForceNoSpawn.forceRadius, 0);
					}
					else if (breakOnForceNoScaling != null)
					{
						breakOnForceNoScaling.BreakExplosion(breakOnForceNoScaling.forcePower, lastHitPosition, breakOnForceNoScaling.forceRadius, 0);
					}
					// Returning skips the scaling below, since the object is already broken.
					return; 
				}
				// Threshold factor: cold 0.5 gives about 0.387, cold 1 gives 0.15 and cold 1.9
				// gives about 0.027.
				float val = Mathf.Pow(0.15f, cold); 
				
				// Starts from 60, so at cold 1 the threshold is 9.
				if(bleedOnJointBreak != null) bleedOnJointBreak.deathThreshold = 60f * val; 
				if(myJoint != null)
				{
					myJoint.breakForce = orgBreakForce * val; 
					myJoint.breakTorque = orgTorqueForce * val; 
				}
				if (breakOnForce != null)
				{
					breakOnForce.ForsToBrack = originalForce * val;
				}
				else if (breakOnForceNoSpawn != null)
				{
					breakOnForceNoSpawn.ForsToBrack = originalForce * val;
				}
				else if (breakOnForceNoScaling != null)
				{
					breakOnForceNoScaling.ForsToBrack = originalForce * val;
				}
			}
		}		
	}
	
	public class OnLevelLoad : SingleInstance<OnLevelLoad>
	{
		public override string Name { get { return "OnLevelLoad"; } }
		
		public void Start ()
		{
			// `AddIceTags` ignores its argument, so it tags on every toggle whatever the
			// direction.
			Game.OnSimulationToggle += AddIceTags; 
		}
		
		public void GetIceTexture()
		{
			Texture2D[] allTextures = Resources.FindObjectsOfTypeAll<Texture2D>(); 
			foreach(Texture2D text in allTextures)
			{
				if(text.name == "IceTexture")
				{
					iceTexture = text; 
					break; 
				}
			}
		}
		
		GameObject checkIfLevelIsLoaded = null; 
		
		/// <summary>
		/// A 2×2 placeholder texture. A height of 2 means the real ice texture has not been found
		/// yet.
		/// </summary>
		Texture2D iceTexture = new Texture2D(2, 2);  
		
		public void FixedUpdate ()
		{
			// Searches on each physics step until the texture is found. Tagging waits for that, so
			// every tag gets the real texture.
			if(iceTexture.height == 2)
			{
				GetIceTexture(); 
			}
			else if(checkIfLevelIsLoaded == null)
			{
				// This marker object is not kept across scene loads. After a scene change it
				// compares equal to null, which triggers one more tagging pass.
				checkIfLevelIsLoaded = new GameObject("checkIfLevelIsLoaded"); 
				AddIceTags(false); 
			}
		}
		
		public void AddIceTags(bool t)
		{
			GameObject[] objectsWithCorrectComponents = GetListOverStuffToFreeze(); 
			for(int i = 0; i < objectsWithCorrectComponents.Length; ++i)
			{
				AddIceTagAndTexture(objectsWithCorrectComponents[i]); 
			}
		}
		
		/// <summary>
		/// Objects that already carry an IceTag are skipped, so repeated calls on toggle do not
		/// stack tags.
		/// </summary>
		GameObject[] GetListOverStuffToFreeze()
		{
			List<GameObject> objectList = new List<GameObject>(); 
			
			BleedOnJointBreak[] bleeds = GameObject.FindObjectsOfType<BleedOnJointBreak>(); 
			for(int i = 0; i < bleeds.Length; ++i)
			{
				if(null == bleeds[i].GetComponent<IceTag>()) 
				{
					objectList.Add(bleeds[i].gameObject); 
				}
			}
			
			// An object with both components is listed once, so it gets one tag.
			Rigidbody[] rigidbodies = GameObject.FindObjectsOfType<Rigidbody>(); 
			for(int i = 0; i < rigidbodies.Length; ++i)
			{
				if(null == rigidbodies[i].GetComponent<IceTag>() && !objectList.Contains(rigidbodies[i].gameObject))
				{
					objectList.Add(rigidbodies[i].gameObject); 
				}
			}
			
			return objectList.ToArray(); 
		}
		
		public void AddIceTagAndTexture(GameObject tempGameObject)
		{
			NewIceTag tag = tempGameObject.AddComponent<NewIceTag>(); 
			tag.renderers = tempGameObject.GetComponentsInChildren<Renderer>(); 
			tag.frozen = false; 
			tag.iceTexture = iceTexture; 
			// Each tag sends its frozen message only to its own transform.
			tag.sendFrozenMessage = new Transform[]{tag.transform}; 
		}
	}
	
	public class FrostThrower : MonoBehaviour
	{
		private string key1 = ""; 
		private bool holdToFire = false;
		private ParticleSystem particleSystemPointer; 
		public void Start ()
		{
			
			// Reads key and mode from the block's info. The system plays at zero emission, so
			// changing the rate starts and stops the stream.
			if(AddPiece.isSimulating)
			{
				key1 = GetComponent<MyBlockInfo>().key1; 
				holdToFire = GetComponent<MyBlockInfo>().toggleModeEnabled; 

				particleSystemPointer = GetComponentInChildren<ParticleSystem>(); 
				particleSystemPointer.Play(); 
				particleSystemPointer.emissionRate = 0; 
			}
			else
			{
				// Outside simulation, clones the `"SteamParticle"` child of another block type. It
				// strips `ParticleAddForce`, mounts the clone 1.5 units ahead of the block, and
				// adds `FreezeOnTouch`.
				Transform steamParticle = (Transform)GameObject.Instantiate(Game.AddPiece.blockTypes[56].FindChild("SteamParticle"));
				Destroy(steamParticle.GetComponent<ParticleAddForce>()); 
				steamParticle.parent = transform; 
				steamParticle.position = transform.position + transform.forward * 1.5f; 
				steamParticle.rotation = transform.rotation; 
				steamParticle.gameObject.AddComponent<FreezeOnTouch>();
			}
		}
		
		public void Update ()
		{
			if(AddPiece.isSimulating)
			{
				// When `holdToFire` is true, the stream runs only while the key is held.
				if(holdToFire)
				{
					if(Input.GetKeyDown(key1))
					{
						particleSystemPointer.emissionRate = 20;
					}
					else if(Input.GetKeyUp(key1))
					{
						particleSystemPointer.emissionRate = 0;
					}
				}
				else
				{
					if(Input.GetKeyDown(key1))
					{
						// Subtracting from 20 flips the rate between 0 and 20 on each press.
						particleSystemPointer.emissionRate = 20 - particleSystemPointer.emissionRate; 
					}
				}
			}
		}
	}
	
	public class FreezeOnTouch : MonoBehaviour
	{
		/// <summary>
		/// Collisions in the first 0.1 seconds are ignored.
		/// </summary>
		bool startDelay = true; 
		/// <summary>
		/// Names of hit objects with no `IceTag` on themselves or any ancestor. The check is by
		/// name, so later objects with the same name are skipped too.
		/// </summary>
		List<string> ignoreList = new List<string>(); 
		
		public IEnumerator Start ()
		{
			startDelay = true; 
			yield return new WaitForSeconds(0.1f); 
			startDelay = false; 
		}
		
		public void OnParticleCollision(GameObject other)
		{
			if(startDelay) return; 
			if(AddPiece.isSimulating)
			{
				Transform t = other.transform; 
				string s = t.name; 
				for(int i=0; i<ignoreList.Count; ++i)
				{
					if(s == ignoreList[i]) return; 
				}
				IceTag tag = t.GetComponent<IceTag>(); 

				// Climbs parents until it finds a tag. Reaching the root without one records the
				// name and stops.
				while(tag == null)
				{
					if(t.parent==null)
					{
						ignoreList.Add(s); 
						return; 
					}
					t = t.parent; 	
					tag = t.GetComponent<IceTag>(); 
				}
				
				if(tag!=null)
				{
					// A tag that is already frozen is not frozen again, but its hit position still
					// updates.
					if(!tag.frozen)
						tag.Freeze(); 
					
					FrostThrowerNamespace.NewIceTag newtag = t.GetComponent<FrostThrowerNamespace.NewIceTag>(); 
					if(newtag!=null)
					{
						// The closest point on the hit collider's bounds to the emitter. This is
						// where the break explosion is centred.
						newtag.lastHitPosition = other.collider.ClosestPointOnBounds(transform.position); 
					}
				}
			}
		}
	}
	
}
