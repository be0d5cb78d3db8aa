// Stand-in of the Unity player: starts the Main scene and runs frames at a fixed step from typed commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class Host
{
    /// <summary>
    /// Loads Main (and a fast-start scene next to it) as the player does before the first frame.
    /// </summary>
    public static void Boot(string dataPath, int joysticks = 2, string fastStart = null)
    {
        PlayerLoop.Reset();
        // The player's data folder exists before the first frame.
        Application.persistentDataPath = Directory.CreateDirectory(dataPath).FullName;
        // Unity reports the names of the pads that are actually connected. This host gives a fixed
        // list from Gamepad 1 up to the --joysticks count, which is 2 unless set.
        Input.SetJoystickNames(Enumerable.Range(1, joysticks).Select(i => "Gamepad " + i).ToArray());
        Scenes.Register();
        PlayerLoop.LoadScene(fastStart != null ? new[] { "Main", fastStart } : new[] { "Main" });
        if (fastStart != null)
        {
            Game.instance.m_startLevelFast = true;
        }
    }

    /// <summary>
    /// Runs one typed command; false once the player quits.
    /// </summary>
    public static bool Run(string line)
    {
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string argument = words.Length > 1 ? words[1] : string.Empty;
        switch (words.Length > 0 ? words[0] : string.Empty)
        {
        case "wait":
            PlayerLoop.Step(int.Parse(argument));
            break;
        case "press":
            Press(argument);
            break;
        case "click":
            GUILayout.Click(argument);
            PlayerLoop.Step();
            break;
        case "slider":
            string[] slider = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            GUILayout.SetSlider(int.Parse(slider[0]), float.Parse(slider[1], CultureInfo.InvariantCulture));
            PlayerLoop.Step();
            break;
        case "show":
            Show();
            break;
        case "pause":
        case "resume":
            PlayerLoop.SendApplicationPause(words[0] == "pause");
            break;
        case "quit":
            PlayerLoop.SendApplicationQuit();
            return false;
        case "":
            break;
        default:
            Console.WriteLine("Unknown command: " + line);
            break;
        }
        return true;
    }

    /// <summary>
    /// "NAMES [N]": holds the keys or inputs joined by '+' for N frames, then releases them for one.
    /// An input name may take a value, as in J1StickLX=-1.
    /// </summary>
    static void Press(string argument)
    {
        string[] parts = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int frames = parts.Length > 1 ? int.Parse(parts[1]) : 1;
        foreach (string name in parts[0].Split('+'))
        {
            string[] pair = name.Split('=');
            KeyCode key;
            if (pair.Length == 1 && Enum.TryParse(name, out key))
            {
                Input.SetKey(key, true);
            }
            else
            {
                Input.SetAxis(pair[0], pair.Length > 1 ? float.Parse(pair[1], System.Globalization.CultureInfo.InvariantCulture) : 1.0f);
            }
        }
        PlayerLoop.Step(frames);
        Input.ReleaseAll();
        PlayerLoop.Step();
    }

    static void Show()
    {
        Console.WriteLine("Pages: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<PageBase>().Where(p => p.IsOpen()).Select(p => p.name)));
        bool inLevel = PageGame.instance && PageGame.instance.m_levelConfig;
        foreach (Player player in UnityEngine.Object.FindObjectsOfType<Player>())
        {
            string holds = !inLevel ? "" : ", holds " + (player.m_carryItem ? Item.GetItemTypeName(player.m_carryItem.m_type) + ", " : "")
                + string.Join(", ", new[] { ItemType.Silver, ItemType.Gold, ItemType.Diamond }.Select(t => Item.GetItemTypeName(t) + " " + player.m_profile.m_inventory[(int)t]));
            Console.WriteLine("  Player " + (player.m_id + 1) + " at " + player.transform.position + holds);
        }
        if (inLevel)
        {
            foreach (Item item in UnityEngine.Object.FindObjectsOfType<Item>().Where(i => !i.IsBeingCarried))
            {
                Console.WriteLine("  Item " + Item.GetItemTypeName(item.m_type) + " at " + item.transform.position);
            }
            Console.WriteLine("  Ark work: " + Game.instance.m_progression.m_arkWork + " of " + PageGame.instance.m_levelConfig.m_arkWorkScore);
            Console.WriteLine("  Sea level: " + Water.GetWaterLevel().ToString("F2", CultureInfo.InvariantCulture));
        }
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.enabled && t.text != string.Empty))
        {
            Console.WriteLine("  " + text.name + ": " + text.text.Replace("\n", " | "));
        }
        foreach (TextMeshProUGUI text in UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.enabled && t.text != string.Empty))
        {
            Console.WriteLine("  " + text.name + ": " + text.text);
        }
        if (DebugMenu.Open())
        {
            Console.WriteLine("Debug menu: " + string.Join(" / ", GUILayout.Drawn));
        }
    }

    public static int Main(string[] args)
    {
        string data = Path.Combine(Path.GetTempPath(), "party-game-data");
        int joysticks = 2;
        string fastStart = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
            case "--joysticks":
                joysticks = int.Parse(args[i + 1]);
                break;
            case "--fast-start":
                fastStart = args[i + 1];
                break;
            case "--data":
                data = args[i + 1];
                break;
            }
        }

        Boot(data, joysticks, fastStart);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Run(line))
            {
                return 0;
            }
        }
        // Unity sends the quit message when the player closes. Here the end of standard input
        // counts as a quit command, so the quit is still sent.
        Run("quit");
        return 0;
    }
}
