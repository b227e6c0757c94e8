// Plain stand-in for BepInEx: the plug-in attribute, its base class, and the chainloader's step
// that adds each plug-in class to the manager object, as BepInEx does when the game starts.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour { }

    public static class Chainloader
    {
        /// <summary>Adds every [BepInPlugin] class of the assembly to a new manager GameObject.</summary>
        public static GameObject LoadPlugins(Assembly assembly)
        {
            var manager = new GameObject("BepInEx_Manager");
            foreach (var type in assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                manager.AddComponent(type);
            return manager;
        }
    }
}
