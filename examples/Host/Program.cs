// Plays the host's part on the stand-ins: loads Dreams as BepInEx does, then calls the hooked game methods
// as Rain World would while a player goes through the menus and the game, and prints what Discord shows.
using System.Reflection;
using BepInEx;
using Menu;
using Menu.Remix.MixedUI;
using UnityEngine;

Host.Load();
Host.Step("Mods init", Host.rainWorld.OnModsInit);
// Works only after the mods-init step, because Options looks the mod up in MachineConnector, and
// the tests show that OnModsInit is what registers it there.
OpTab[] tabs = Host.Options();
foreach (OpTab tab in tabs)
{
	Console.WriteLine("Options tab " + tab.name + ":");
	// Prints each element by kind: a label's line breaks become " / ", checkboxes and text boxes
	// show their bound value, and anything else shows its type name.
	foreach (UIelement item in tab.items) Console.WriteLine("  " + item switch { OpLabel label => "label " + label.text.Replace("\n", " / "), OpCheckBox box => "checkbox " + box.cfgEntry.Value, OpTextBox text => "text box \"" + text.cfgEntry.Value + "\"", _ => item.GetType().Name });
}
// Each tab's text boxes are bottom text then top text, so Last() sets the top text, which Discord
// shows as its first line.
tabs[0].items.OfType<OpTextBox>().Last().cfgEntry.Value = "{food} {playerCount} dreaming, karma {karma}, cycle {cycleCount} at {cycleProgress}";
MainMenu mainMenu = new(Host.manager);
// The run ends by deleting the pipe file, so on a clean start the mod finds no Discord here, and
// the tests expect a popup beginning "Discord not found".
Host.Step("Main menu, Discord not running", () => { mainMenu.Update(); Console.WriteLine("Popup: " + mainMenu.popupAlert.text); });
Host.Discord(true);
Host.Step("Main menu, Discord started", mainMenu.Update);
Room room = Host.Room(new StoryGameSession { saveState = new SaveState { cycleNumber = 17 } });
Player first = Host.Player(room, 0), second = Host.Player(room, 1);
// With foodToHibernate 4 and MaxFoodInStomach 7 set by Host.Player, the tests expect five food as
// four filled marks, a bar, one filled mark and two empty ones.
first.FoodInStomach = 5;
first.Karma = 4;
first.bodyMode = Player.BodyModeIndex.Swimming;
Host.Step("Story, two players", () => { first.Update(false); second.Update(false); });
PauseMenu pauseMenu = new(Host.manager, room.game);
SimpleButton Pause()
{
	pauseMenu.SpawnExitContinueButtons();
	SimpleButton button = (SimpleButton)pauseMenu.pages[0].subObjects.Last();
	Console.WriteLine("Button: " + button.menuLabel.text);
	return button;
}
void Click(SimpleButton button, string when)
{
	button.Clicked();
	Console.WriteLine($"Clicked {when}, button: {button.menuLabel.text}");
}
// The tests show that one click moves tracking from the first player to the next, which is why the
// arena step tracks the second player.
Host.Step("Pause menu", () => Click(Pause(), "once"));
Room arena = Host.Room(new CompetitiveGameSession { arenaSitting = new ArenaSitting() });
Player arenaFirst = Host.Player(arena, 0), arenaSecond = Host.Player(arena, 1);
((ArenaGameSession)arena.game.session).arenaSitting.players.AddRange([new() { score = 3, deaths = 1 }, new() { score = 7, totScore = 12, deaths = 2, wins = 1, allKills = { new("Lizard"), new("Vulture") } }]);
Host.Step("Arena, second player tracked", () => { arenaFirst.Update(false); arenaSecond.Update(false); });
// The cursor's world is the story room's world, so the region is SU, shown as Outskirts, while the
// target's subregion is the one named here.
OverseerGraphics.SafariCursor cursor = Host.Cursor(room.world, new() { creatureTemplate = new() { type = new("Vulture") }, Room = new() { subregionName = "The Precipice" } });
Host.Step("Safari, watching a vulture", cursor.Update);
Player.BodyModeIndex gliding = new("Gliding", true);
// Called by reflection because the host has no compile-time reference to the mod's type. Before
// this call, the tests show an unmapped mode such as Gliding by its plain name.
Host.plugin.GetType().GetMethod("AddCustomAction").Invoke(Host.plugin, ["Gliding", " gliding"]);
second.bodyMode = gliding;
Host.Step("Another mod's AddCustomAction(\"Gliding\", \" gliding\")", () => second.Update(false));
Host.Discord(false);
Host.Step("Discord stopped while playing", () => second.Update(false));
// Per the tests, the button becomes a retry prompt once Discord is lost. A click while Discord is
// still stopped leaves it unchanged, and a click after Discord starts reports it found.
Host.Step("Pause menu, Discord lost", () =>
{
	SimpleButton button = Pause();
	Click(button, "with Discord stopped");
	Host.Discord(true);
	Click(button, "with Discord started");
});
Host.Discord(false);

public static class Host
{
	/// <summary>
	/// Only the first jolly player has a custom name. The tests expect the pause button to read
	/// "Dreamer" for player 0 and "Player 1" for the unnamed one.
	/// </summary>
	public static readonly RainWorld rainWorld = new() { options = new() { jollyPlayerOptionsArray = [new() { customPlayerName = "Dreamer" }, new()] } };
	public static readonly ProcessManager manager = new() { rainWorld = rainWorld };
	public static readonly SlugcatStats.Name survivor = new("Survivor", true);
	public static object plugin;

	// As BepInEx does: finds the [BepInPlugin] class in the mod's assembly, creates it and enables it.
	public static void Load()
	{
		Type type = Assembly.Load("RWDreams").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
		plugin = Activator.CreateInstance(type);
		type.GetMethod("OnEnable").Invoke(plugin, null);
	}

	// Starts or stops the Discord stand-in.
	public static void Discord(bool running)
	{
		// Writing the file also wipes any presence shown before, so Shown is blank until the mod's
		// next update writes one.
		if (running) File.WriteAllText(global::Discord.Discord.Pipe, "");
		else File.Delete(global::Discord.Discord.Pipe);
	}

	// Opens the options that the mod registered, as Remix does.
	public static OpTab[] Options()
	{
		OptionInterface options = MachineConnector.registeredOIs["MeldeNex.RWDreams"];
		options.Initialize();
		return options.Tabs;
	}

	public static OverseerGraphics.SafariCursor Cursor(World world, AbstractCreature target) => new() { overseerGraphics = new() { overseer = new() { abstractCreature = new() { abstractAI = new OverseerAbstractAI { world = world, targetCreature = target } } } } };

	public static string Shown => File.Exists(global::Discord.Discord.Pipe) ? File.ReadAllText(global::Discord.Discord.Pipe) : "(Discord not running)";

	// Runs one step past the mod's 5-second cooldown and prints what Discord shows.
	public static void Step(string title, Action step)
	{
		// Six seconds always clears the cooldown. From the clock's start at 0, the steps print
		// times 6, 12, 18 and so on.
		Time.time += 6f;
		Console.WriteLine($"\n== {title} (time {Time.time})");
		step();
		Console.WriteLine("Discord shows:\n  " + Shown.Replace("\n", "\n  "));
	}

	public static Room Room(GameSession session)
	{
		Region.fullNames["SU"] = "Outskirts";
		RainWorldGame game = new() { rainWorld = rainWorld, session = session, StoryCharacter = survivor };
		return new() { game = game, abstractRoom = new(), world = new() { game = game, region = new() { name = "SU" }, rainCycle = new() { AmountLeft = 0.7f } } };
	}

	public static Player Player(Room room, int number)
	{
		// Adds to the session that the room's game shares, so two calls on one room give a player
		// count of two. The number only sets playerNumber.
		room.game.session.Players.Add(new AbstractCreature());
		return new() { room = room, playerState = new() { playerNumber = number }, slugcatStats = new() { name = survivor, foodToHibernate = 4 }, SlugCatClass = survivor, MaxFoodInStomach = 7, bodyMode = global::Player.BodyModeIndex.Stand, lastGoodTrackerSpawnRegion = "SU" };
	}
}
