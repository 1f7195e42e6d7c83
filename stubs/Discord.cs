// Stand-in for the Discord Game SDK and the Discord client. Discord counts as running while the file discord-ipc-0
// exists in $XDG_RUNTIME_DIR (else the temp folder), where the real client keeps its socket; RunCallbacks writes
// there the presence that Discord would show: details, state and large image, one a line.
using System;
using System.Collections.Generic;
using System.IO;

namespace Discord
{
	public enum Result { Ok, NotRunning }

	public enum LogLevel { Error = 1, Warn, Info, Debug }

	public class ResultException : Exception { public ResultException(Result result) : base(result.ToString()) { } }

	public struct ActivityAssets { public string LargeImage; }

	public struct Activity { public string State, Details; public ActivityAssets Assets; }

	public class Discord
	{
		public delegate void SetLogHookHandler(LogLevel level, string message);
		public static string Pipe => Path.Combine(Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR") ?? Path.GetTempPath(), "discord-ipc-0");
		readonly ActivityManager activityManager = new();
		SetLogHookHandler logHook;

		/// <summary>
		/// clientId and flags are ignored here.
		/// </summary>
		public Discord(long clientId, ulong flags)
		{
			if (!File.Exists(Pipe)) throw new ResultException(Result.NotRunning);
		}

		/// <summary>
		/// minLevel is ignored here, unlike the SDK, which filters messages by it.
		/// </summary>
		public void SetLogHook(LogLevel minLevel, SetLogHookHandler hook) => logHook = hook;

		public ActivityManager GetActivityManager() => activityManager;

		public void RunCallbacks()
		{
			if (!File.Exists(Pipe)) throw new ResultException(Result.NotRunning);
			foreach (var (activity, callback) in activityManager.queue)
			{
				string shown = activity.Details + "\n" + activity.State + "\n" + activity.Assets.LargeImage;
				File.WriteAllText(Pipe, shown);
				logHook?.Invoke(LogLevel.Info, "Activity: " + shown.Replace("\n", " / "));
				callback(Result.Ok);
			}
			activityManager.queue.Clear();
		}
	}

	public class ActivityManager
	{
		public delegate void UpdateActivityHandler(Result result);
		internal readonly List<(Activity, UpdateActivityHandler)> queue = new();

		public void UpdateActivity(Activity activity, UpdateActivityHandler callback) => queue.Add((activity, callback));
	}
}
