// Stand-in for Rain World's menus and its Remix options framework: what Dreams builds and the host opens.
// A SimpleButton's click sends its signal text to its menu's Singal, as in the game.
using System.Collections.Generic;
using Menu.Remix.MixedUI;
using UnityEngine;

namespace Menu
{
	public class Menu
	{
		public ProcessManager manager;
		public List<Page> pages = new();

		public Menu(ProcessManager manager)
		{
			this.manager = manager;
			pages.Add(new Page(this, null));
		}

		public virtual void Singal(MenuObject sender, string message) { }
	}

	public class MenuObject
	{
		public Menu menu;
		public List<MenuObject> subObjects = new();
		/// <summary>
		/// The owner is ignored and not stored, unlike the game's MenuObject, which keeps it.
		/// </summary>
		public MenuObject(Menu menu, MenuObject owner) => this.menu = menu;
	}

	public class Page : MenuObject { public Page(Menu menu, MenuObject owner) : base(menu, owner) { } }
	public class MenuLabel { public string text; }

	public class SimpleButton : MenuObject
	{
		public MenuLabel menuLabel;
		public string signalText;

		public SimpleButton(Menu menu, MenuObject owner, string displayText, string singalText, Vector2 pos, Vector2 size) : base(menu, owner)
		{
			menuLabel = new MenuLabel { text = displayText };
			signalText = singalText;
		}

		public void Clicked() => menu.Singal(this, signalText);
	}

	public class DialogBoxNotify : MenuObject
	{
		public string text;
		public DialogBoxNotify(Menu menu, MenuObject owner, string text, string signalText, Vector2 pos, Vector2 size) : base(menu, owner) => this.text = text;
	}

	public class MainMenu : Menu
	{
		public DialogBoxNotify popupAlert;
		public MainMenu(ProcessManager manager) : base(manager) { }
		public void Update() => On.Menu.MainMenu.Run(this, delegate { });
	}

	public class PauseMenu : Menu
	{
		public RainWorldGame game;
		public float ContinueAndExitButtonsXPos;
		public PauseMenu(ProcessManager manager, RainWorldGame game) : base(manager) => this.game = game;
		public void SpawnExitContinueButtons() => On.Menu.PauseMenu.Run(this, delegate { });
		public override void Singal(MenuObject sender, string message) => On.Menu.PauseMenu.Run(this, sender, message, delegate { });
	}
}

namespace Menu.Remix.MixedUI
{
	public class UIelement { }
	public class OpContainer : UIelement { public OpContainer(Vector2 pos) { } }
	public class OpLabel : UIelement { public readonly string text; public OpLabel(float posX, float posY, string text, bool bigText = false) => this.text = text; }
	public class OpCheckBox : UIelement { public readonly Configurable<bool> cfgEntry; public OpCheckBox(Configurable<bool> config, float posX, float posY) => cfgEntry = config; }
	public class OpTextBox : UIelement { public readonly Configurable<string> cfgEntry; public OpTextBox(Configurable<string> config, Vector2 pos, float sizeX) => cfgEntry = config; }

	public class OpTab
	{
		public readonly string name;
		public readonly List<UIelement> items = new();
		public OpTab(OptionInterface owner, string name) => this.name = name;
		public void AddItems(params UIelement[] elements) => items.AddRange(elements);
	}
}

public class Configurable<T>
{
	public T Value;
	public Configurable(T defaultValue) => Value = defaultValue;
}

public class OptionInterface
{
	/// <summary>
	/// Bind ignores the key and saves nothing, unlike Remix, whose Bind ties the value to that key
	/// in the mod's saved config. Each call returns a new, unlinked Configurable.
	/// </summary>
	public class ConfigHolder { public Configurable<T> Bind<T>(string key, T defaultValue) => new(defaultValue); }

	public readonly ConfigHolder config = new();
	public OpTab[] Tabs;
	public virtual void Initialize() { }
}

// Keeps each mod's registered options, so that the host can open them.
public static class MachineConnector
{
	public static readonly Dictionary<string, OptionInterface> registeredOIs = new();
	public static void SetRegisteredOI(string modID, OptionInterface oi) => registeredOIs[modID] = oi;
}
