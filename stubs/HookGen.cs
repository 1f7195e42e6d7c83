// Stand-in for the HookGen `On.*` hooks of the six game methods that Dreams hooks. The stand-in game method
// runs the hooks added to its event around its own body, as HookGen does: the last hook added runs first.
using System;

namespace On
{
	static class Hooks
	{
		/// <summary>
		/// Unlike HookGen, which installs a detour when a hook is added, this rebuilds the chain
		/// from the event's invocation list on every call. Each hook wraps the chain so far, so the
		/// last one added runs first.
		/// </summary>
		internal static O Chain<O, H>(O orig, H hooks, Func<H, O, O> wrap) where H : Delegate
		{
			if (hooks != null) foreach (H hook in hooks.GetInvocationList()) orig = wrap(hook, orig);
			return orig;
		}
	}

	public static class RainWorld
	{
		public delegate void orig_OnModsInit(global::RainWorld self);
		public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
		public static event hook_OnModsInit OnModsInit;

		internal static void Run(global::RainWorld self, orig_OnModsInit body) => Hooks.Chain(body, OnModsInit, (h, o) => s => h(o, s))(self);
	}

	public static class Player
	{
		public delegate void orig_Update(global::Player self, bool eu);
		public delegate void hook_Update(orig_Update orig, global::Player self, bool eu);
		public static event hook_Update Update;

		internal static void Run(global::Player self, bool eu, orig_Update body) => Hooks.Chain(body, Update, (h, o) => (s, e) => h(o, s, e))(self, eu);
	}

	public static class OverseerGraphics
	{
		public static class SafariCursor
		{
			public delegate void orig_Update(global::OverseerGraphics.SafariCursor self);
			public delegate void hook_Update(orig_Update orig, global::OverseerGraphics.SafariCursor self);
			public static event hook_Update Update;

			internal static void Run(global::OverseerGraphics.SafariCursor self, orig_Update body) => Hooks.Chain(body, Update, (h, o) => s => h(o, s))(self);
		}
	}
}

namespace On.Menu
{
	public static class MainMenu
	{
		public delegate void orig_Update(global::Menu.MainMenu self);
		public delegate void hook_Update(orig_Update orig, global::Menu.MainMenu self);
		public static event hook_Update Update;

		internal static void Run(global::Menu.MainMenu self, orig_Update body) => Hooks.Chain(body, Update, (h, o) => s => h(o, s))(self);
	}

	public static class PauseMenu
	{
		public delegate void orig_SpawnExitContinueButtons(global::Menu.PauseMenu self);
		public delegate void hook_SpawnExitContinueButtons(orig_SpawnExitContinueButtons orig, global::Menu.PauseMenu self);
		public static event hook_SpawnExitContinueButtons SpawnExitContinueButtons;
		public delegate void orig_Singal(global::Menu.PauseMenu self, global::Menu.MenuObject sender, string message);
		public delegate void hook_Singal(orig_Singal orig, global::Menu.PauseMenu self, global::Menu.MenuObject sender, string message);
		public static event hook_Singal Singal;

		internal static void Run(global::Menu.PauseMenu self, orig_SpawnExitContinueButtons body) => Hooks.Chain(body, SpawnExitContinueButtons, (h, o) => s => h(o, s))(self);

		internal static void Run(global::Menu.PauseMenu self, global::Menu.MenuObject sender, string message, orig_Singal body) => Hooks.Chain(body, Singal, (h, o) => (s, m, t) => h(o, s, m, t))(self, sender, message);
	}
}
