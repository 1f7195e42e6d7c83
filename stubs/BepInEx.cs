// Stand-in for BepInEx: the plugin base class and the attribute by which the host finds a plugin.
using System;

namespace BepInEx
{
	public class BaseUnityPlugin : UnityEngine.MonoBehaviour { }

	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public readonly string GUID;
		/// <summary>
		/// Drops Name and Version, which BepInEx keeps.
		/// </summary>
		public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
	}
}
