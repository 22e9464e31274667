using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The player's hands and eyes: each command is input from a device, then one frame runs; `show`
/// prints what the screen would show.
/// </summary>
public class Commands
{
    string deviceKind;
    bool driving;

    public Commands(string deviceKind)
    {
        this.deviceKind = deviceKind;
    }

    InputDevice Device => deviceKind == "gamepad" ? Gamepad.current : deviceKind == "touch" ? Touchscreen.current : (InputDevice)Keyboard.current;

    /// <summary>Runs one command line; false once it is `quit`.</summary>
    public bool Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string rest = string.Join(" ", words.Skip(1));
        string allButLast = string.Join(" ", words.Skip(1).Take(words.Length - 2));
        switch ((words[0], words.Length))
        {
            case ("quit", 1): return false;
            case ("wait", 2): Engine.Run(Number(words[1])); return true;
            case ("show", 1): Show(); return true;
            case ("use", 2) when words[1] == "keyboard" || words[1] == "gamepad" || words[1] == "touch":
                Use(words[1]);
                return true;
            case ("click", _) when words.Length > 1:
                Button button = Find<Button>(rest);
                Input(button, rest, () => button.onClick.Invoke());
                return true;
            case ("slide", _) when words.Length > 2:
                Slider slider = Find<Slider>(allButLast);
                Input(slider, allButLast, () => slider.value = Number(words[^1]));
                return true;
            case ("toggle", _) when words.Length > 2 && (words[^1] == "on" || words[^1] == "off"):
                Toggle toggle = Find<Toggle>(allButLast);
                Input(toggle, allButLast, () => toggle.isOn = words[^1] == "on");
                return true;
            case ("drive", 3):
                var value = new Vector2(Number(words[1]), Number(words[2]));
                bool letGo = value.x == 0f && value.y == 0f;
                InputAction drive = PlayerAction("Drive");
                Input(drive, "Drive", () =>
                {
                    if (letGo) drive.Trigger(InputActionPhase.Canceled, value, Device);
                    else if (!driving) drive.Trigger(InputActionPhase.Started, value, Device);
                    if (!letGo) drive.Trigger(InputActionPhase.Performed, value, Device);
                    driving = !letGo;
                });
                return true;
            case ("brake", 2) when words[1] == "on" || words[1] == "off":
                InputAction brake = PlayerAction("Handbrake");
                Input(brake, "Handbrake", () => brake.Trigger(words[1] == "on" ? InputActionPhase.Performed : InputActionPhase.Canceled, null, Device));
                return true;
            case ("pause", 1):
                InputAction pause = PlayerAction("Pause");
                Input(pause, "Pause", () => pause.Trigger(InputActionPhase.Performed, null, Device));
                return true;
            case ("press", 3):
                Pointer(true, new Vector2(Number(words[1]), Number(words[2])));
                return true;
            case ("release", 1):
                Pointer(false, Vector2.zero);
                return true;
        }
        Console.WriteLine($"Unknown command: {line.Trim()}");
        return true;
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static T Find<T>(string name) where T : Component => Engine.All<T>().FirstOrDefault(c => c.gameObject.name == name);

    static InputAction PlayerAction(string name) => UnityEngine.Object.FindAnyObjectByType<PlayerInput>()?.actions.Find(a => a.name == name);

    /// <summary>A button of the device in use is pressed (the main menu's any-button action sees it), then the input lands.</summary>
    void Input(object target, string name, Action act)
    {
        if (target == null)
        {
            Console.WriteLine($"Nothing named {name} here");
            return;
        }
        Scenes.AnyButton.Trigger(InputActionPhase.Performed, null, Device);
        act();
        Engine.Frame();
    }

    void Use(string kind)
    {
        deviceKind = kind;
        if (kind == "gamepad" && Gamepad.current == null) InputSystem.AddDevice<Gamepad>();
        if (kind == "touch" && Touchscreen.current == null) InputSystem.AddDevice<Touchscreen>();
        if (kind == "keyboard" && Keyboard.current == null) { InputSystem.AddDevice<Keyboard>(); InputSystem.AddDevice<Mouse>(); }
    }

    void Pointer(bool down, Vector2 at)
    {
        Pointer device = deviceKind == "touch" ? (Pointer)Touchscreen.current : Mouse.current;
        if (device is Touchscreen touch)
        {
            touch.primaryTouch.isInProgress = down;
            if (down) touch.primaryTouch.position.value = at;
        }
        else if (device is Mouse mouse)
        {
            mouse.leftButton.isPressed = down;
        }
        if (down) device.position.value = at;
        Scenes.AnyButton.Trigger(InputActionPhase.Performed, null, device);
        Scenes.Click.Trigger(down ? InputActionPhase.Started : InputActionPhase.Canceled, null, device);
        Engine.Frame();
    }

    public void Show()
    {
        Console.WriteLine($"scene: {Engine.ActiveScene.name}   time scale: {Time.timeScale}");
        Console.WriteLine("panels: " + string.Join(", ", Engine.All<Transform>().Select(t => t.name).Where(n => n.EndsWith("Panel"))));
        Console.WriteLine("controls: " + string.Join(", ", Engine.All<Graphic>().Select(g => g.name)));
        foreach (TMP_Text text in Engine.All<TMP_Text>())
            Console.WriteLine($"  {text.name}: {text.text}");
        Console.WriteLine("selected: " + (EventSystem.current?.currentSelectedGameObject?.name ?? "none"));
        foreach (Bus bus in Engine.All<Bus>())
        {
            Vector3 p = bus.transform.position, up = bus.transform.up;
            float heading = Mathf.Atan2(-up.x, up.y) * Mathf.Rad2Deg + 0f;
            Console.WriteLine(FormattableString.Invariant($"bus: at ({p.x:0.0}, {p.y:0.0}) heading {heading:0} deg, passengers {bus.passengerQueue.Count}"));
        }
        string waiting = string.Join(", ", Engine.All<BusStop>().Where(s => s.isFish).Select(s => s.name));
        if (Engine.All<BusStop>().Any()) Console.WriteLine("fish waiting at: " + (waiting == "" ? "none" : waiting));
        Console.WriteLine("bubbles: " + string.Join(", ", Engine.All<ParticleSystem>().Select(ps => $"{ps.name} {ps.particleCount}")));
        foreach (AudioSource source in Engine.All<AudioSource>())
            foreach (string clip in source.playingClips)
                Console.WriteLine(FormattableString.Invariant($"sound: {clip} at volume {source.volume:0.00}"));
    }
}
