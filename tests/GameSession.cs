// Test helper: one run of the game through the host's classes, in a fresh data folder, with the game's and the
// stand-ins' static state reset first (as a new process would have it). Log lines are kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Host;
using UnityEngine;

public sealed class GameSession : IDisposable
{
    /// <summary>
    /// A new folder for every session, so no two sessions share a profile.
    /// </summary>
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "solitaire_test_" + Guid.NewGuid().ToString("N"));
    public readonly List<string> Log = new List<string>();

    /// <summary>Starts the game; with flags, a returning player whose profile holds them (e.g. ("lr_1_1", "3")).</summary>
    public GameSession(params (string name, string value)[] flags) : this(50, 5, flags) { }

    public GameSession(int coins, int hearts, params (string name, string value)[] flags) : this(dir => { }, coins, hearts, flags) { }

    /// <summary>The same, with files written into the data folder first (e.g. a broken profile).</summary>
    public GameSession(Action<string> prepareDataDir, int coins = 50, int hearts = 5, params (string name, string value)[] flags)
    {
        // one fixed culture whatever the machine's locale: the one the game reads its numbers in (Globals)
        CultureInfo.CurrentCulture = Globals.gTryParseCulture;
        Directory.CreateDirectory(DataDir);
        // Without flags no profile is written and the game starts as a new player. prepareDataDir
        // runs afterwards, so its files replace a written profile.
        if (flags.Length > 0) WriteProfile(coins, hearts, flags);
        prepareDataDir(DataDir);
        Environment.SetEnvironmentVariable("SOLITAIRE_DATA_DIR", DataDir);
        // Set only when not already set, so a run can choose its own base.
        if (Environment.GetEnvironmentVariable("SOLITAIRE_URL_BASE") == null)
        {
            Environment.SetEnvironmentVariable("SOLITAIRE_URL_BASE", "http://127.0.0.1:9");
        }
        // The log handler and the seed are set after the reset, which would otherwise put back any
        // of them that live in these assemblies.
        ResetStatics(typeof(GameApp).Assembly);
        ResetStatics(typeof(Engine).Assembly);
        Engine.LogHandler = Log.Add;
        // A fixed seed makes random picks such as themes, tips and dragon files repeat from run to
        // run.
        UnityEngine.Random.InitState(2018);
        Device.Start();
    }

    void WriteProfile(int coins, int hearts, (string name, string value)[] flags)
    {
        StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
        sb.Append("<root coins=\"" + coins + "\" hearts=\"" + hearts + "\">\n  <flags>\n");
        foreach ((string name, string value) in flags) sb.Append("    <flag name=\"" + name + "\" value=\"" + value + "\"/>\n");
        sb.Append("  </flags>\n</root>\n");
        File.WriteAllText(Path.Combine(DataDir, "profile.xml"), sb.ToString());
    }

    static readonly Dictionary<FieldInfo, object> s_initialStatics = new Dictionary<FieldInfo, object>();

    /// <summary>Puts every static field of the assembly back to the value it had before the first session
    /// (collections and the game's own objects as fresh copies), as a new process would have it.</summary>
    static void ResetStatics(Assembly assembly)
    {
        foreach (Type t in assembly.GetTypes())
        {
            // An open generic type has no static fields that can be read.
            if (t.IsGenericTypeDefinition) continue;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Constants cannot be set.
                if (f.IsLiteral) continue;
                // The first time a field is seen, its current value is recorded. Every later
                // session restores that value, so state left by earlier tests is dropped.
                if (!s_initialStatics.ContainsKey(f)) s_initialStatics[f] = Copy(f.GetValue(null));
                // Copied again on each use, so a session's changes never reach the recorded value.
                object initial = Copy(s_initialStatics[f]);
                // A read-only field is not set. If it holds a modifiable list, that same list is
                // refilled; other read-only fields keep what they hold.
                if (!f.IsInitOnly) f.SetValue(null, initial);
                else if (f.GetValue(null) is IList list && !list.IsReadOnly && !list.IsFixedSize)
                {
                    list.Clear();
                    foreach (object item in (IList)initial) list.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Shallow copy. Arrays and collections get a new container with the same items, and the game's
    /// and engine's own objects are memberwise clones. Delegates, Unity objects, value types,
    /// strings and any other type are returned as they are.
    /// </summary>
    static object Copy(object value)
    {
        if (value == null || value is Delegate || value is UnityEngine.Object) return value;
        Type t = value.GetType();
        if (t.IsValueType || t == typeof(string)) return value;
        if (value is Array array) return array.Clone();
        // Relies on the collection type having a constructor that takes the source collection.
        if (value is IList || value is IDictionary) return Activator.CreateInstance(t, value);
        if (t.Assembly == typeof(GameApp).Assembly || t.Assembly == typeof(Engine).Assembly)
        {
            return typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(value, null);
        }
        return value;
    }

    /// <summary>Runs host lines ("wait 3", "press button_ok", ...); returns what they print.</summary>
    public string Do(params string[] lines)
    {
        StringBuilder sb = new StringBuilder();
        foreach (string line in lines) sb.Append(Device.Execute(line));
        return sb.ToString();
    }

    public string Show() { return Device.Show(); }

    /// <summary>The active object of that name (or showing that sprite), as `press` finds it.</summary>
    public GameObject Find(string name) { return Device.Find(name); }

    /// <summary>
    /// Only logged exceptions count; other error lines do not.
    /// </summary>
    public IEnumerable<string> Exceptions { get { return Log.Where(l => l.StartsWith("error: Exception")); } }

    public User User { get { return Globals.gGameApp.User; } }

    public void Dispose()
    {
        // Later logging goes to the console instead of this session's list.
        Engine.LogHandler = Console.WriteLine;
        // A folder still in use is left behind rather than failing the test.
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
