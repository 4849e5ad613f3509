// Stand-in for Unity's asset bundles and Addressables (UnityEngine, UnityEngine.AddressableAssets).
// A bundle here is an XML file of the stand-in's own: each root <GameObject asset="name"> is a prefab;
// a nested <GameObject name=".." active="false"> is a child; any other element is a component, named by
// its type's full name, whose attributes set its public fields. A field of an engine object type takes
// a path below the prefab's root ("." for the root); a struct or class field takes its own public fields'
// values, in order, separated by commas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };

        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle();
            foreach (var element in XDocument.Load(path).Root.Elements("GameObject"))
            {
                var prefab = new GameObject((string)element.Attribute("name"));
                Engine.sceneRoots.Remove(prefab);
                var fields = new List<(Component, XElement)>();
                Build(prefab, element, fields);
                foreach (var (component, componentElement) in fields)
                    foreach (var attribute in componentElement.Attributes())
                        SetField(component, attribute.Name.LocalName, attribute.Value, prefab);
                bundle.assets[(string)element.Attribute("asset")] = prefab;
            }
            return bundle;
        }

        private static void Build(GameObject gameObject, XElement element, List<(Component, XElement)> fields)
        {
            gameObject.activeSelf = (string)element.Attribute("active") != "false";
            foreach (var child in element.Elements())
            {
                if (child.Name == "GameObject")
                {
                    Build(new GameObject((string)child.Attribute("name"), gameObject.transform), child, fields);
                    continue;
                }
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(child.Name.LocalName)).First(found => found != null);
                fields.Add((gameObject.GetComponent(type) ?? gameObject.Add(type), child));
            }
        }

        private static void SetField(Component component, string fieldName, string text, GameObject prefab)
        {
            var field = component.GetType().GetField(fieldName);
            field.SetValue(component, Parse(field.FieldType, text, prefab));
        }

        private static object Parse(Type type, string text, GameObject prefab)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                var target = text == "." ? prefab : prefab.transform.Find(text).gameObject;
                return type == typeof(GameObject) ? (object)target : target.GetComponent(type);
            }
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type.IsPrimitive || type == typeof(string)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            var value = Activator.CreateInstance(type);
            var parts = text.Split(',');
            var fields = type.GetFields();
            for (int i = 0; i < parts.Length; i++)
                fields[i].SetValue(value, Parse(fields[i].FieldType, parts[i].Trim(), prefab));
            return value;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var asset) ? asset as T : null;
    }

    public class AssetBundleCreateRequest
    {
        public AssetBundle assetBundle;
    }
}

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// The game's addressable assets come from one bundle, addressables.xml beside this assembly, loaded
    /// once: each key always hands out the same object.
    /// </summary>
    public static class Addressables
    {
        private static AssetBundle catalog;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            catalog = catalog ?? AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(typeof(Addressables).Assembly.Location), "addressables.xml"));
            return new AsyncOperationHandle<T> { result = catalog.LoadAsset<T>((string)key) };
        }
    }

    public struct AsyncOperationHandle<T>
    {
        internal T result;
        public T WaitForCompletion() => result;
    }
}
