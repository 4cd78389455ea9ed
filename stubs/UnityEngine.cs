// Stand-in for the Unity engine (UnityEngine): the members the plugin and the other stand-ins call.
// There is no renderer or player loop; objects, hierarchies, Awake, Instantiate and the stand-in
// bundle file format (see README) do their real work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// No == operator is defined here, so an object equals null only for a null reference, unlike
/// Unity, where a destroyed object also compares equal to null.
/// </summary>
public class Object
{
    public virtual string name { get; set; } = string.Empty;

    internal Object Copy() => (Object)MemberwiseClone();

    public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

    public static T Instantiate<T>(T original, Transform? parent) where T : Object
    {
        var source = original switch
        {
            GameObject gameObject => gameObject,
            Component component => component.gameObject,
            _ => null,
        };
        if (source == null)
        {
            var copy = (T)original.Copy();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        var clone = GameObject.CloneTree(source, parent);
        clone.name = source.name + "(Clone)";
        foreach (var behaviour in clone.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.gameObject.activeInHierarchy))
        {
            behaviour.RunAwake();
        }

        return original is Component found
            ? (T)(Object)clone.GetComponentsInChildren<Component>(true).First(c => c.CloneOf == found)
            : (T)(Object)clone;
    }
}

public sealed class GameObject : Object
{
    private readonly List<Component> _components = new();

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        Attach(transform);
        foreach (var type in components.Where(t => t != typeof(RectTransform)))
        {
            AddComponent(type);
        }
    }

    public Transform transform { get; private set; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only the flag changes, so a behaviour added while its object was inactive never gets Awake,
    /// unlike Unity, which calls Awake when the object first becomes active.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type)!;
        Attach(component);
        if (component is MonoBehaviour behaviour && activeInHierarchy)
        {
            behaviour.RunAwake();
        }

        return component;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public T? GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault();

    internal IEnumerable<T> GetComponentsInChildren<T>(bool includeInactive) where T : class
    {
        if (!includeInactive && !activeInHierarchy)
        {
            return Enumerable.Empty<T>();
        }

        return _components.OfType<T>()
            .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)));
    }

    private void Attach(Component component)
    {
        component.gameObject = this;
        _components.Add(component);
    }

    /// <summary>Copies the object, its components' fields and its children, under the given parent.</summary>
    internal static GameObject CloneTree(GameObject source, Transform? parent)
    {
        var clone = new GameObject(source.name) { activeSelf = source.activeSelf };
        clone._components.Clear();
        foreach (var component in source._components)
        {
            var copy = (Component)component.Copy();
            copy.CloneOf = component;
            clone.Attach(copy);
            if (copy is Transform transform)
            {
                clone.transform = transform;
                transform.children = new List<Transform>();
            }
        }

        clone.transform.SetParent(parent);
        foreach (var child in source.transform.children)
        {
            CloneTree(child.gameObject, clone.transform);
        }

        return clone;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;
    internal Component? CloneOf { get; set; }

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T? GetComponent<T>() where T : class => gameObject.GetComponent<T>();

    public T? GetComponentInChildren<T>(bool includeInactive = false) where T : class =>
        gameObject.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
}

public class Behaviour : Component
{
}

public class MonoBehaviour : Behaviour
{
    internal void RunAwake() =>
        GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
            ?.Invoke(this, null);
}

public class Transform : Component
{
    internal List<Transform> children = new();

    public Transform? parent { get; private set; }
    public Vector3 localScale { get; set; } = new(1f, 1f, 1f);
    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform? newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    public Transform? Find(string path)
    {
        var found = this;
        foreach (var part in path.Split('/'))
        {
            found = found.children.FirstOrDefault(c => c.name == part);
            if (found == null)
            {
                return null;
            }
        }

        return found;
    }
}

public sealed class RectTransform : Transform
{
    public Vector2 sizeDelta { get; set; }
    public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
}

public readonly struct Vector2
{
    public readonly float x;
    public readonly float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }
}

public readonly struct Vector3
{
    public readonly float x;
    public readonly float y;
    public readonly float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 operator *(Vector3 v, float d) => new(v.x * d, v.y * d, v.z * d);
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);

    public static float Max(float a, float b) => Math.Max(a, b);

    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);

    public static bool Approximately(float a, float b) =>
        Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
}

public sealed class AnimationClip : Object
{
}

public enum AudioDataLoadState
{
    Unloaded,
    Loading,
    Loaded,
    Failed,
}

public sealed class AudioClip : Object
{
    public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Unloaded;

    /// <summary>
    /// Loading here finishes at once and always succeeds, unlike Unity, where a clip set to load in
    /// the background stays in Loading for a time.
    /// </summary>
    public bool LoadAudioData()
    {
        loadState = AudioDataLoadState.Loaded;
        return true;
    }
}

/// <summary>
/// Reads the stand-in bundle file: the line "UnityFS", then one lower-case asset path a line. An
/// asset is made on its first load, named after its file, and its type follows its extension.
/// </summary>
public sealed class AssetBundle : Object
{
    private readonly string[] _assetNames;
    private readonly Dictionary<string, Object> _loaded = new();
    private bool _unloaded;

    private AssetBundle(string[] assetNames) => _assetNames = assetNames;

    public static AssetBundle? LoadFromFile(string path)
    {
        var lines = File.ReadAllLines(path);
        return lines.Length > 0 && lines[0] == "UnityFS"
            ? new AssetBundle(lines.Skip(1).Where(l => l.Length > 0).ToArray()) { name = Path.GetFileName(path) }
            : null;
    }

    public string[] GetAllAssetNames() => (string[])_assetNames.Clone();

    public T? LoadAsset<T>(string name) where T : Object
    {
        if (_unloaded)
        {
            return null;
        }

        // Only an exact listed path finds an asset here, unlike Unity, which also finds an asset
        // by its bare file name.
        if (!_loaded.TryGetValue(name, out var asset) && _assetNames.Contains(name))
        {
            asset = Path.GetExtension(name) switch
            {
                ".anim" => new AnimationClip(),
                ".ogg" or ".mp3" or ".wav" => new AudioClip(),
                _ => null,
            };
            if (asset != null)
            {
                asset.name = Path.GetFileNameWithoutExtension(name);
                _loaded[name] = asset;
            }
        }

        return asset as T;
    }

    public void Unload(bool unloadAllLoadedObjects) => _unloaded = true;
}
