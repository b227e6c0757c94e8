// Plain stand-in for Unity's AssetBundle. Its data is a text list of assets, one a line:
//   Type name [#id] [field=value ...]       an asset (GameObject, or a ScriptableObject, Sprite, Material...)
//     ComponentType [field=value ...]       indented under a GameObject: one of its components
//     GameObject name [#id] ...             indented under a GameObject: a child
// A value names another asset of the bundle, or is a number, word or enum; commas make an array.
// #id gives the asset's database entity (itself, or its GameObject's component) that id and its name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Landfall.TABS;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == name);
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();

        /// <summary>Loaded objects are assets: out of the scene until instantiated.</summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var values = new List<(object target, string field, string value)>();
            var open = new List<(int indent, GameObject go)>();
            foreach (string line in new StreamReader(stream).ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                int indent = line.Length - line.TrimStart().Length;
                open.RemoveAll(o => o.indent >= indent);
                GameObject parent = open.Count > 0 ? open[open.Count - 1].go : null;
                Type type = typeof(AssetBundle).Assembly.GetTypes().First(t => t.Name == words[0] && typeof(Object).IsAssignableFrom(t));
                Object target;
                if (type == typeof(GameObject))
                {
                    var go = new GameObject(words[1]) { isAsset = true };
                    go.transform.SetParent(parent?.transform);
                    open.Add((indent, go));
                    target = go;
                }
                else if (parent != null) target = parent.AddComponent(type, false);
                else target = (Object)Activator.CreateInstance(type, true);
                if (parent == null) bundle.assets.Add(target);
                if (!(target is Component)) target.name = words[1];
                foreach (string word in words.Skip(target is Component ? 1 : 2))
                    values.Add(word.StartsWith("#") ? (target, "#", word.Substring(1)) : (target, word.Split('=')[0], word.Split('=')[1]));
            }
            foreach (var (target, field, value) in values)
            {
                if (field == "#")
                {
                    var entity = (target as IDatabaseEntity ?? ((GameObject)target).GetComponent<IDatabaseEntity>()).Entity;
                    entity.GUID = new DatabaseID(int.Parse(value));
                    entity.Name = ((Object)target).name;
                    continue;
                }
                FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                info.SetValue(target, bundle.Parse(info.FieldType, value));
            }
            return bundle;
        }

        private object Parse(Type type, string value)
        {
            if (type.IsArray)
            {
                string[] parts = value.Split(',');
                var array = Array.CreateInstance(type.GetElementType(), parts.Length);
                for (int i = 0; i < parts.Length; i++) array.SetValue(Parse(type.GetElementType(), parts[i]), i);
                return array;
            }
            if (typeof(Object).IsAssignableFrom(type)) return assets.First(a => a.name == value && type.IsInstanceOfType(a));
            if (type.IsEnum) return Enum.Parse(type, value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
