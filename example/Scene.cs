// The game's main scene, built in code as the Unity scene would hold it: the objects, their
// components and the values an editor would have serialized. Art is blank: textures, materials and
// sounds are empty placeholders. The menu's part is in SceneMenu.cs, the board's in SceneGame.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class Scene
{
    /// Every animation clip that the scripts play by name; each object of the scene holds them all.
    public static readonly string[] Clips =
    {
        "1flip", "2flip", "CancelNewGame", "GameOver_goals_in", "GameOver_in", "GameOver_totals_in", "Highscore_in",
        "MoreGames_in", "MoreGames_out", "Options_in", "Store_in", "Store_out", "StoryModeButtonsBottom",
        "SubMenuButtons2_GameOver_in", "SubMenuButtons2_GameOver_out", "SubMenuButtons2_in", "SubMenuButtonsOptions_in",
        "SubMenu_in", "SubMenu_out", "annie_menu_in", "annie_menu_out", "mapscreen_in", "opensign_in", "opensign_out",
        "popup_hide", "popup_show", "requirements_in", "requirements_ingame_idle", "requirements_ingame_1Star",
        "requirements_ingame_2Stars", "requirements_ingame_3Stars", "requirements_loop", "sign_menu_in",
        "sign_menu_out", "storyscreen_in", "storyscreen_out", "tut_arrow_customer_left", "tut_arrow_customer_right",
        "tut_arrow_dragonfire", "tut_arrow_hearts", "main_menu_buttons_in", "main_menu_buttons_in_cont",
        "main_menu_buttons_out", "main_menu_buttons_out_cont", "idle"
    };

    public const float ClipLength = 0.5f;

    public Camera camera;
    public GameObject sceneRoot;
    public GameObject menuObject;
    public MainMenuManager menu;
    public Match3 match3;
    public PrefHelper prefHelper;

    List<GameObject> m_objects = new List<GameObject>();

    /// A fresh scene: the old one is destroyed, this one is built and loaded (Awake, OnEnable).
    public static Scene Build()
    {
        Engine.Reset();
        Scene scene = new Scene();
        scene.BuildCore();
        scene.BuildGame();
        // Added after the board's scripts, so that they start before the menu hides the board.
        scene.menu = scene.Add<MainMenuManager>(scene.menuObject);
        scene.BuildMenu();
        scene.FillAll();
        scene.helpDialog.ListeningObject = null;    // left empty: no script listens to the help pages
        Engine.LoadScene();
        return scene;
    }

    void BuildCore()
    {
        sceneRoot = Obj("SceneRoot", null);
        GameObject cam = Obj("Camera", sceneRoot);
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        camera = Add<Camera>(cam);
        camera.orthographicSize = 400f;
        prefHelper = Add<PrefHelper>(Obj("PrefHelper", sceneRoot));
        menuObject = Obj("MainMenuManager", sceneRoot);
        match3 = Add<Match3>(Obj("Match3", sceneRoot));
    }

    /// A GameObject under parent, with an Animation that holds the scene's clips, and the components.
    public GameObject Obj(string name, GameObject parent, params Type[] components)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
        }
        Animation anim = go.AddComponent<Animation>();
        foreach (string clip in Clips)
            anim.AddClip(new AnimationClip { name = clip, length = ClipLength }, clip);
        foreach (Type t in components)
            go.AddComponent(t);
        m_objects.Add(go);
        return go;
    }

    public const float OffScreen = 2000f;

    /// The object's clips slide it into view (where it stands now) and out of view again.
    public static void Slides(GameObject go, string inClip, string outClip)
    {
        go.animation.GetClip(inClip).localPosition = go.transform.localPosition;
        go.animation.GetClip(outClip).localPosition = go.transform.localPosition + new Vector3(0, OffScreen, 0);
    }

    public T Add<T>(GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    /// A button as NGUI's camera taps it: a collider and a UIButtonMessage to the target's function.
    public GameObject Button(string name, GameObject parent, GameObject target, string function, string key = null)
    {
        GameObject go = Obj(name, parent);
        Add<BoxCollider>(go);
        UIButtonMessage message = Add<UIButtonMessage>(go);
        message.target = target;
        message.functionName = function;
        if (key != null)
            Label(name + "Label", go, "", key);
        return go;
    }

    public UILabel Label(string name, GameObject parent, string text, string key = null)
    {
        UILabel label = Add<UILabel>(Obj(name, parent));
        label.text = text;
        label.key = key ?? "";
        return label;
    }

    public static AudioClip Sound(string name)
    {
        return new AudioClip { name = name, length = 0.5f };
    }

    public static Texture2D Blank(string name)
    {
        return new Texture2D(64, 64) { name = name };
    }

    /// What the editor serializes for a field left unset: empty strings and arrays, new plain objects,
    /// and for references to the engine's and NGUI's parts a child object that holds one (blank art).
    void FillAll()
    {
        for (int i = 0; i < m_objects.Count; i++)
        {
            foreach (Component c in m_objects[i].GetComponents<MonoBehaviour>())
                Fill(c);
        }
    }

    void Fill(object target)
    {
        GameObject owner = (target as Component)?.gameObject;
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            object value = f.GetValue(target);
            Type t = f.FieldType;
            if (f.IsInitOnly || (value is Object o ? (bool)o : value != null))
                continue;
            if (f.DeclaringType.Assembly == typeof(Object).Assembly && t != typeof(string) && !t.IsArray)
                continue;
            if (t == typeof(string))
                f.SetValue(target, "");
            else if (t.IsArray)
                f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
            else if (t == typeof(Camera))
                f.SetValue(target, camera);
            else if (t == typeof(AudioClip))
                f.SetValue(target, Sound(f.Name));
            else if (typeof(Texture).IsAssignableFrom(t))
                f.SetValue(target, Blank(f.Name));
            else if (t == typeof(Material))
                f.SetValue(target, new Material { name = f.Name });
            else if (owner != null && t == typeof(GameObject))
                f.SetValue(target, Obj(f.Name, owner));
            else if (owner != null && t == typeof(Transform))
                f.SetValue(target, Obj(f.Name, owner).transform);
            else if (owner != null && typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(UILabel).Assembly && !t.IsAbstract)
                f.SetValue(target, Obj(f.Name, owner, t).GetComponent(t));
            else if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && t.IsSerializable && !t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object plain = Activator.CreateInstance(t);
                f.SetValue(target, plain);
                Fill(plain);
            }
        }
    }
}
