// Stand-in for UnityEngine.Resources and TextAsset (Unity 4 API). Assets come from the Resources folder beside the
// program (the game's src/Resources, copied to the output): text files load as TextAsset; a ".prefab" file is a GameObject
// template in JSON: {"name", "tag", "layer", "active", "position", "rotation" (euler), "scale",
// "components": [{"component": "TypeName", field or property: value, ...}], "children": [...]}.
// Field values: numbers, strings, bools, enums by name, vectors/colours as arrays, arrays as arrays, nested objects;
// a string for an asset-typed field is an asset path (a missing art asset is a blank placeholder), and "#a/b" points at
// an object inside the same prefab ("#a/b:TypeName" at one of its components).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MiniJSON;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".txt", ".json", ".html", ".htm", ".css", ".xml", ".bytes", ".csv" };

        /// <summary>The folder assets load from: STANDIN_RESOURCES, or Resources beside the program.</summary>
        public static string Folder
        {
            get { return Environment.GetEnvironmentVariable("STANDIN_RESOURCES") ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object found)) return found;
            string file = Path.Combine(Folder, path);
            Object asset = null;
            if (File.Exists(file + ".prefab")) asset = ReadPrefab(Json.Deserialize(File.ReadAllText(file + ".prefab")) as Dictionary<string, object>, null, path);
            else
            {
                string text = textExtensions.Select(e => file + e).FirstOrDefault(File.Exists);
                if (text != null) asset = new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(text) };
            }
            if (asset == null) return null;
            cache[path] = asset;
            return asset;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            // Where Unity returns null for a missing texture, audio clip, material, font, mesh or
            // shader, this stub returns a new blank one named after the path.
            if (asset == null && IsArt(systemTypeInstance)) asset = Placeholder(systemTypeInstance, path);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        static bool IsArt(Type t)
        {
            return typeof(Texture).IsAssignableFrom(t) || t == typeof(AudioClip) || t == typeof(Material) || t == typeof(Font) || t == typeof(Mesh) || t == typeof(Shader);
        }

        /// <summary>A blank stand-in for art that the project does not hold.</summary>
        static Object Placeholder(Type t, string path)
        {
            Object o = t == typeof(Texture) || t == typeof(Texture2D) ? new Texture2D(1, 1)
                : t == typeof(AudioClip) ? AudioClip.Create(path, 1, 1, 44100, false, false)
                : (Object)Activator.CreateInstance(t, true);
            o.name = Path.GetFileName(path);
            return o;
        }

        static GameObject ReadPrefab(Dictionary<string, object> data, Transform parent, string path)
        {
            var refs = new List<Action<GameObject>>();
            GameObject root = ReadObject(data, parent, refs);
            foreach (Action<GameObject> fix in refs) fix(root);
            return root;
        }

        static GameObject ReadObject(Dictionary<string, object> data, Transform parent, List<Action<GameObject>> refs)
        {
            var go = new GameObject(Get(data, "name", "GameObject"), false);
            go.tag = Get(data, "tag", "Untagged");
            go.layer = Convert.ToInt32(Get<object>(data, "layer", 0L));
            if (parent != null) go.transform.SetParent(parent, false);
            if (data.ContainsKey("position")) go.transform.localPosition = (Vector3)ToValue(data["position"], typeof(Vector3), refs, null);
            if (data.ContainsKey("rotation")) go.transform.localRotation = Quaternion.Euler((Vector3)ToValue(data["rotation"], typeof(Vector3), refs, null));
            if (data.ContainsKey("scale")) go.transform.localScale = (Vector3)ToValue(data["scale"], typeof(Vector3), refs, null);
            foreach (Dictionary<string, object> cdata in Get(data, "components", new List<object>()).Cast<Dictionary<string, object>>())
            {
                string typeName = (string)cdata["component"];
                Type type = Engine.FindType(typeName) ?? throw new Exception("Prefab names an unknown component: " + typeName);
                var c = (Component)Activator.CreateInstance(type, true);
                c.Attach(go);
                go.components.Add(c);
                foreach (var kv in cdata.Where(kv => kv.Key != "component")) SetMember(c, kv.Key, kv.Value, refs);
            }
            foreach (Dictionary<string, object> child in Get(data, "children", new List<object>()).Cast<Dictionary<string, object>>())
                ReadObject(child, go.transform, refs);
            if (data.ContainsKey("active") && !(bool)data["active"]) go.SetActive(false);
            return go;
        }

        static T Get<T>(Dictionary<string, object> d, string key, T fallback) { return d.TryGetValue(key, out object v) && v is T t ? t : fallback; }

        static void SetMember(object target, string member, object value, List<Action<GameObject>> refs)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo f = target.GetType().GetField(member, flags);
            PropertyInfo p = f == null ? target.GetType().GetProperty(member, flags) : null;
            if (f == null && p == null) throw new Exception("Prefab names an unknown member: " + target.GetType().Name + "." + member);
            Type type = f != null ? f.FieldType : p.PropertyType;
            Action<object> set = v => { if (f != null) f.SetValue(target, v); else p.SetValue(target, v); };
            set(ToValue(value, type, refs, set));
        }

        static object ToValue(object value, Type type, List<Action<GameObject>> refs, Action<object> setLater)
        {
            if (value == null) return null;
            if (typeof(Object).IsAssignableFrom(type) && value is string s)
            {
                if (s.StartsWith("#"))
                {
                    refs.Add(root => setLater(Resolve(root, s.Substring(1), type)));
                    return null;
                }
                return Load(s, type) ?? Load(s, typeof(GameObject));
            }
            if (type == typeof(string)) return value.ToString();
            if (type.IsEnum) return value is string e ? Enum.Parse(type, e, true) : Enum.ToObject(type, Convert.ToInt32(value));
            if (type.IsPrimitive) return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            if (value is List<object> list)
            {
                float[] n = list.All(x => x is long || x is double) ? list.Select(x => Convert.ToSingle(x)).ToArray() : null;
                if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
                if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (type == typeof(Vector4)) return new Vector4(n[0], n[1], n[2], n[3]);
                if (type == typeof(Quaternion)) return Quaternion.Euler(n[0], n[1], n[2]);
                if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
                if (type == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
                if (type.IsArray)
                {
                    Type et = type.GetElementType();
                    var arr = Array.CreateInstance(et, list.Count);
                    for (int i = 0; i < list.Count; i++)
                    {
                        int index = i;
                        arr.SetValue(ToValue(list[i], et, refs, v => arr.SetValue(v, index)), i);
                    }
                    return arr;
                }
                var l = (IList)Activator.CreateInstance(type);
                Type it = type.GetGenericArguments()[0];
                foreach (object x in list) l.Add(ToValue(x, it, refs, null));
                return l;
            }
            if (value is Dictionary<string, object> d)
            {
                object o = Activator.CreateInstance(type, true);
                foreach (var kv in d) SetMember(o, kv.Key, kv.Value, refs);
                return o;
            }
            return value;
        }

        static object Resolve(GameObject root, string path, Type type)
        {
            int colon = path.IndexOf(':');
            if (colon >= 0)
            {
                type = Engine.FindType(path.Substring(colon + 1));
                path = path.Substring(0, colon);
            }
            Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
            if (type == typeof(GameObject)) return t.gameObject;
            return type == typeof(Transform) ? t : t.GetComponent(type);
        }
    }
}
