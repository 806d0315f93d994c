/*
 * Defines one custom block for the mod loader, along with a console command. The constructor
 * builds the block description and stores it in the `block` field. `OnLoad` later passes that
 * stored value to `LoadBlock`, so construction must finish first. `OnLoad` also keeps the
 * `OnLevelLoad` singleton's object alive across scene loads.
 */
using UnityEngine;
using System; 
using System.Collections.Generic;
using spaar.ModLoader;

namespace Blocks
{
	public class FrostThrowerLoader : BlockMod
	{
		protected Block block;

		public override string Name{
			get{
				return "FrostThrower"; 
			}
		}
		public override string DisplayName{
			get{
				return "FrostThrower"; 
			}
		}
		public override string Author{
			get{
				return "ZALVERIX"; 
			}
		}
		public override System.Version Version{
			get{
				return new System.Version(1, 0); 
			}
		}

		public override void OnLoad()
		{
			GameObject.DontDestroyOnLoad(FrostThrowerNamespace.OnLevelLoad.Instance.gameObject);
			
			spaar.Commands.RegisterHelpMessage(
				"FrostThrower commands:\n" + 
				"\tnone");
			// The command sets `cold` to 10 on every `NewIceTag`, then calls `Freeze` on every
			// `IceTag`, NewIceTags included. During simulation, a tag's first `FixedUpdate` after
			// that blackens it, because `cold` is at least 1. The next one breaks it, because
			// `cold` is at least 2.
			spaar.Commands.RegisterCommand("none", (args, namedArgs) => 
				{
					var newtags = GameObject.FindObjectsOfType<FrostThrowerNamespace.NewIceTag>(); 
					for(int i = 0; i < newtags.Length; ++i)
					{
						newtags[i].cold = 10f;
					}
					var oldtags = GameObject.FindObjectsOfType<IceTag>(); 
					for(int i = 0; i < oldtags.Length; ++i)
					{
						oldtags[i].Freeze();
					}
					return "Well, that was pointless..."; 
				}, "FrostThrower has no commands");
			
			// Uses the field assigned at the end of the constructor, not a new block.
			LoadBlock(block); 
		}

		public override void OnUnload()
		{
		}


		public FrostThrowerLoader(){
			// This local shadows the field. It is built up in steps, and only the final assignment
			// stores it in `this.block`.
			Block block = new Block()
				.ID(211)
				.ObjFile("FrostThrower.obj")
				.TextureFile("FrostThrower.png")
				.BlockName("FrostThrower")
				.Offset(new VisualOffset(Vector3.one, Vector3.zero, Vector3.zero))
				.IconOffset(new Icon(Vector3.one, Vector3.zero, Vector3.zero))
				.Scripts(new Type[] { typeof(FrostThrowerNamespace.FrostThrower) })
				.Properties(
					new BlockProperties()
						.KeyBinding("ice", "y")
						.ToggleModeEnabled("Press to fire", true)
				)
				.Mass(1.5f)
				.ShowCollider(false); 
			
			// One box collider, 0.4 by 0.4 by 2, centred 0.9 along local z so it extends forward
			// from the base.
			block = block.CompoundCollider(new List<ColliderComposite> {
				new ColliderComposite(
					new Vector3(0.4f, 0.4f, 2f), 
					new Vector3(0, 0, 0.9f), 
					new Vector3(0, 0, 0)
				)
			});
			
			// A single base point attaches the block, and it needs no resources.
			this.block = block.AddingPoints(new List<AddingPoint>{
				new BasePoint(true, true)
			}).NeededResources(new List<NeededResource> {});
		}
	}
}
