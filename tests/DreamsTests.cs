// Tests of Dreams as the host example loads it. They share the plugin, the clock and
// the Discord stand-in's file, so they run one at a time in this one class, on a fresh XDG_RUNTIME_DIR.
using System.Reflection;
using BepInEx;
using Menu;
using Menu.Remix.MixedUI;
using UnityEngine;
using Xunit;

public class DreamsTests
{
	/// <summary>
	/// Runs once, before any test. XDG_RUNTIME_DIR is set first because Discord.Pipe reads it on
	/// each access, and a fresh temp folder keeps the file that the tests create and delete out of
	/// the usual runtime folder.
	/// </summary>
	static DreamsTests()
	{
		Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", Directory.CreateTempSubdirectory().FullName);
		Host.Load();
		Host.Discord(true);
		Host.rainWorld.OnModsInit();
	}

	// Each test starts connected, with the first player tracked.
	public DreamsTests()
	{
		Host.Discord(true);
		Host.Step("connect", new MainMenu(Host.manager).Update);
		Track(0);
	}

	static string[] Shown => Host.Shown.Split('\n');

	static void Track(int player) => Host.plugin.GetType().GetField("selectedPlayer").SetValue(Host.plugin, player);

	/// <summary>
	/// Cycle 9 together with AmountLeft 0.7 from Host.Room, which the tests expect as "9" and
	/// "30%".
	/// </summary>
	static Player Story() => Host.Player(Host.Room(new StoryGameSession { saveState = new() { cycleNumber = 9 } }), 0);

	static string[] Update(Player player)
	{
		Host.Step("update", () => player.Update(false));
		return Shown;
	}

	// Discord stops while playing, and the mod's next update finds it gone.
	static void Lose()
	{
		Host.Discord(false);
		Update(Story());
	}

	/// <summary>
	/// The first box is the bottom text, shown as Discord's second line, and the second box is the
	/// top text, shown first; the story test below proves this order.
	/// </summary>
	static void Texts(int tab, string bottom, string top)
	{
		OpTextBox[] boxes = Host.Options()[tab].items.OfType<OpTextBox>().ToArray();
		boxes[0].cfgEntry.Value = bottom;
		boxes[1].cfgEntry.Value = top;
	}

	// The Story tab's checkboxes: region icons, then slugpups.
	static Configurable<bool> Box(int index) => Host.Options()[0].items.OfType<OpCheckBox>().ElementAt(index).cfgEntry;

	[Fact]
	public void LoadCreatesTheBepInPluginWhoseHookSetsTheInstance()
	{
		Assert.Equal("MeldeNex.RWDreams", Host.plugin.GetType().GetCustomAttribute<BepInPlugin>().GUID);
		Assert.Same(Host.plugin, Host.plugin.GetType().GetField("instance").GetValue(null));
	}

	[Fact]
	public void ModsInitRegistersNewOptionsAndConnects()
	{
		Lose();
		OptionInterface before = MachineConnector.registeredOIs["MeldeNex.RWDreams"];
		Host.Discord(true);
		Host.rainWorld.OnModsInit();
		Assert.NotSame(before, MachineConnector.registeredOIs["MeldeNex.RWDreams"]);
		// The default bottom text "{name} {currentAction} in {regionName}" yields two spaces here,
		// because {currentAction} carries its own leading space, as in " standing".
		Assert.Equal("Survivor  standing in Outskirts", Update(Story())[1]);
	}

	[Fact]
	public void OptionsHaveThreeTabsBoundToTheSettingsDefaults()
	{
		Lose();
		// Registering afresh brings back the defaults that earlier tests overwrote through Texts
		// and Box.
		Host.rainWorld.OnModsInit();
		OpTab[] tabs = Host.Options();
		Assert.Equal(["Story/Expedition", "Arena", "Safari"], tabs.Select(tab => tab.name));
		Assert.Equal([false, false], tabs[0].items.OfType<OpCheckBox>().Select(box => box.cfgEntry.Value));
		Assert.Equal(["{name} {currentAction} in {regionName}", "{food} ", "{playerCount} in battle!", "{playerTotalKills} | {playerDeaths}", "An overseer is {currentAction} {targetCreature} in {regionName}", "In Safari Mode"], tabs.SelectMany(tab => tab.items.OfType<OpTextBox>()).Select(box => box.cfgEntry.Value));
	}

	[Fact]
	public void MainMenuWithoutDiscordShowsOnePopupAndRetriesOnEachUpdate()
	{
		Lose();
		Host.rainWorld.OnModsInit();
		MainMenu menu = new(Host.manager);
		Host.Step("", menu.Update);
		Host.Step("", menu.Update);
		// Two failed updates must leave exactly one popup, while each update still retries, as the
		// later connection shows.
		Assert.StartsWith("Discord not found", Assert.Single(menu.pages[0].subObjects.OfType<DialogBoxNotify>()).text);
		Host.Discord(true);
		Host.Step("", menu.Update);
		Assert.StartsWith("Beginning to dream", Shown[1]);
	}

	[Fact]
	public void MainMenuDotsFollowTheClockAtMostEveryFiveSeconds()
	{
		MainMenu menu = new(Host.manager);
		// Moves the clock to 2 seconds past a multiple of 15 and more than 17 seconds past the
		// constructor's update, so 100 becomes 122. The steps land at 122, 126, 128 and 134, that
		// is 2, 6, 8 and 14 into the cycle. At 126 the dots stay at three because only 4 seconds
		// have passed.
		Time.time = 15 * (int)(Time.time / 15) + 32;
		foreach ((int wait, string dots) in new[] { (0, "..."), (4, "..."), (2, ".."), (6, ".") })
		{
			Time.time += wait;
			menu.Update();
			Assert.Equal("Beginning to dream" + dots, Shown[1]);
		}
	}

	[Fact]
	public void StoryShowsEachFieldOfTheTrackedPlayerInBothTexts()
	{
		Texts(0, "{name}{currentAction} in {regionName} {playerCount}", "{food} {karma} {cycleProgress} {cycleCount} {playerCount}");
		Box(0).Value = false;
		Player player = Story();
		Host.Player(player.room, 1);
		player.FoodInStomach = 5;
		player.Karma = 4;
		// Food 5, with hibernation at 4 and room for 7, gives four filled marks, a bar, one filled
		// mark and two empty ones. With region icons off, the large image is "4-12".
		Assert.Equal(["⬤⬤⬤⬤|⬤◯◯ 5 30% 9 2", "Survivor standing in Outskirts 2", "4-12"], Update(player));
	}

	[Fact]
	public void StoryRegionIsSubregionElseAltSubregionElseFullNameAndItsIconOnOption()
	{
		Texts(0, "{regionName}", "");
		Box(0).Value = true;
		Player player = Story();
		// With the icon option on, SU shows its full name and the image "safari_su". Then the
		// alternate subregion overrides that, and the subregion overrides both.
		Assert.Equal(["", "Outskirts", "safari_su"], Update(player));
		player.room.abstractRoom.altSubregionName = "Alt";
		Assert.Equal("Alt", Update(player)[1]);
		player.room.abstractRoom.subregionName = "Sub";
		Assert.Equal("Sub", Update(player)[1]);
	}

	[Fact]
	public void StoryTracksOnlyTheSelectedPlayerAndSlugpupsWhenOn()
	{
		Texts(0, "{name}", "");
		Player player = Story(), other = Host.Player(player.room, 1);
		Assert.Equal("Survivor", Update(player)[1]);
		other.SlugCatClass = new("Hunter");
		// The other player is not tracked, so its update leaves the tracked player's name shown.
		Assert.Equal("Survivor", Update(other)[1]);
		player.isSlugpup = true;
		player.SlugCatClass = new("Slugpup");
		Box(1).Value = false;
		Assert.Equal("Survivor", Update(player)[1]);
		Box(1).Value = true;
		// A slugpup's own class shows only while the slugpup option is on.
		Assert.Equal("Slugpup", Update(player)[1]);
	}

	[Fact]
	public void UnmappedBodyModeShowsItsNameUntilAnotherModAddsItsVerb()
	{
		Texts(0, "{currentAction}", "");
		Player player = Story();
		player.bodyMode = new("Gliding", true);
		Assert.Equal("Gliding", Update(player)[1]);
		Host.plugin.GetType().GetMethod("AddCustomAction").Invoke(Host.plugin, ["Gliding", " gliding"]);
		Assert.Equal(" gliding", Update(player)[1]);
	}

	[Fact]
	public void ArenaShowsTheTrackedPlayersNumbers()
	{
		Texts(1, "{name}{currentAction} {playerCount} {playerScore} {playerTotalScore}", "{playerKills} {playerTotalKills} {playerDeaths} {playerWins}");
		ArenaGameSession[] sessions = [new CompetitiveGameSession(), new SandboxGameSession()];
		for (int i = 0; i < sessions.Length; i++)
		{
			// Index 1 is the tracked player: one round kill, two kills in all, one death and two
			// wins give the top text "1 2 1 2".
			sessions[i].arenaSitting = new() { players = { new(), new() { score = i, totScore = 8, deaths = 1, wins = 2, roundKills = { new("Fly") }, allKills = { new("Fly"), new("Lizard") } } } };
			Room room = Host.Room(sessions[i]);
			Host.Player(room, 0);
			Player second = Host.Player(room, 1);
			second.bodyMode = Player.BodyModeIndex.Swimming;
			Track(1);
			Assert.Equal(["1 2 1 2", $"Survivor swimming 2 {i} 8", ""], Update(second));
		}
	}

	[Fact]
	public void SafariShowsTheTargetAndWhetherItIsControlled()
	{
		Texts(2, "{currentAction} {targetCreature} in {regionName}", "Safari");
		AbstractCreature target = new() { creatureTemplate = new() { type = new("Vulture") }, Room = new() };
		World world = Story().room.world;
		// A cursor with no target runs first, and only the later cursor's presence is checked.
		Host.Step("", Host.Cursor(world, null).Update);
		OverseerGraphics.SafariCursor cursor = Host.Cursor(world, target);
		Host.Step("", cursor.Update);
		Assert.Equal(["Safari", "watching Vulture in Outskirts", "safari_su"], Shown);
		target.controlled = true;
		Host.Step("", cursor.Update);
		Assert.Equal("playing as Vulture in Outskirts", Shown[1]);
	}

	[Fact]
	public void PauseMenuButtonCyclesTheTrackedPlayer()
	{
		Texts(0, "{name}", "");
		Player player = Story(), other = Host.Player(player.room, 1);
		other.SlugCatClass = new("Hunter");
		PauseMenu menu = new(Host.manager, player.room.game);
		menu.SpawnExitContinueButtons();
		SimpleButton button = (SimpleButton)Assert.Single(menu.pages[0].subObjects);
		Assert.Equal("Dreamer", button.menuLabel.text);
		button.Clicked();
		Assert.Equal("Player 1", button.menuLabel.text);
		Assert.Equal("Hunter", Update(other)[1]);
		button.Clicked();
		Assert.Equal("Dreamer", button.menuLabel.text);
		// With two players, tracking player 2 is out of range, and a click is expected to go back
		// to the first player, Dreamer.
		Track(2);
		button.Clicked();
		Assert.Equal("Dreamer", button.menuLabel.text);
	}

	[Fact]
	public void DiscordLostTurnsThePauseMenuToARetryButton()
	{
		Lose();
		PauseMenu menu = new(Host.manager, Story().room.game);
		menu.SpawnExitContinueButtons();
		SimpleButton button = (SimpleButton)Assert.Single(menu.pages[0].subObjects);
		Assert.Equal("Can't find Discord, click to retry", button.menuLabel.text);
		button.Clicked();
		// While Discord is still stopped, a click keeps the retry text; once Discord runs, a click
		// reconnects.
		Assert.Equal("Can't find Discord, click to retry", button.menuLabel.text);
		Host.Discord(true);
		button.Clicked();
		Assert.Equal("Discord found, enjoy!", button.menuLabel.text);
	}
}
