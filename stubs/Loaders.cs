// Stand-in for the mod loader, with the game's console, and the block loader.
using System;
using System.Collections.Generic;
using System.IO;
using spaar.ModLoader;
using UnityEngine;

namespace spaar.ModLoader
{
	public abstract class Mod
	{
		public abstract string Name { get; }
		public abstract string DisplayName { get; }
		public abstract string Author { get; }
		public abstract Version Version { get; }
		public abstract void OnLoad();
		public abstract void OnUnload();
	}

	public abstract class SingleInstance<T> : MonoBehaviour where T : SingleInstance<T>
	{
		private static T instance;

		public abstract string Name { get; }

		public static T Instance
		{
			get
			{
				if(instance == null)
				{
					instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				return instance;
			}
		}
	}

	public static class Game
	{
		public static AddPiece AddPiece = new AddPiece();
		public static Action<bool> OnSimulationToggle;
	}
}

namespace spaar
{
	public delegate string Command(string[] args, Dictionary<string, string> namedArgs);

	public static class Commands
	{
		private static List<string> helpMessages = new List<string>();
		private static Dictionary<string, Command> commands = new Dictionary<string, Command>();

		public static void RegisterHelpMessage(string message)
		{
			helpMessages.Add(message);
		}

		public static void RegisterCommand(string name, Command callback, string help)
		{
			commands[name] = callback;
		}

		public static string Run(string line)
		{
			string[] words = line.Trim().Split(' ');
			if(words[0] == "help") return string.Join("\n", helpMessages);
			if(!commands.ContainsKey(words[0])) return "Unknown command: " + words[0];
			return commands[words[0]](words[1..], new Dictionary<string, string>());
		}
	}
}

namespace Blocks
{
	public abstract class BlockMod : Mod
	{
		// Refuses a block whose model or texture is missing from Resources/.
		public void LoadBlock(Block block)
		{
			foreach(string file in block.files)
			{
				if(!File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", file)))
				{
					throw new FileNotFoundException(file);
				}
			}
			GameObject prefab = new GameObject(block.name);
			prefab.inScene = false;
			MyBlockInfo info = prefab.AddComponent<MyBlockInfo>();
			info.key1 = block.properties.key;
			info.toggleModeEnabled = block.properties.toggleMode;
			prefab.AddComponent<Rigidbody>();
			foreach(Type script in block.scripts)
			{
				prefab.AddComponent(script);
			}
			Game.AddPiece.blockTypes[block.id] = prefab.transform;
		}
	}

	public class Block
	{
		public int id;
		public List<string> files = new List<string>();
		public string name;
		public Type[] scripts;
		public BlockProperties properties;

		public Block ID(int id)
		{
			this.id = id;
			return this;
		}

		public Block ObjFile(string file)
		{
			files.Add(file);
			return this;
		}

		public Block TextureFile(string file)
		{
			files.Add(file);
			return this;
		}

		public Block BlockName(string name)
		{
			this.name = name;
			return this;
		}

		public Block Scripts(Type[] scripts)
		{
			this.scripts = scripts;
			return this;
		}

		public Block Properties(BlockProperties properties)
		{
			this.properties = properties;
			return this;
		}

		/// <summary>
		/// Mass, Offset, IconOffset, ShowCollider, CompoundCollider, AddingPoints and
		/// NeededResources ignore their arguments in this stub, whereas the game's block loader
		/// applies them to the block.
		/// </summary>
		public Block Mass(float mass)
		{
			return this;
		}

		public Block Offset(VisualOffset offset)
		{
			return this;
		}

		public Block IconOffset(Icon icon)
		{
			return this;
		}

		public Block ShowCollider(bool show)
		{
			return this;
		}

		public Block CompoundCollider(List<ColliderComposite> colliders)
		{
			return this;
		}

		public Block AddingPoints(List<AddingPoint> points)
		{
			return this;
		}

		public Block NeededResources(List<NeededResource> resources)
		{
			return this;
		}
	}

	public class BlockProperties
	{
		public string key;
		public bool toggleMode;

		public BlockProperties KeyBinding(string name, string key)
		{
			this.key = key;
			return this;
		}

		public BlockProperties ToggleModeEnabled(string text, bool toggleMode)
		{
			this.toggleMode = toggleMode;
			return this;
		}
	}

	public class VisualOffset
	{
		public VisualOffset(Vector3 scale, Vector3 position, Vector3 rotation)
		{
		}
	}

	public class Icon
	{
		public Icon(Vector3 scale, Vector3 position, Vector3 rotation)
		{
		}
	}

	public class ColliderComposite
	{
		public ColliderComposite(Vector3 scale, Vector3 position, Vector3 rotation)
		{
		}
	}

	public class AddingPoint
	{
	}

	public class BasePoint : AddingPoint
	{
		public BasePoint(bool first, bool second)
		{
		}
	}

	public class NeededResource
	{
	}
}
