/*
 * Stand-in for Unity's scene, prefab and asset loading and its serializer (not Unity): plain JSON
 * layouts under Assets/ (Scenes/, Prefabs/, Data/) build the objects, fields are set as Unity's
 * serializer sets them (private [SerializeField] ones too, by reflection), Unity's serialization
 * defaults are filled, and Cloner copies a hierarchy for Instantiate. Sprites and clips are blank
 * placeholders of the name asked for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Layout
    {
        const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();
        static Dictionary<string, JObject> assetSources;
        static readonly Dictionary<string, ScriptableObject> assets = new Dictionary<string, ScriptableObject>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static string Folder(string sub) => Path.Combine(Application.dataPath, sub);

        // ---------- Unity's serializer: which fields, and their defaults ----------

        static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
            && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t);

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Only these Unity structs count; Vector4, Color32, Bounds and Unity's other
            // serializable structs are left out here, though Unity keeps them.
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color) || t == typeof(Rect) || t == typeof(Quaternion)) return true;
            // The check recurses into element types, so a list of lists or an array of arrays
            // passes here, though Unity's serializer skips nested containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return IsSerializableClass(t);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Instance))
                    if (!f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && IsSerializableType(f.FieldType))
                        yield return f;
        }

        static FieldInfo AnyField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Instance);
                if (f != null && !f.IsStatic) return f;
            }
            return null;
        }

        /// <summary>A new object as Unity's serializer makes it: strings "", no null [Serializable] class, list or array.</summary>
        internal static object NewSerialized(Type type)
        {
            object obj = Activator.CreateInstance(type, true);
            FillDefaults(obj, 0);
            return obj;
        }

        static void FillDefaults(object obj, int depth)
        {
            // Defaults stop after eight levels of nested classes; Unity's serializer goes ten
            // levels deep.
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(obj);
                if (value == null)
                {
                    if (t == typeof(string)) f.SetValue(obj, "");
                    else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsGenericType) f.SetValue(obj, Activator.CreateInstance(t));
                    else if (IsSerializableClass(t)) f.SetValue(obj, value = Activator.CreateInstance(t, true));
                }
                if (value != null && IsSerializableClass(t)) FillDefaults(value, depth + 1);
            }
        }

        // ---------- references ----------

        public static GameObject Prefab(string name)
        {
            if (prefabs.TryGetValue(name, out GameObject prefab)) return prefab;
            JToken json = JToken.Parse(File.ReadAllText(Path.Combine(Folder("Prefabs"), name + ".json")));
            JObject root = json is JArray array ? (JObject)array[0] : (JObject)json;
            prefab = Build(new JArray(root), true)[0];
            prefabs[name] = prefab;
            return prefab;
        }

        public static ScriptableObject Asset(string name)
        {
            if (assets.TryGetValue(name, out ScriptableObject asset)) return asset;
            JObject source = AssetSources()[name];
            asset = (ScriptableObject)NewSerialized(TypeNamed((string)source["type"]));
            asset.name = name;
            asset.isAsset = true;
            assets[name] = asset;
            SetMembers(asset, source, null);
            return asset;
        }

        static Dictionary<string, JObject> AssetSources()
        {
            if (assetSources != null) return assetSources;
            assetSources = new Dictionary<string, JObject>();
            foreach (string file in Directory.GetFiles(Folder("Data"), "*.json").OrderBy(f => f, StringComparer.Ordinal))
                foreach (JObject entry in JArray.Parse(File.ReadAllText(file)))
                    assetSources.Add((string)(entry["asset"] ?? entry["name"]), entry);
            return assetSources;
        }

        static T Placeholder<T>(string name) where T : Object, new()
        {
            string key = typeof(T).Name + ":" + name;
            if (!placeholders.TryGetValue(key, out Object o)) placeholders[key] = o = new T { name = name };
            return (T)o;
        }

        /// <summary>The component or asset type of that name, from every assembly beside the program (indexed once).</summary>
        static Type TypeNamed(string name)
        {
            if (types.Count == 0)
            {
                foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try { Assembly.LoadFrom(dll); } catch (BadImageFormatException) { }
                }
                foreach (Type t in AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                    .Where(t => typeof(Object).IsAssignableFrom(t)))
                    types.TryAdd(t.Name, t);
            }
            return types.TryGetValue(name, out Type type) ? type : throw new InvalidOperationException("no type " + name);
        }

        // ---------- building layouts ----------

        /// <summary>Loads Assets/Scenes/name.json into the scene and awakes it.</summary>
        public static void LoadScene(string name)
        {
            JArray json = JArray.Parse(File.ReadAllText(Path.Combine(Folder("Scenes"), name + ".json")));
            List<GameObject> roots = Build(json, false);
            foreach (GameObject root in roots) Engine.AddRoot(root);
            foreach (GameObject root in roots) Engine.AwakeTree(root);
        }

        static List<GameObject> Build(JArray json, bool asset)
        {
            var made = new List<(Component component, JObject source)>();
            var roots = new List<GameObject>();
            foreach (JObject source in json) roots.Add(Create(source, null, asset, made));
            foreach (var (component, source) in made) SetMembers(component, source, roots);
            return roots;
        }

        static GameObject Create(JObject source, GameObject parent, bool asset, List<(Component, JObject)> made)
        {
            var components = ((JArray)source["components"] ?? new JArray()).Cast<JObject>().ToList();
            bool rect = components.Any(c => (string)c["type"] == "RectTransform") || (parent != null && parent.transform is RectTransform);
            var go = new GameObject((string)source["name"] ?? "GameObject", rect) { isAsset = asset };
            go.active = (bool?)source["active"] ?? true;
            if (parent != null)
            {
                go.transform.parentTransform = parent.transform;
                parent.transform.children.Add(go.transform);
            }
            foreach (JObject c in components)
            {
                string typeName = (string)c["type"];
                Component component = go.transform;
                if (typeName != "RectTransform" && typeName != "Transform")
                {
                    component = (Component)NewSerialized(TypeNamed(typeName));
                    component.gameObject = go;
                    go.components.Add(component);
                }
                component.isAsset = asset;
                made.Add((component, c));
            }
            foreach (JObject child in (JArray)source["children"] ?? new JArray()) Create(child, go, asset, made);
            return go;
        }

        static void SetMembers(object target, JObject source, List<GameObject> roots)
        {
            foreach (JProperty p in source.Properties())
            {
                if (p.Name == "type" || p.Name == "asset") continue;
                // Any instance field of that name is set, whether it is readonly or not
                // serialized; Unity's serializer fills only serialized fields.
                FieldInfo field = AnyField(target.GetType(), p.Name);
                if (field != null)
                {
                    field.SetValue(target, Convert(p.Value, field.FieldType, roots));
                    continue;
                }
                // A property is set when no field has the name; Unity's serializer never sets
                // properties.
                PropertyInfo property = target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new InvalidOperationException($"{target.GetType().Name} has no member {p.Name}");
                property.SetValue(target, Convert(p.Value, property.PropertyType, roots));
            }
        }

        static GameObject ObjectAt(List<GameObject> roots, string path)
        {
            string[] parts = path.Split('/');
            GameObject root = roots?.FirstOrDefault(r => r.name == parts[0]) ?? throw new InvalidOperationException("no object " + path);
            Transform found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
            return found?.gameObject ?? throw new InvalidOperationException("no object " + path);
        }

        static object ComponentOf(GameObject go, Type type) =>
            type == typeof(GameObject) ? go : (object)go.GetComponent(type) ?? throw new InvalidOperationException($"{go.name} has no {type.Name}");

        static object Reference(string value, Type type, List<GameObject> roots)
        {
            int colon = value.IndexOf(':');
            string kind = colon < 0 ? "" : value.Substring(0, colon), name = value.Substring(colon + 1);
            switch (kind)
            {
                case "prefab": return ComponentOf(Prefab(name), type);
                case "asset": return Asset(name);
                case "sprite": return Placeholder<Sprite>(name);
                case "clip": return Placeholder<AudioClip>(name);
                default: return ComponentOf(ObjectAt(roots, value), type);
            }
        }

        static object Convert(JToken value, Type type, List<GameObject> roots)
        {
            if (value.Type == JTokenType.Null) return null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference((string)value, type, roots);
            if (type.IsEnum) return Enum.Parse(type, (string)value);
            if (type == typeof(Vector2) || type == typeof(Vector3))
            {
                float[] v = value.ToObject<float[]>();
                var vector = new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0);
                return type == typeof(Vector2) ? (object)(Vector2)vector : vector;
            }
            if (type == typeof(Color))
            {
                float[] v = value.ToObject<float[]>();
                return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1);
            }
            if (type == typeof(UnityEvent))
            {
                var unityEvent = new UnityEvent();
                foreach (JObject call in (JArray)value)
                {
                    GameObject target = ObjectAt(roots, (string)call["target"]);
                    string method = (string)call["method"];
                    // The call goes to the first component with a public parameterless method of
                    // that name; Unity stores the exact target object of each call.
                    Component component = target.components.FirstOrDefault(c => c.GetType().GetMethod(method, Type.EmptyTypes) != null)
                        ?? throw new InvalidOperationException($"{target.name} has no method {method}");
                    unityEvent.calls.Add(new PersistentCall { target = component, method = method });
                }
                return unityEvent;
            }
            bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            if (type.IsArray || isList)
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IEnumerable<object> items = value.Type == JTokenType.String && (string)value == "asset:*"
                    ? AssetSources().Where(a => (string)a.Value["type"] == element.Name).Select(a => (object)Asset(a.Key)).ToList()
                    : ((JArray)value).Select(item => Convert(item, element, roots)).ToList();
                IList list = type.IsArray ? Array.CreateInstance(element, items.Count()) : (IList)Activator.CreateInstance(type);
                int i = 0;
                foreach (object item in items)
                {
                    if (type.IsArray) list[i++] = item;
                    else list.Add(item);
                }
                return list;
            }
            if (IsSerializableClass(type))
            {
                object obj = NewSerialized(type);
                SetMembers(obj, (JObject)value, roots);
                return obj;
            }
            return value.ToObject(type);
        }
    }

    /// <summary>Instantiate's copy: the whole hierarchy with its components and serialized fields;
    /// references inside the original point at the copy's counterparts, others stay.</summary>
    static class Cloner
    {
        internal static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject copy = CreateCopies(source, null, map, pairs);
            foreach (var (from, to) in pairs)
                foreach (FieldInfo f in Layout.SerializedFields(from.GetType()))
                    f.SetValue(to, CloneValue(f.GetValue(from), map));
            return copy;
        }

        static GameObject CreateCopies(GameObject source, GameObject parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform) { active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            pairs.Add((source.transform, copy.transform));
            if (parent != null)
            {
                copy.transform.parentTransform = parent.transform;
                parent.transform.children.Add(copy.transform);
            }
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[c] = clone;
                pairs.Add((c, clone));
            }
            foreach (Transform child in source.transform.children) CreateCopies(child.gameObject, copy, map, pairs);
            return copy;
        }

        static object CloneValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                    return copy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list) listCopy.Add(CloneValue(item, map));
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsValueType) return value;
            object obj = Activator.CreateInstance(type, true);
            foreach (FieldInfo f in Layout.SerializedFields(type)) f.SetValue(obj, CloneValue(f.GetValue(value), map));
            return obj;
        }
    }
}
