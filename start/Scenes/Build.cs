// The start: helpers the scene builders use to make objects and set their serialized fields, as the editor's scenes and prefabs did.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds scene and prefab objects in code and fills in their serialized fields the way loading a
/// scene would. Set and Get reach fields by name, private ones included, searching up the base
/// classes. Fill walks serialized fields and gives null strings, one-dimensional arrays, lists and
/// serializable classes empty values, recursing into nested classes. Root, Child and Prefab make
/// GameObjects, and Add wraps AddComponent so each component it adds passes through Fill. Roots
/// start inactive and need Activate once their fields are set. The remaining helpers make
/// placeholder clips, atlases, audio cues and menu data.
/// </summary>
public static class Build
{
    /// <summary>
    /// Instance fields of any visibility. Callers add DeclaredOnly so each type in the chain is
    /// searched on its own.
    /// </summary>
    const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // Sets a field (private ones too) by name, looking through the base classes.
    public static void Set(object obj, string field, object value)
    {
        // The search walks base classes because GetField does not return private fields declared
        // in a base class.
        FieldInfo info = FindField(obj.GetType(), field);
        if (info == null)
        {
            // A misspelled field name fails here rather than leaving the field unset without
            // notice.
            throw new MissingFieldException(obj.GetType().Name, field);
        }
        info.SetValue(obj, value);
    }

    public static T Get<T>(object obj, string field)
    {
        FieldInfo info = FindField(obj.GetType(), field);
        if (info == null)
        {
            throw new MissingFieldException(obj.GetType().Name, field);
        }
        // The boxed value is cast to T, so a T that does not match the field's type throws
        // InvalidCastException.
        return (T)info.GetValue(obj);
    }

    static FieldInfo FindField(Type type, string field)
    {
        // The first match from the most derived type wins, so a field hidden by a same-named field
        // in a subclass resolves to the subclass's field.
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo info = t.GetField(field, FIELDS | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                return info;
            }
        }
        return null;
    }

    // What deserializing a scene gives: no serialized string, array, list or serializable class is null.
    public static T Fill<T>(T obj)
    {
        Fill(obj, 0);
        return obj;
    }

    static void Fill(object obj, int depth)
    {
        // The depth cap stops a serializable class that holds its own type from recursing forever.
        // For a self-referencing class, MakeDefault at depth 7 calls Fill at depth 8, which
        // returns at once, so that innermost object keeps null fields.
        if (obj == null || depth > 7)
        {
            return;
        }
        // The walk stops before MonoBehaviour and object, so only the script's own fields and
        // those of its script base classes are visited.
        for (Type t = obj.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo info in t.GetFields(FIELDS | BindingFlags.DeclaredOnly))
            {
                if (!IsSerialized(info))
                {
                    continue;
                }
                object value = info.GetValue(obj);
                if (value == null)
                {
                    // MakeDefault returns null for types it does not handle, such as abstract
                    // classes or UnityEngine.Object references, and such fields stay null.
                    value = MakeDefault(info.FieldType, depth);
                    if (value != null)
                    {
                        info.SetValue(obj, value);
                    }
                }
                else if (IsSerializableClass(info.FieldType))
                {
                    // An existing value is filled in place, so nulls nested inside a value the
                    // constructor set also get defaults.
                    Fill(value, depth + 1);
                }
                else if (value is IList list && !(value is Array && ((Array)value).Rank != 1))
                {
                    // Multi-dimensional arrays were excluded by the condition above. ElementType
                    // is null for any IList other than an array or List<T>, so such lists break
                    // out at their first element.
                    Type element = ElementType(info.FieldType);
                    for (int i = 0; i < list.Count; ++i)
                    {
                        if (element == null)
                        {
                            break;
                        }
                        // Null entries are replaced only for string or serializable-class
                        // elements. Null entries of other element types stay null.
                        if (list[i] == null && (IsSerializableClass(element) || element == typeof(string)))
                        {
                            // The same depth is passed on because MakeDefault adds one when it
                            // builds a class.
                            list[i] = MakeDefault(element, depth);
                        }
                        else if (IsSerializableClass(element))
                        {
                            Fill(list[i], depth + 1);
                        }
                    }
                }
            }
        }
    }

    static bool IsSerialized(FieldInfo info)
    {
        // Static, readonly, const and [NonSerialized] fields are skipped whatever their
        // visibility.
        if (info.IsStatic || info.IsInitOnly || info.IsLiteral || info.IsNotSerialized)
        {
            return false;
        }
        // Otherwise a field counts only if it is public or carries [SerializeField].
        return info.IsPublic || info.GetCustomAttribute<SerializeField>() != null;
    }

    static bool IsSerializableClass(Type type)
    {
        // Requires a concrete class that is not a string, engine object or delegate and is marked
        // [Serializable] (AnimationCurve is let in by name). It must also have a parameterless
        // constructor of any visibility, which MakeDefault's Activator.CreateInstance(type, true)
        // needs.
        return type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(UnityEngine.Object).IsAssignableFrom(type)
            && !typeof(Delegate).IsAssignableFrom(type) && (type.IsSerializable || type == typeof(AnimationCurve))
            && type.GetConstructor(FIELDS, null, Type.EmptyTypes, null) != null;
    }

    static Type ElementType(Type type)
    {
        if (type.IsArray)
        {
            return type.GetElementType();
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            return type.GetGenericArguments()[0];
        }
        return null;
    }

    static object MakeDefault(Type type, int depth)
    {
        if (type == typeof(string))
        {
            return string.Empty;
        }
        // Only rank-1 arrays get an empty default, created with length 0.
        if (type.IsArray && type.GetArrayRank() == 1)
        {
            return Array.CreateInstance(type.GetElementType(), 0);
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            return Activator.CreateInstance(type);
        }
        if (IsSerializableClass(type))
        {
            // Passing true lets a non-public parameterless constructor be used, matching the
            // lookup in IsSerializableClass.
            object value = Activator.CreateInstance(type, true);
            Fill(value, depth + 1);
            return value;
        }
        return null;
    }

    // An asset: never awakened; Instantiate gives live copies.
    public static GameObject Prefab(string name)
    {
        return Engine.CreatePrefab(name);
    }

    // A scene root, inactive until the builder has set it up (Activate), so Awake sees the fields set.
    public static GameObject Root(string name, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    // The menu scenes' camera (MenuCamera) from z -100, a root like the others.
    public static GameObject CameraMenu()
    {
        GameObject camera = Root("CameraMenu");
        camera.tag = "MainCamera";
        // This overrides the position Root set. The camera stays inactive like any root until
        // Activate.
        camera.transform.position = new Vector3(0, 0, -100);
        camera.AddComponent<Camera>().orthographicSize = 90;
        Add<MenuCamera>(camera);
        return camera;
    }

    public static GameObject Child(GameObject parent, string name, float x = 0, float y = 0, bool active = true)
    {
        GameObject go = new GameObject(name);
        // The parent is set before localPosition, so x and y are relative to the parent. An active
        // child under an inactive root still waits for the root's activation.
        go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, 0);
        if (!active)
        {
            go.SetActive(false);
        }
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        // The component is returned after Fill, so its serialized lists and strings are already
        // non-null for the caller to use.
        return Fill(go.AddComponent<T>());
    }

    public static Component Add(GameObject go, Type type)
    {
        return Fill(go.AddComponent(type));
    }

    // A text as TextMesh draws it: the mesh and its renderer.
    public static TextMesh Text(GameObject go, string text)
    {
        // A renderer or text mesh already on go is reused rather than a second one added.
        MeshRenderer renderer = go.GetComponent<MeshRenderer>() ?? go.AddComponent<MeshRenderer>();
        // The material list is replaced by one new blank material.
        renderer.materials = new Material[] { new Material() };
        TextMesh mesh = go.GetComponent<TextMesh>() ?? go.AddComponent<TextMesh>();
        mesh.text = text;
        mesh.font = new Font();
        mesh.fontSize = 8;
        return mesh;
    }

    public static GUIText GuiText(GameObject go, string text)
    {
        // The GUIText is added on top of the TextMesh and renderer that Text set up.
        Text(go, text);
        return Add<GUIText>(go);
    }

    public static exSprite Sprite(GameObject go)
    {
        // The filter and renderer are made first so the sprite finds them when added.
        Mesh(go);
        return Add<exSprite>(go);
    }

    // A prefab on a layer, drawn as a sprite whose clip plays from the start (an effect, a shot).
    public static GameObject Animated(string name, int layer, exSpriteAnimClip clip)
    {
        GameObject go = Prefab(name);
        go.layer = layer;
        Sprite(go);
        exSpriteAnimation anim = Add<exSpriteAnimation>(go);
        anim.defaultAnimation = clip;
        anim.playAutomatically = true;
        return go;
    }

    public static exSpriteFont SpriteFont(GameObject go, string text)
    {
        Mesh(go);
        exSpriteFont font = Add<exSpriteFont>(go);
        font.text = text;
        return font;
    }

    // The mesh an ex2D sprite draws into, once.
    static void Mesh(GameObject go)
    {
        if (go.GetComponent<MeshFilter>() == null)
        {
            go.AddComponent<MeshFilter>();
        }
        if (go.GetComponent<MeshRenderer>() == null)
        {
            go.AddComponent<MeshRenderer>().materials = new Material[] { new Material() };
        }
    }

    // An animation event calling AnimAttack(0) at time into the clip: the attack's damage effect 0 starts there.
    public static void AnimAttack(exSpriteAnimClip clip, float time)
    {
        // The event is appended to eventInfos, so several calls on one clip add several events in
        // call order.
        exSpriteAnimClip.EventInfo hit = new exSpriteAnimClip.EventInfo();
        hit.time = time;
        hit.methodName = "AnimAttack";
        hit.paramType = exSpriteAnimClip.EventInfo.ParamType.Int;
        clip.eventInfos.Add(hit);
    }

    // Blank placeholders for art.
    public static exSpriteAnimClip Clip(string name, int frames = 1, float frameLength = 0.1f)
    {
        // Each frame points at element 0 of a one-element 16x16 atlas, so the frames add up to
        // frames × frameLength of time, for example 3 × 0.1 = 0.3 s.
        exSpriteAnimClip clip = ScriptableObject.CreateInstance<exSpriteAnimClip>();
        clip.name = name;
        exAtlas atlas = ScriptableObject.CreateInstance<exAtlas>();
        atlas.name = name + "Atlas";
        exAtlas.Element element = new exAtlas.Element();
        element.name = name;
        element.trimRect = new Rect(0, 0, 16, 16);
        atlas.elements = new exAtlas.Element[] { element };
        for (int i = 0; i < frames; ++i)
        {
            // Each frame is filled so its other serialized fields are not null.
            exSpriteAnimClip.FrameInfo frame = Fill(new exSpriteAnimClip.FrameInfo());
            frame.atlas = atlas;
            frame.index = 0;
            frame.length = frameLength;
            clip.frameInfos.Add(frame);
        }
        return clip;
    }

    public static AnimationClip AnimClip(string name, float length = 0.25f)
    {
        AnimationClip clip = new AnimationClip();
        clip.name = name;
        clip.length = length;
        return clip;
    }

    // A sound or music cue with one clip of the given length.
    public static AudioCue Cue(string name, AudioCue.eAudioType type, float length)
    {
        AudioCue cue = Fill(ScriptableObject.CreateInstance<AudioCue>());
        cue.name = name;
        cue.m_type = type;
        AudioClip clip = new AudioClip();
        clip.name = name;
        clip.length = length;
        cue.m_clips = new AudioClip[] { clip };
        return cue;
    }

    // A menu entry prefab: a text (TextMesh and GUIText) with the item script.
    public static MenuTextMenuItem ItemPrefab(string name, Type itemType = null)
    {
        GameObject go = Prefab(name);
        GuiText(go, string.Empty);
        // A given itemType must derive from MenuTextMenuItem, or the cast throws
        // InvalidCastException.
        return (MenuTextMenuItem)Add(go, itemType ?? typeof(MenuTextMenuItem));
    }

    // A text menu on go whose entries send their messages to owner.
    public static MenuTextMenu Menu(GameObject go, GameObject owner, MenuTextMenuItem itemPrefab, float spacing, params MenuTextMenuItemData[] items)
    {
        MenuTextMenu menu = Add<MenuTextMenu>(go);
        // These private fields are set by name, and a name that does not exist on MenuTextMenu
        // throws MissingFieldException.
        Set(menu, "m_owner", owner);
        Set(menu, "m_prefabMenuItemDefault", itemPrefab);
        Set(menu, "m_itemSpacing", spacing);
        // Add ran Fill on the menu, which gives a null serialized list an empty one, so AddRange
        // has a list to append to.
        menu.m_itemsData.AddRange(items);
        return menu;
    }

    public static void Activate(GameObject go)
    {
        // Activating the root runs Awake on its inactive components, now that their fields are
        // set.
        go.SetActive(true);
    }

    // Menu states in the order given; each can be shaped after creation.
    public static MenuState State(MenuStateMachine machine, string name)
    {
        // The state is filled before use so its serialized lists exist for actions added later.
        // States are appended in call order.
        MenuState state = Fill(new MenuState());
        state.m_name = name;
        machine.m_states.Add(state);
        return state;
    }

    public static MenuStateAction Action(GameObject obj, bool enable, string setState = "")
    {
        MenuStateAction action = Fill(new MenuStateAction());
        action.m_object = obj;
        action.m_enableObject = enable;
        action.m_setState = setState;
        return action;
    }

    public static MenuTextMenuItemData Item(string text, string message, bool enabled = true)
    {
        MenuTextMenuItemData data = Fill(new MenuTextMenuItemData());
        data.m_text = text;
        data.m_message = message;
        data.m_enabled = enabled;
        // Visibility is set to true whatever the arguments; only enabled follows the caller.
        data.m_visible = true;
        return data;
    }
}
