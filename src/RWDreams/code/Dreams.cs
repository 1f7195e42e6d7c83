/*
 * Publishes Discord rich presence for Rain World from hooks on the main menu, pause menu, player
 * update and Safari overseer cursor. Every presence update depends on the shared init flag and a
 * five-second updateCooldown, so at most one of the hooks sends an update per window. Each update
 * fills user-editable template strings from OptionsMenu, sends them through activityManager and
 * then pumps Discord callbacks. A callback failure clears init, after which the main menu keeps
 * retrying initialization and the pause menu shows a retry button instead of the player-switch
 * button.
 */
using BepInEx;
using Discord;
using Menu;
using Menu.Remix.MixedUI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BodyModeIndexEnum = ExtEnum<Player.BodyModeIndex>;

namespace RWDreams;

[BepInPlugin("MeldeNex.RWDreams", "Dreams", "1.0.0")]
sealed class Dreams : BaseUnityPlugin
{
	/// <summary>
	/// Set in OnModsInit, so it is null until mods have initialized.
	/// </summary>
	public static Dreams instance;
	OptionsMenu optionsMenuInstance;
	/// <summary>
	/// True only after a Discord client was created without throwing; cleared when construction or
	/// callback pumping throws, and every presence update checks it.
	/// </summary>
	bool init = false;
	/// <summary>
	/// Makes the main menu alert appear once; OnModsInit resets it when Discord was not yet found.
	/// </summary>
	bool notifiedAboutInit;
	public Discord.Discord dreamerClient;
	public ActivityManager activityManager;
	/// <summary>
	/// A Time.time deadline in seconds shared by all three update hooks; after a push at 12.0 it
	/// becomes 17.0, and no hook sends again until Time.time passes that.
	/// </summary>
	public float updateCooldown = 0;
	/// <summary>
	/// Kept so the pause menu signal handler can rewrite its label after each switch.
	/// </summary>
	public SimpleButton switchTarget;
	public SimpleButton retryInit;
	/// <summary>
	/// Index into game.Players and jollyPlayerOptionsArray; Player_Update only publishes for the
	/// player whose playerNumber equals it.
	/// </summary>
	public int selectedPlayer;

	/// <summary>
	/// Keys are BodyModeIndex entry names; each verb carries its own leading space, and body modes
	/// absent here fall back to the raw entry name in Player_Update.
	/// </summary>
	public Dictionary<string, string> actionToVerb = new() {
		{ "Default", " " },
		{ "CeilCrawl", " crawling" },
		{ "Crawl", " crawling" },
		{ "Stand", " standing" },
		{ "CorridorClimb", " sliding" },
		{ "ClimbIntoShortCut", " going" },
		{ "WallClimb", " wall climbing" },
		{ "ClimbingOnBeam", " climbing" },
		{ "Swimming", " swimming" },
		{ "ZeroG", " floating" },
		{ "Stunned", " knocked out" },
		{ "Dead", " resting in peace" }
	};

	/// <summary>
	/// On false the callers return before moving updateCooldown, so the next frame is not
	/// throttled, but init is already false and updates stop until a re-init succeeds.
	/// </summary>
	public bool TryRunCallbacks()
    {
		try
        {
			dreamerClient.RunCallbacks();
			return true;
        }
		catch
        {
			init = false;
			return false;
        }
    }

	/// <summary>
	/// Leaves init false when the constructor throws, and the log hook forwards SDK messages of
	/// Debug level and above to the Unity log through print.
	/// </summary>
	public void TryInitDiscord()
	{
		try
		{
			dreamerClient = new Discord.Discord(0L /* Discord application id placeholder */, 1);
			if (dreamerClient != null)
			{
				init = true;
				dreamerClient.SetLogHook(Discord.LogLevel.Debug, delegate (Discord.LogLevel level, string message)
				{
					print(message);
				});
				activityManager = dreamerClient.GetActivityManager();
			}
		}
		catch
		{
			init = false;
		}
	}

	/// <summary>
	/// Indexer assignment, so a name that already exists has its verb replaced instead of throwing.
	/// </summary>
	public void AddCustomAction(string customActionName, string customActionVerb)
	{
		actionToVerb[customActionName] = customActionVerb;
	}

	/// <summary>
	/// Every hook below calls orig first and only then adds presence behaviour on top of the game's
	/// own.
	/// </summary>
	public void OnEnable()
	{
		On.RainWorld.OnModsInit += OnModsInit;
		On.Player.Update += Player_Update;
		On.Menu.MainMenu.Update += MainMenu_Update;
		On.OverseerGraphics.SafariCursor.Update += SafariCursor_Update;
		On.Menu.PauseMenu.SpawnExitContinueButtons += PauseMenu_SpawnExitContinueButtons;
		On.Menu.PauseMenu.Singal += PauseMenu_Singal;
	}

	/// <summary>
	/// "SwitchTarget" cycles selectedPlayer through the current players; with two players it goes
	/// 0, 1, 0. The label uses the custom name, or "Player n" when that name is null.
	/// </summary>
	private void PauseMenu_Singal(On.Menu.PauseMenu.orig_Singal orig, PauseMenu self, MenuObject sender, string message)
	{
		orig(self, sender, message);
		if (message == "SwitchTarget" && switchTarget != null && init)
		{
			selectedPlayer++;
			if (!(selectedPlayer < self.game.Players.Count)) selectedPlayer = 0;
			string label = self.game.rainWorld.options.jollyPlayerOptionsArray[selectedPlayer].customPlayerName;
			switchTarget.menuLabel.text = label ?? "Player " + selectedPlayer;
		}
		// A successful retry only relabels the button; the switch-target button appears the next
		// time the pause menu spawns its buttons.
		if (message == "RetryInit")
        {
			TryInitDiscord();
			if (init) retryInit.menuLabel.text = "Discord found, enjoy!";
		}
	}

	/// <summary>
	/// Adds exactly one extra button, chosen by init, placed 1000 units left of the continue/exit
	/// buttons and at least 15 units above the bottom edge.
	/// </summary>
	private void PauseMenu_SpawnExitContinueButtons(On.Menu.PauseMenu.orig_SpawnExitContinueButtons orig, PauseMenu self)
	{
		orig(self);
		if (init)
        {
			// Without players there is no player to label, so no switch button is added.
			if (self.game.Players.Count == 0) return;
			string label = self.game.rainWorld.options.jollyPlayerOptionsArray[selectedPlayer].customPlayerName;
			switchTarget = new SimpleButton(self, self.pages[0], label ?? "Player " + selectedPlayer, "SwitchTarget", new Vector2(self.ContinueAndExitButtonsXPos - 1000f - self.manager.rainWorld.options.SafeScreenOffset.x, Mathf.Max(self.manager.rainWorld.options.SafeScreenOffset.y, 15f)), new Vector2(110f, 30f));
			self.pages[0].subObjects.Add(switchTarget);
		}
		else
        {
			retryInit = new SimpleButton(self, self.pages[0], "Can't find Discord, click to retry", "RetryInit", new Vector2(self.ContinueAndExitButtonsXPos - 1000f - self.manager.rainWorld.options.SafeScreenOffset.x, Mathf.Max(self.manager.rainWorld.options.SafeScreenOffset.y, 15f)), new Vector2(200f, 30f));
			self.pages[0].subObjects.Add(retryInit);
		}
	}

	/// <summary>
	/// Describes the creature the overseer targets; actKind depends on whether that creature is
	/// being controlled.
	/// </summary>
	private void SafariCursor_Update(On.OverseerGraphics.SafariCursor.orig_Update orig, OverseerGraphics.SafariCursor self)
	{
		orig(self);
		if (updateCooldown < Time.time && init)
		{
			// Callbacks still run and the cooldown still restarts when there is no target, so
			// nothing is sent for that window.
			if (self.overseerGraphics.overseer.abstractCreature?.abstractAI is OverseerAbstractAI overseerAI && overseerAI.targetCreature != null)
			{
                string targetName = overseerAI.targetCreature.creatureTemplate.type.ToString();
                string actKind = overseerAI.targetCreature.controlled ? "playing as" : "watching";
                // Prefers the room's subregion name, then its alternate subregion name, then the
                // full region name for the current story character.
                string regionName = overseerAI.targetCreature.Room.subregionName != null ? overseerAI.targetCreature.Room.subregionName : overseerAI.targetCreature.Room.altSubregionName != null ? overseerAI.targetCreature.Room.altSubregionName : Region.GetRegionFullName(overseerAI.world.region.name, overseerAI.world.game.StoryCharacter);
				activityManager.UpdateActivity(new Discord.Activity
				{
					State = optionsMenuInstance.customPresenceSafariBottomText.Value.Replace("{targetCreature}", targetName).Replace("{currentAction}", actKind).Replace("{regionName}", regionName),
					Details = optionsMenuInstance.customPresenceSafariTopText.Value.Replace("{targetCreature}", targetName).Replace("{currentAction}", actKind).Replace("{regionName}", regionName),
					Assets =
					{
						LargeImage = "safari_" + overseerAI.world.region.name.ToLower(),
					}
				}, x => print(x));
			}
            if (!TryRunCallbacks()) return;
			updateCooldown = Time.time + 5;
		}
    }

	/// <summary>
	/// Tries to initialize on every main menu frame while Discord is missing, so starting Discord
	/// later is picked up without restarting the game.
	/// </summary>
	private void MainMenu_Update(On.Menu.MainMenu.orig_Update orig, MainMenu self)
    {
        orig(self);
		if (!init)
        {
			TryInitDiscord();
			if (!notifiedAboutInit)
			{
				self.popupAlert = new DialogBoxNotify(self, self.pages[0], "Discord not found, try opening it now\nYou can also check for Discord while in game through the pause menu\n -MeldeNex", "ALERT", new Vector2(self.manager.rainWorld.options.ScreenSize.x / 2f - 240f + (1366f - self.manager.rainWorld.options.ScreenSize.x) / 2f, 284f), new Vector2(480f, 180f));
				self.pages[0].subObjects.Add(self.popupAlert);
				notifiedAboutInit = true;
			}
		}
		// The dot count follows Time.time modulo 15: at 3 the state ends in three dots, at 7 in
		// two and at 12 in one, so updates five seconds apart step through the animation.
		if (init && updateCooldown < Time.time)
        {
            activityManager.UpdateActivity(new Discord.Activity
            {
                State = "Beginning to dream." + (Time.time % 15 > 5 ? "" : ".") + (Time.time % 15 > 10 ? "" : ".")
            }, x => print(x));
			if (!TryRunCallbacks()) return;
			updateCooldown = Time.time + 5;
        }
    }

    private void Player_Update(On.Player.orig_Update orig, Player self, bool eu)
    {
        orig(self, eu);
		// Runs for one player only, and for a slugpup only when slugpup tracking is enabled.
		if (init && updateCooldown < Time.time && self.playerState.playerNumber == selectedPlayer && (!self.isSlugpup || optionsMenuInstance.trackSlugpupCheckbox.Value))
		{
			// An exact type comparison, so sessions derived from StoryGameSession do not match
			// here.
			if (self.room.game.session.GetType() == typeof(StoryGameSession))
			{
				string food = "";
				// One pip per stomach slot, filled for each food eaten, with a bar after the pip
				// that reaches the hibernation requirement; max 7, hibernate 4 and food 5 give
				// "⬤⬤⬤⬤|⬤◯◯".
				for (int i = 0; i < self.MaxFoodInStomach; i++)
                {
					food += (i < self.FoodInStomach ? "⬤" : "◯") + (i == (self.slugcatStats.foodToHibernate - 1) ? "|" : "");
                }
				string name = SlugcatStats.getSlugcatName(self.SlugCatClass);
				string actKind = "";
				// The dictionary indexer throws for unmapped names, and the catch uses the raw
				// entry name, which lacks the leading space the mapped verbs have.
				try
				{
					actKind = actionToVerb[BodyModeIndexEnum.values.entries[self.bodyMode.index]];
				}
				catch
				{
					actKind = BodyModeIndexEnum.values.entries[self.bodyMode.index];
				}
				string regionName = self.room.abstractRoom.subregionName != null ? self.room.abstractRoom.subregionName : self.room.abstractRoom.altSubregionName != null ? self.room.abstractRoom.altSubregionName : Region.GetRegionFullName(self.room.world.region.name, self.slugcatStats.name);
				// Karma is stored zero-based, so a stored 4 is shown as "5".
				string karma = (self.Karma + 1).ToString();
				// Shows the elapsed share of the cycle; AmountLeft 0.25 gives "75%".
				string cycleProgress = Mathf.Floor((1 - self.room.world.rainCycle.AmountLeft) * 100).ToString() + "%";
				string cycle = (self.room.game.session as StoryGameSession).saveState.cycleNumber.ToString();
				string playerCount = self.room.game.session.Players.Count.ToString();
				// With the region option off, the image key is stored karma, a dash and the
				// remaining cycle in sixteenths rounded up and kept at 0 or above; Karma 4 with
				// AmountLeft 0.5 gives "4-8". With it on, the key is "safari_" plus the last
				// tracker spawn region in lowercase.
				activityManager.UpdateActivity(new Discord.Activity
				{
					State = optionsMenuInstance.customPresenceStoryBottomText.Value.Replace("{name}", name).Replace("{currentAction}", actKind).Replace("{regionName}", regionName).Replace("{karma}", karma).Replace("{cycleProgress}", cycleProgress).Replace("{food}", food).Replace("{cycleCount}", cycle).Replace("{playerCount}", playerCount),
					Details = optionsMenuInstance.customPresenceStoryTopText.Value.Replace("{name}", name).Replace("{currentAction}", actKind).Replace("{regionName}", regionName).Replace("{karma}", karma).Replace("{cycleProgress}", cycleProgress).Replace("{food}", food).Replace("{cycleCount}", cycle).Replace("{playerCount}", playerCount),
					Assets =
					{						
						LargeImage = !optionsMenuInstance.karmaRegionCheckbox.Value ? self.Karma.ToString() + "-" + Mathf.Max(Mathf.Ceil(self.room.world.rainCycle.AmountLeft * 16), 0f).ToString() : "safari_" + self.lastGoodTrackerSpawnRegion.ToLower(),
					}
				}, x => print(x));
				
			}
			// Arena stats are read from arenaSitting.players at selectedPlayer, which matches this
			// player because of the playerNumber check above.
			if (self.room.game.session.GetType() == typeof(CompetitiveGameSession) || self.room.game.session.GetType() == typeof(SandboxGameSession))
			{
				string actKind = "";
				try
				{
					actKind = actionToVerb[BodyModeIndexEnum.values.entries[self.bodyMode.index]];
				}
				catch
				{
					actKind = BodyModeIndexEnum.values.entries[self.bodyMode.index];
				}
				string name = SlugcatStats.getSlugcatName(self.SlugCatClass);
				string playerCount = self.room.game.session.Players.Count.ToString();
				string playerScore = (self.room.game.session as ArenaGameSession).arenaSitting.players[selectedPlayer].score.ToString();
				string playerTotalScore = (self.room.game.session as ArenaGameSession).arenaSitting.players[selectedPlayer].totScore.ToString();
				string playerKills = (self.room.game.session as ArenaGameSession).arenaSitting.players[selectedPlayer].roundKills.Count.ToString();
				string playerTotalKills = (self.room.game.session as ArenaGameSession).arenaSitting.players[selectedPlayer].allKills.Count.ToString();
				string playerDeaths = (self.room.game.session as ArenaGameSession).arenaSitting.players[selectedPlayer].deaths.ToString();
				string playerWins = (self.room.game.session as ArenaGameSession).arenaSitting.players[selectedPlayer].wins.ToString();
				activityManager.UpdateActivity(new Discord.Activity
				{
					State = optionsMenuInstance.customPresenceArenaBottomText.Value.Replace("{currentAction}", actKind).Replace("{name}", name).Replace("{playerCount}", playerCount).Replace("{playerScore}", playerScore).Replace("{playerTotalScore}", playerTotalScore).Replace("{playerKills}", playerKills).Replace("{playerTotalKills}", playerTotalKills).Replace("{playerDeaths}", playerDeaths).Replace("{playerWins}", playerWins),
					Details = optionsMenuInstance.customPresenceArenaTopText.Value.Replace("{currentAction}", actKind).Replace("{name}", name).Replace("{playerCount}", playerCount).Replace("{playerScore}", playerScore).Replace("{playerTotalScore}", playerTotalScore).Replace("{playerKills}", playerKills).Replace("{playerTotalKills}", playerTotalKills).Replace("{playerDeaths}", playerDeaths).Replace("{playerWins}", playerWins),
				}, x => print(x));
			}
			// Reached in any session type, so a session that is neither story nor arena still
			// pumps callbacks and restarts the cooldown without sending anything.
			if (!TryRunCallbacks()) return;
			updateCooldown = Time.time + 5;
		}
	}

    /// <summary>
    /// Once Discord is initialized, repeated calls only refresh instance, which skips rebuilding
    /// and re-registering the options.
    /// </summary>
    private void OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
	{
		orig(self);
		instance = this;
		if (init) return;
		optionsMenuInstance = new OptionsMenu(this);
		try
		{
			// Registers the options under the same ID as the BepInPlugin attribute; a failure is
			// logged and does not stop the Discord initialization below.
			MachineConnector.SetRegisteredOI("MeldeNex.RWDreams", optionsMenuInstance);
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.Log("Dreams: Hook_OnModsInit options failed init error " + optionsMenuInstance + e);
		}
		TryInitDiscord();
		// Reset so the main menu shows its alert once when this attempt did not find Discord.
		notifiedAboutInit = false;
	}

	/// <summary>
	/// Holds the saved settings the hooks read: two toggles and top/bottom template pairs for
	/// story, arena and Safari.
	/// </summary>
	public class OptionsMenu : OptionInterface
	{
		public readonly Configurable<bool> trackSlugpupCheckbox;
		public readonly Configurable<bool> karmaRegionCheckbox;
		public readonly Configurable<string> customPresenceStoryTopText;
		public readonly Configurable<string> customPresenceStoryBottomText;
		public readonly Configurable<string> customPresenceArenaTopText;
		public readonly Configurable<string> customPresenceArenaBottomText;
		public readonly Configurable<string> customPresenceSafariTopText;
		public readonly Configurable<string> customPresenceSafariBottomText;
		/// <summary>
		/// Binds each setting with its key and default template; the defaults use only placeholders
		/// that the matching hook replaces.
		/// </summary>
		public OptionsMenu(Dreams plugin)
		{
			trackSlugpupCheckbox = config.Bind("dreams_trackslugpups", false);
			karmaRegionCheckbox = config.Bind("dreams_regionkarma", false);
			customPresenceStoryTopText = config.Bind("dreams_custompresencestorytoptext", "{food} ");
			customPresenceStoryBottomText = config.Bind("dreams_custompresencestorybottomtext", "{name} {currentAction} in {regionName}");
			customPresenceArenaTopText = config.Bind("dreams_custompresencearenatoptext", "{playerTotalKills} | {playerDeaths}");
			customPresenceArenaBottomText = config.Bind("dreams_custompresencearenabottomtext", "{playerCount} in battle!");
			customPresenceSafariTopText = config.Bind("dreams_custompresencesafaritoptext", "In Safari Mode");
			customPresenceSafariBottomText = config.Bind("dreams_custompresencesafaribottomtext", "An overseer is {currentAction} {targetCreature} in {regionName}");
		}
		/// <summary>
		/// Builds one tab per mode; in each tab the top-text box sits 30 units above the
		/// bottom-text box even though it is added second, and the labels list the placeholders
		/// that mode's hook fills in.
		/// </summary>
		public override void Initialize()
		{
			OpTab storyMode = new OpTab(this, "Story/Expedition");
			OpTab arenaMode = new OpTab(this, "Arena");
			OpTab safariMode = new OpTab(this, "Safari");
			Tabs = new OpTab[3] {
				storyMode,
				arenaMode,
				safariMode
			};
			OpContainer containerSto = new OpContainer(new Vector2(0f, 0f));
            storyMode.AddItems(containerSto);
            UIelement[] uiArrayElementsSto = new UIelement[]
			{
				new OpLabel(25f, 550f, "STORY MODE CONFIG", true),
				new OpCheckBox(karmaRegionCheckbox, 50f, 500f),
				new OpLabel(80f, 500f, "Show region icons instead of Karma? (Doesn't work with custom regions)"),
				new OpCheckBox(trackSlugpupCheckbox, 50f, 470f),
				new OpLabel(80f, 470f, "Track slugpups?"),
				new OpLabel(50f, 450f, "Custom Presence Text (Top and Bottom Text)"),
				new OpTextBox(customPresenceStoryBottomText, new Vector2(50f, 390f), 500f),
				new OpTextBox(customPresenceStoryTopText, new Vector2(50f, 420f), 500f),
				new OpLabel(80f, 340f, "{name} is slugcat name\n{currentAction} is what the slugcat is doing (climbing, swimming)\n{regionName} is the current region's name\n{karma} is the current Karma level as a number (5, 7)"),
				new OpLabel(80f, 280f, "{cycleProgress} is a percentage of cycle completion (20%)\n{cycleCount} is the number of cycles in a story mode save\n{food} is the current food pips\n{playerCount} is current player count")
			};
			storyMode.AddItems(uiArrayElementsSto);
			OpContainer containerArena = new OpContainer(new Vector2(0f, 0f));
            arenaMode.AddItems(containerArena);
            UIelement[] uiArrayElementsArena = new UIelement[]
			{
				new OpLabel(25f, 550f, "ARENA MODE CONFIG", true),
				new OpLabel(50f, 500f, "Custom Presence Text (Top and Bottom Text)"),
				new OpTextBox(customPresenceArenaBottomText, new Vector2(50f, 440f), 500f),
				new OpTextBox(customPresenceArenaTopText, new Vector2(50f, 470f), 500f),
				new OpLabel(80f, 390f, "{name} is slugcat name\n{currentAction} is what the slugcat is doing (climbing, swimming)\n{playerScore}, {playerTotalScore}\n{playerKills} and {playerTotalKills}"),
				new OpLabel(80f, 330f, "{playerDeaths} is total player deaths\n{playerWins} is total player wins\n{playerCount} is current player count\nCheck the pause menu for the selected player switch")
			};
			arenaMode.AddItems(uiArrayElementsArena);
			OpContainer containerSafari = new OpContainer(new Vector2(0f, 0f));
            safariMode.AddItems(containerSafari);
            UIelement[] uiArrayElementsSafari = new UIelement[]
			{
				new OpLabel(25f, 550f, "SAFARI MODE CONFIG", true),
				new OpLabel(50f, 500f, "Custom Presence Text (Top and Bottom Text)"),
				new OpTextBox(customPresenceSafariBottomText, new Vector2(50f, 440f), 500f),
				new OpTextBox(customPresenceSafariTopText, new Vector2(50f, 470f), 500f),
				new OpLabel(80f, 390f, "{targetCreature} is the name of the currently targeted creature\n{currentAction} is whether you are playing as or watching that creature\n{regionName} name of the currently loaded region/subregion")
			};
			// The Safari tab has no checkboxes because the Safari hook reads only its two
			// templates.
			safariMode.AddItems(uiArrayElementsSafari);
		}
	}
}
