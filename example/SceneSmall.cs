// Small scenes of their own for the little scripts the main scene (Scene.cs) does not hold, loaded as
// the phone loads a level (Scene.Load by name, from a test, the host's "load" command or
// Application.LoadLevel): a splash screen (OnClick), a page of the small scripts, the promo key pad
// (Keylock, KeylockButton) and a board that starts by itself (StartMatch3).
using UnityEngine;

public partial class Scene
{
    public const string MainScene = "WitchsWorkshop";

    public Keylock keylock;             // the key pad's scene
    public KeylockButton[] keys;        // Key1..Key9, then KeyReset

    /// The scene of that name: the main one, or a small one.
    public static Scene Load(string name)
    {
        switch (name.ToLowerInvariant())
        {
            case "splash": return BuildSmallSplash();
            case "scripts": return BuildSmallScripts();
            case "keylock": return BuildSmallKeylock();
            case "match3": return BuildSmallMatch3();
            default: return Build();
        }
    }

    /// A root and the camera, for a small scene.
    static Scene SmallScene()
    {
        Engine.Reset();
        Scene scene = new Scene();
        scene.sceneRoot = scene.Obj("SceneRoot", null);
        GameObject cam = scene.Obj("Camera", scene.sceneRoot);
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        scene.camera = scene.Add<Camera>(cam);
        scene.camera.orthographicSize = 400f;
        return scene;
    }

    Scene Loaded()
    {
        FillAll();
        Engine.LoadScene();
        return this;
    }

    /// The splash screen: a tap anywhere loads the main scene.
    public static Scene BuildSmallSplash()
    {
        Scene scene = SmallScene();
        GameObject splash = scene.Obj("Splash", scene.sceneRoot);
        scene.Label("SplashText", splash, "Witch's Workshop: tap to start");
        scene.Add<OnClick>(splash).levelName = MainScene;
        return scene.Loaded();
    }

    /// A page of the small scripts: buttons that show and hide a panel (EnableOnClick), one pressed
    /// by itself after a delay (ExecuteDelayed), a sign that swings when tapped (TapSign), a turned
    /// picture (RotatableGUITexture), the on-screen keyboard's test (TestKeyboardInput), an object
    /// that plays its animation after 120 frames (TestAnimation), a sound allowed twice at a time
    /// (M3AudioClip), a sprite sheet (M3AnimTexture) and a banner with no Tapjoy (TapjoyBannerHelper).
    public static Scene BuildSmallScripts()
    {
        Scene scene = SmallScene();
        GameObject root = scene.sceneRoot;

        GameObject panel = scene.Obj("Panel", root);
        scene.Label("PanelText", panel, "The panel is shown");
        GameObject show = scene.Obj("ShowPanelButton", root);
        scene.Add<BoxCollider>(show);
        EnableOnClick enable = scene.Add<EnableOnClick>(show);
        enable.target = panel;
        enable.Enable = true;
        scene.Label("ShowPanelButtonLabel", show, "Show");
        GameObject hide = scene.Obj("HidePanelButton", panel);
        scene.Add<BoxCollider>(hide);
        scene.Add<EnableOnClick>(hide).target = panel;
        scene.Label("HidePanelButtonLabel", hide, "Hide");
        GameObject close = scene.Obj("CloseButton", root);
        scene.Add<BoxCollider>(close);
        scene.Add<EnableOnClick>(close).target = close;   // it hides itself
        scene.Label("CloseButtonLabel", close, "Close");
        panel.SetActiveRecursively(false);
        // two seconds in, the Show button is pressed by itself
        ExecuteDelayed delayed = scene.Add<ExecuteDelayed>(scene.Obj("DelayedShow", root));
        delayed.target = show;
        delayed.functionName = "OnClick";
        delayed.delay = 2f;

        // tapping the sign sends OnTouchSign; its swing animation sends EnableKinematic
        GameObject sign = scene.Obj("Sign", root);
        scene.Add<BoxCollider>(sign);
        scene.Add<Rigidbody>(sign);
        scene.Add<TapSign>(sign);
        UIButtonMessage touch = scene.Add<UIButtonMessage>(sign);
        touch.target = sign;
        touch.functionName = "OnTouchSign";

        // a GUI picture: its position is in screen fractions
        GameObject turned = scene.Obj("TurnedPicture", root);
        turned.transform.position = new Vector3(0.5f, 0.25f, 0f);
        RotatableGUITexture picture = scene.Add<RotatableGUITexture>(turned);
        picture.texture = Blank("compass");
        picture.angle = 30f;

        GameObject keyboard = scene.Button("KeyboardButton", root, null, "ShowKeyboard");
        scene.Add<TestKeyboardInput>(keyboard);

        scene.Add<TestAnimation>(scene.Obj("AnimatedObject", root));

        GameObject sound = scene.Obj("LimitedSound", root);
        scene.Add<AudioSource>(sound);
        M3AudioClip limited = scene.Add<M3AudioClip>(sound);
        limited.clip = Sound("chime");
        limited.playLimit = 2;

        GameObject sheet = scene.Obj("SpriteSheet", root);
        scene.Add<Renderer>(sheet);
        M3AnimTexture anim = scene.Add<M3AnimTexture>(sheet);
        anim.rows = 2;
        anim.cols = 4;
        anim.numFrames = 6;
        anim.framesPerSecond = 10f;
        anim.stopAtEnd = true;

        scene.Add<TapjoyBannerHelper>(scene.Obj("TapjoyBanner", root));
        return scene.Loaded();
    }

    /// The promo key pad: nine keys and a reset key; it asks the promo server for the code.
    public static Scene BuildSmallKeylock()
    {
        Scene scene = SmallScene();
        GameObject pad = scene.Obj("Keylock", scene.sceneRoot);
        scene.keylock = scene.Add<Keylock>(pad);
        scene.keylock.levelToLoad = MainScene;
        scene.keys = new KeylockButton[10];
        for (int i = 0; i < 10; i++)
        {
            string name = i < 9 ? "Key" + (i + 1) : "KeyReset";
            GameObject key = scene.Obj(name, pad);
            key.transform.localPosition = new Vector3(-100f + 100f * (i % 3), 150f - 100f * (i / 3), 0f);
            key.transform.localScale = new Vector3(80f, 80f, 1f);
            scene.Add<BoxCollider>(key);
            KeylockButton button = scene.Add<KeylockButton>(key);
            button.rootTarget = pad;
            button.keyToSend = i < 9 ? i + 1 : -1;
            scene.keys[i] = button;
        }
        return scene.Loaded();
    }

    /// The board on its own, started by StartMatch3 a second after the scene loads (no menu).
    public static Scene BuildSmallMatch3()
    {
        Scene scene = SmallScene();
        scene.prefHelper = scene.Add<PrefHelper>(scene.Obj("PrefHelper", scene.sceneRoot));
        scene.match3 = scene.Add<Match3>(scene.Obj("Match3", scene.sceneRoot));
        scene.BuildGame();
        scene.BuildQuestRewards();
        StartMatch3 start = scene.Add<StartMatch3>(scene.Obj("StartMatch3", scene.sceneRoot));
        start.match3 = scene.match3;
        start.delay = 1f;
        return scene.Loaded();
    }
}
