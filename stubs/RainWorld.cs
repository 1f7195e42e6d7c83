// Stand-in for Rain World's game classes that Dreams reads: plain fields that the host fills, and the hooked
// methods, whose own bodies are empty. No game logic.
using System.Collections.Generic;
using UnityEngine;

public class ExtEnumType { public readonly List<string> entries = new(); }

// Values registered in order: values.entries[value.index] is the value's name.
public class ExtEnum<T> where T : ExtEnum<T>
{
	public static readonly ExtEnumType values = new();
	public readonly string value;
	public readonly int index;

	public ExtEnum(string value, bool register = false)
	{
		this.value = value;
		index = values.entries.IndexOf(value);
		if (index < 0 && register)
		{
			index = values.entries.Count;
			values.entries.Add(value);
		}
	}

	public override string ToString() => value;
}

public class Player
{
	public class BodyModeIndex : ExtEnum<BodyModeIndex>
	{
		public BodyModeIndex(string value, bool register = false) : base(value, register) { }
		public static readonly BodyModeIndex Stand = new("Stand", true), Swimming = new("Swimming", true);
	}

	public PlayerState playerState;
	public bool isSlugpup;
	public Room room;
	public int MaxFoodInStomach, FoodInStomach, Karma;
	public SlugcatStats slugcatStats;
	public SlugcatStats.Name SlugCatClass;
	public BodyModeIndex bodyMode;
	public string lastGoodTrackerSpawnRegion;

	public void Update(bool eu) => On.Player.Run(this, eu, delegate { });
}

public class PlayerState { public int playerNumber; }

public class SlugcatStats
{
	public class Name : ExtEnum<Name> { public Name(string value, bool register = false) : base(value, register) { } }

	public Name name;
	public int foodToHibernate;

	/// <summary>
	/// Returns the name as it stands, unlike the game, which gives display names such as "The
	/// Survivor" for its own slugcats.
	/// </summary>
	public static string getSlugcatName(Name i) => i.value;
}

public class Room { public RainWorldGame game; public AbstractRoom abstractRoom; public World world; }

public class AbstractRoom { public string subregionName, altSubregionName; }

public class World { public RainWorldGame game; public Region region; public RainCycle rainCycle; }

public class Region
{
	// The full names that the game reads from its region files; the host fills them.
	public static readonly Dictionary<string, string> fullNames = new();
	public string name;

	/// <summary>
	/// Ignores slugcatIndex, which the game uses to pick slugcat-specific region names, and gives
	/// the acronym for an unknown region.
	/// </summary>
	public static string GetRegionFullName(string regionAcro, SlugcatStats.Name slugcatIndex) => fullNames.TryGetValue(regionAcro, out string fullName) ? fullName : regionAcro;
}

public class RainCycle { public float AmountLeft; }

public class RainWorldGame
{
	public RainWorld rainWorld;
	public GameSession session;
	public SlugcatStats.Name StoryCharacter;
	public List<AbstractCreature> Players => session.Players;
}

public class GameSession { public List<AbstractCreature> Players = new(); }
public class StoryGameSession : GameSession { public SaveState saveState; }
public class SaveState { public int cycleNumber; }
public class ArenaGameSession : GameSession { public ArenaSitting arenaSitting; }
public class CompetitiveGameSession : ArenaGameSession { }
public class SandboxGameSession : ArenaGameSession { }

public class ArenaSitting
{
	public class ArenaPlayer { public int score, totScore, deaths, wins; public List<CreatureTemplate.Type> roundKills = new(), allKills = new(); }

	public List<ArenaPlayer> players = new();
}

public class AbstractCreature { public CreatureTemplate creatureTemplate; public bool controlled; public AbstractRoom Room; public AbstractCreatureAI abstractAI; }
public class AbstractCreatureAI { public World world; }
public class OverseerAbstractAI : AbstractCreatureAI { public AbstractCreature targetCreature; }

public class CreatureTemplate
{
	public class Type : ExtEnum<Type> { public Type(string value, bool register = false) : base(value, register) { } }

	public Type type;
}

public class Overseer { public AbstractCreature abstractCreature; }

public class OverseerGraphics
{
	public class SafariCursor
	{
		public OverseerGraphics overseerGraphics;

		public void Update() => On.OverseerGraphics.SafariCursor.Run(this, delegate { });
	}

	public Overseer overseer;
}

public class RainWorld
{
	public Options options;

	public void OnModsInit() => On.RainWorld.Run(this, delegate { });
}

public class Options { public Vector2 ScreenSize, SafeScreenOffset; public JollyPlayerOptions[] jollyPlayerOptionsArray; }
public class JollyPlayerOptions { public string customPlayerName; }
public class ProcessManager { public RainWorld rainWorld; }
