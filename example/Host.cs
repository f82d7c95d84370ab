// The host's part of Unity: it runs the player loop at a fixed frame time and turns a player's typed
// commands into what the engine would deliver (taps on buttons, drags on the board, keys, the
// on-screen keyboard), and prints what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public class Host
{
    public const string Help =
        "commands:\n" +
        "  press NAME          tap the active button (or object) named NAME\n" +
        "  swap ROW COL DIR    drag a board cell to its neighbour: up, down, left or right\n" +
        "  tap ROW COL         tap a board cell (special tiles)\n" +
        "  pet ROW COL         drag the pet onto a board cell\n" +
        "  heart               drag the full heart meter up\n" +
        "  deliver N           drag customer N's finished order up (N = 1..3)\n" +
        "  stir                drag in circles on a locked board\n" +
        "  shake               shake the phone\n" +
        "  type TEXT           type TEXT on the on-screen keyboard and press Done\n" +
        "  key escape          press the phone's back key\n" +
        "  slide NAME VALUE    move the slider NAME to VALUE (0..1)\n" +
        "  click               tap the screen anywhere (a splash screen)\n" +
        "  load NAME           load a scene: main, splash, scripts, keylock or match3\n" +
        "  wait SECONDS        let the game run\n" +
        "  show                print the screen\n" +
        "  quit";

    public Scene scene;
    public float frameTime = 1f / 30f;

    public Host(Scene scene)
    {
        this.scene = scene;
    }

    public void Wait(float seconds)
    {
        Engine.Run(seconds, frameTime);
    }

    /// Runs one command line; returns what it prints.
    public string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        string[] args = words.Length > 1 ? words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
        switch (words[0].ToLowerInvariant())
        {
            case "press": Press(words[1]); break;
            case "swap": return Dragged(Swap(Int(args[0]), Int(args[1]), args[2]));
            case "tap": return Dragged(TapCell(Int(args[0]), Int(args[1])));
            case "pet": return Dragged(DragPet(Int(args[0]), Int(args[1])));
            case "heart": return Dragged(DragHeartMeter());
            case "deliver": return Dragged(Deliver(Int(args[0])));
            case "stir": return Dragged(Stir());
            case "shake": Shake(); break;
            case "type": Type(words.Length > 1 ? words[1] : ""); break;
            case "key": PressKey(args[0]); break;
            case "slide": Slide(args[0], float.Parse(args[1], CultureInfo.InvariantCulture)); break;
            case "click": Input.PressMouse(); Wait(frameTime * 2); break;
            case "load": Load(args[0]); break;
            case "wait": Wait(float.Parse(args[0], CultureInfo.InvariantCulture)); break;
            case "show": return Show();
            case "help": return Help;
            default: return "unknown command: " + words[0] + "\n" + Help;
        }
        return "";
    }

    static string Dragged(bool pressed)
    {
        return pressed ? "" : "nothing there to drag\n";
    }

    static int Int(string s)
    {
        return int.Parse(s, CultureInfo.InvariantCulture);
    }

    /// Taps the active object named (or at the path) NAME, as NGUI's camera does: OnPress(true),
    /// OnPress(false), then OnClick.
    public void Press(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null)
            throw new ArgumentException("no active object named " + name);
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        if (go.active)
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        Wait(frameTime);
    }

    /// Loads the scene of that name (see Scene.Load), as Application.LoadLevel asks, and lets it start.
    public void Load(string name)
    {
        scene = Scene.Load(name);
        Wait(2f);
    }

    public void Slide(string name, float value)
    {
        GameObject go = GameObject.Find(name);
        if (go == null || go.GetComponent<UISlider>() == null)
            throw new ArgumentException("no active slider named " + name);
        go.GetComponent<UISlider>().sliderValue = value;
        Wait(frameTime);
    }

    public void Type(string text)
    {
        if (TouchScreenKeyboard.Current == null || !TouchScreenKeyboard.Current.active)
            throw new InvalidOperationException("the on-screen keyboard is not open");
        TouchScreenKeyboard.Current.Finish(text);
        Wait(frameTime * 2);
    }

    public void PressKey(string key)
    {
        Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), key, true));
        Wait(frameTime * 2);
    }

    Vector3 Screen(Vector3 world)
    {
        return scene.camera.WorldToScreenPoint(world);
    }

    /// The mouse pressed at a point, as Unity's mouse events reach it: OnMouseDown goes only to the
    /// enabled collider that the camera's ray hits there. Returns that object, or null when none is hit.
    GameObject MouseDown(Vector3 at)
    {
        Input.mousePosition = Screen(at);
        RaycastHit hit;
        if (!Physics.Raycast(scene.camera.ScreenPointToRay(Input.mousePosition), out hit))
            return null;
        GameObject target = hit.collider.gameObject;
        target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
        return target;
    }

    /// A drag with the mouse: down at from (see MouseDown), a few moves, up at to. False when
    /// nothing there took the press.
    public bool Drag(Vector3 from, Vector3 to, int steps = 6)
    {
        GameObject target = MouseDown(from);
        if (target == null)
            return false;
        Wait(frameTime);
        for (int i = 1; i <= steps; i++)
        {
            Input.mousePosition = Screen(Vector3.Lerp(from, to, (float)i / steps));
            Wait(frameTime);
        }
        target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
        Wait(frameTime);
        return true;
    }

    public Vector3 Cell(int row, int col)
    {
        GridSpace space = scene.match3.GetGridSpace(row, col);
        if (space == null)
            throw new ArgumentException("no board cell " + row + " " + col);
        return space.Position;
    }

    public bool Swap(int row, int col, string direction)
    {
        int r = row, c = col;
        switch (direction.ToLowerInvariant())
        {
            case "up": r--; break;
            case "down": r++; break;
            case "left": c--; break;
            case "right": c++; break;
            default: throw new ArgumentException("direction is up, down, left or right");
        }
        return Drag(Cell(row, col), Cell(r, c));
    }

    public bool TapCell(int row, int col)
    {
        return Drag(Cell(row, col), Cell(row, col), 1);
    }

    public bool DragPet(int row, int col)
    {
        M3Pet pet = scene.match3.currPet;
        return Drag(pet.transform.position, Cell(row, col));
    }

    public bool DragHeartMeter()
    {
        Vector3 meter = scene.match3.heartMeter.transform.position;
        return Drag(meter, meter + new Vector3(0, 200, 0));
    }

    public bool Deliver(int customer)
    {
        Vector3 item = scene.match3.customers[customer - 1].fullEffect.transform.position;
        return Drag(item, item + new Vector3(0, 200, 0));
    }

    /// Circles over the board's centre, as a player stirs a locked cauldron.
    public bool Stir()
    {
        Vector3 centre = (Cell(0, 0) + Cell(scene.match3.rows - 1, scene.match3.cols - 1)) / 2;
        float radius = (Cell(0, 1) - Cell(0, 0)).magnitude * 2;
        GameObject target = MouseDown(centre + new Vector3(radius, 0, 0));
        if (target == null)
            return false;
        for (int i = 1; i <= 96; i++)
        {
            float a = i * Mathf.PI / 8;
            Input.mousePosition = Screen(centre + new Vector3(Mathf.Cos(a) * radius, Mathf.Sin(a) * radius, 0));
            Wait(frameTime);
        }
        target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
        Wait(frameTime);
        return true;
    }

    /// Shakes the phone left and right, up and down for a second.
    public void Shake()
    {
        for (int i = 0; i < 30; i++)
        {
            float s = i % 2 == 0 ? 1.5f : -1.5f;
            Input.acceleration = new Vector3(s, -s, s);
            Wait(frameTime);
        }
        Input.acceleration = Vector3.zero;
        Wait(frameTime);
    }

    /// What the screen shows: the active labels, the message popup, the board and the customers, and
    /// what the stand-ins were asked.
    public string Show()
    {
        StringBuilder sb = new StringBuilder();
        foreach (UILabel label in (UILabel[])Object.FindObjectsOfType(typeof(UILabel)))
        {
            if (label.enabled && !string.IsNullOrEmpty(label.text) && OnScreen(label.transform))
                sb.Append("[").Append(label.name).Append("] ").Append(label.text.Replace("\n", " / ")).Append('\n');
        }
        if (scene.match3 != null && scene.match3.gameObject.active && scene.match3.GetGridSpace(0, 0) != null)
        {
            // the story's timer bar, as the time it stands for
            if (scene.match3.storyMode && scene.timerBar != null && scene.timerBar.activeTimer)
                sb.Append("time left: ").Append(scene.timerBar.TimeLeft.ToString("0.0", CultureInfo.InvariantCulture)).Append(" s\n");
            sb.Append("board:\n");
            for (int r = 0; r < scene.match3.rows; r++)
            {
                for (int c = 0; c < scene.match3.cols; c++)
                {
                    GridSpace space = scene.match3.GetGridSpace(r, c);
                    string tile = space.TileType != null ? space.TileType.type.ToString() : "-";
                    sb.Append(tile.PadRight(18)).Append(space.IsMarked ? "* " : "  ");
                }
                sb.Append('\n');
            }
            for (int i = 0; i < scene.match3.customers.Length; i++)
            {
                M3Customer customer = scene.match3.customers[i];
                if (!customer.gameObject.active || customer.selected == null)
                    continue;
                sb.Append("customer ").Append(i + 1).Append(": ").Append(customer.selected.type).Append(' ')
                    .Append(customer.collectedTiles).Append('/').Append(customer.tilesToCollect)
                    .Append(" patience ").Append(customer.patience.ToString("0.0", CultureInfo.InvariantCulture))
                    .Append(customer.ready ? " READY" : "").Append('\n');
            }
            // the heart meter, the pet, the hint and the locked cauldron, as the screen draws them
            M3HeartMeter meter = scene.match3.heartMeter;
            sb.Append("heart meter: ").Append(meter.numHearts).Append('/').Append(meter.numberToFill)
                .Append(meter.top.renderer.enabled ? " FULL" : "").Append('\n');
            M3Pet pet = scene.match3.currPet;
            if (pet != null)
                sb.Append("pet: ").Append(pet.type).Append(" level ").Append(pet.Level)
                    .Append(" fill ").Append(pet.Fill).Append('/').Append(pet.levelScore).Append('\n');
            foreach (GameObject hint in new[] { scene.match3.h_hint, scene.match3.v_hint, scene.match3.s_hint })
            {
                if (hint.renderer.enabled)
                    sb.Append("hint: ").Append(CellsAt(hint.transform.position)).Append('\n');
            }
            if (scene.match3.crashDisplay.renderer.enabled)
                sb.Append("cauldron locked: stir or shake\n");
        }
        Append(sb, "opened", Application.OpenedURLs);
        Append(sb, "flurry", FlurryAgent.Calls);
        Append(sb, "billing", IABAndroid.Calls);
        Append(sb, "tapjoy", TapjoyAndroid.Calls);
        Append(sb, "openfeint", OpenFeintController.Calls);
        return sb.ToString();
    }

    /// The board cells that a hint drawn at this point covers (its centre is on one cell, or between two).
    string CellsAt(Vector3 at)
    {
        Vector3 step = Cell(1, 1) - Cell(0, 0);
        float reach = 0.6f * Math.Min(Math.Abs(step.x), Math.Abs(step.y));
        List<string> cells = new List<string>();
        for (int r = 0; r < scene.match3.rows; r++)
        {
            for (int c = 0; c < scene.match3.cols; c++)
            {
                Vector3 d = Cell(r, c) - at;
                if (new Vector2(d.x, d.y).magnitude < reach)
                    cells.Add(r + " " + c);
            }
        }
        return string.Join(" and ", cells);
    }

    /// In the camera's view, and not under a panel that is switched off (NGUI draws nothing of it).
    bool OnScreen(Transform t)
    {
        Vector3 p = scene.camera.WorldToScreenPoint(t.position);
        if (p.x < 0 || p.x > UnityEngine.Screen.width || p.y < 0 || p.y > UnityEngine.Screen.height)
            return false;
        for (; t != null; t = t.parent)
        {
            UIPanel panel = t.GetComponent<UIPanel>();
            if (panel != null && !panel.enabled)
                return false;
        }
        return true;
    }

    static void Append(StringBuilder sb, string what, List<string> calls)
    {
        if (calls.Count > 0)
            sb.Append(what).Append(": ").Append(string.Join(", ", calls.Skip(Math.Max(0, calls.Count - 8)))).Append('\n');
    }
}
