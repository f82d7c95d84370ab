// Starts the game as the phone would: the game's servers (stand-ins on this machine), the scene, the
// player loop; then reads the player's commands from standard input, one a line (see Host.Help).
// Settings: --prefs FILE (or WW_PREFS), --seed N (or WW_SEED), --frame SECONDS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class Program
{
    /// The shared secret and IV that GiftManager builds, which the gift-code server holds too.
    public const string GiftSecret = "PREFIX_PH" + "SECRET_PART_02" + "SUFFIX_PH";
    public const string GiftIV = "IV_PLACEHOLDER__";

    /// The codes the gift server hands out: code -> (item, amount). The item is the name of an item of the
    /// store's catalogue (StoreManager grants the item whose itemName it matches, in any case).
    public static readonly Dictionary<string, KeyValuePair<string, int>> GiftCodes = new Dictionary<string, KeyValuePair<string, int>>
    {
        { "WITCHGOLD", new KeyValuePair<string, int>("Gold", 500) },
        { "WITCHGEMS", new KeyValuePair<string, int>("Crystals", 20) },
        { "WITCHSTARS", new KeyValuePair<string, int>("Star", 3) },
        { "WITCHFROG", new KeyValuePair<string, int>("Frog", 1) }
    };

    static List<LocalServer> s_servers = new List<LocalServer>();

    /// Starts the stand-in servers once and points the hosts the code names at them.
    public static void StartServers()
    {
        if (s_servers.Count > 0)
            return;
        GiftServer gift = new GiftServer(GiftSecret, GiftIV, GiftCodes);
        PromoServer promo = new PromoServer();
        Dictionary<string, byte[]> pages = new Dictionary<string, byte[]>();
        for (int i = 1; i <= 3; i++)
        {
            pages["/redeem/item" + i + ".png"] = BlankPng(96, 96);
            pages["/redeem/item" + i + ".txt"] = Encoding.UTF8.GetBytes("{url:http://www.games.example/game" + i + "}Another game of ours, number " + i);
        }
        FileServer games = new FileServer(pages);
        s_servers.AddRange(new LocalServer[] { gift, promo, games });
        WWW.HostMap["www.giftserver.example"] = gift.Address;
        WWW.HostMap["promo.example"] = promo.Address;
        WWW.HostMap["www.games.example"] = games.Address;
    }

    /// A PNG's signature and header only: the size of a picture, with blank art.
    static byte[] BlankPng(int width, int height)
    {
        byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 0, 0, 0, 0, 0, 8, 6, 0, 0, 0 };
        png[18] = (byte)(width >> 8);
        png[19] = (byte)width;
        png[22] = (byte)(height >> 8);
        png[23] = (byte)height;
        return png;
    }

    public static int Main(string[] args)
    {
        Host host = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--prefs")
                PlayerPrefs.FilePath = args[i + 1];
            else if (args[i] == "--seed")
                UnityEngine.Random.seed = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
        }
        StartServers();
        host = new Host(Scene.Build());
        // a level the game asks for is loaded once the command that asked has run
        string level = null;
        Application.LevelLoadRequested += name => level = name;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--frame")
                host.frameTime = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
        }
        host.Wait(2f);
        Console.WriteLine("Witch's Workshop: type 'help' for the commands, 'show' to see the screen.");
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit" && !Application.QuitRequested)
        {
            try
            {
                Console.Write(host.Execute(line));
                if (level != null)
                {
                    string name = level;
                    level = null;
                    host.Load(name);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
            foreach (Exception e in Engine.Errors)
                Console.Error.WriteLine("script error: " + e);
            Engine.Errors.Clear();
        }
        Engine.Broadcast("OnApplicationQuit", null);
        return 0;
    }
}
