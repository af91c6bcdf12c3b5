// The host's part of the engine: starts the game server stand-in, loads the resources, builds the
// scene, runs frames, turns command lines into touches and calls, and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Random = UnityEngine.Random;

public class Host : IDisposable
{
    /// <summary>
    /// Built once by the constructor; Render reads its tutorial controller and banner from it, so
    /// it must be set before the first screen is printed.
    /// </summary>
    public Scene Scene { get; private set; }
    public GameServer Server { get; private set; }
    public string DataDir { get; private set; }

    /// <summary>
    /// Game time a command may run before its screen is printed, when things keep moving.
    /// </summary>
    public float SettleSeconds = 5f;

    /// <summary>
    /// The stand-in lines printed between the last two screens.
    /// </summary>
    public List<string> LastLines { get; private set; }

    /// <summary>
    /// How many entries of StandIn.Lines have already been handed out through LastLines. The
    /// constructor starts it at the current count, so lines printed before this host existed are
    /// never reported, and Render moves it forward each time.
    /// </summary>
    int linesSeen;

    /// <summary>
    /// Between `app pause` and `app resume` no frame runs, as on a device in the background.
    /// </summary>
    bool paused;

    /// <summary>
    /// Program stops reading commands as soon as this becomes true, right after printing the screen
    /// of the command that set it.
    /// </summary>
    public bool QuitRequested
    {
        get { return Engine.QuitRequested; }
    }

    /// <summary>
    /// Static handlers are cleared and the engine reset before anything else, so nothing from an
    /// earlier host is still listening. The data folder, reachability, seed and server URL are all
    /// set before Scene.Build, because Build activates the scene and the scripts wake there.
    /// </summary>
    public Host(int seed, string dataDir = null)
    {
        ClearStaticHandlers();
        Engine.Reset();
        // Without a given folder each host gets a new temporary folder named with a 32-hex-digit
        // GUID, so its saved data starts out empty.
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Application.persistentDataPath = DataDir;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // The seed is applied before the scene is built, so every random draw the scene makes
        // follows it.
        Random.InitState(seed);
        linesSeen = StandIn.Lines.Count;
        LastLines = new List<string>();

        // The server keeps its data in GameServer.DefaultDataDir, which is separate from the
        // game's DataDir.
        Server = GameServer.Start(GameServer.DefaultDataDir);
        NetworkController.BASE_URL = Server.BaseUrl;

        string res = FindResources();
        Localization.LoadCSV(File.ReadAllText(Path.Combine(res, "Localization.csv")));
        // Of all files matching ShopManager.config*, the one with the shortest path wins:
        // "ShopManager.config" beats "ShopManager.config.old". With no match at all, First throws
        // and the host is never built.
        string config = Directory.GetFiles(res, "ShopManager.config*").OrderBy(f => f.Length).First();
        Scene = Scene.Build(File.ReadAllText(config));
        // One settle lets the Start calls and the coroutines they begin run before the first
        // screen is rendered.
        Settle();
    }

    /// <summary>
    /// Only the server is stopped; DataDir and its files are left in place.
    /// </summary>
    public void Dispose()
    {
        Server.Dispose();
    }

    /// <summary>
    /// Resources/ beside the executable or in the nearest folder above it.
    /// </summary>
    public static string FindResources()
    {
        // Candidates run from the executable's folder up to the file system root, nearest first,
        // so FirstOrDefault returns the closest Resources folder that holds Localization.csv.
        var dirs = new List<string>();
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            dirs.Add(Path.Combine(dir.FullName, "Resources"));
        }
        string found = dirs.FirstOrDefault(d => File.Exists(Path.Combine(d, "Localization.csv")));
        if (found == null)
        {
            throw new FileNotFoundException("Resources not found near " + AppContext.BaseDirectory);
        }
        return found;
    }

    /// <summary>
    /// The game's static delegates outlive a scene; a new host starts without the old listeners.
    /// </summary>
    static void ClearStaticHandlers()
    {
        // Every type in the game's assembly is scanned, and UICamera is added by hand because it
        // comes from another assembly.
        foreach (var type in typeof(GameController).Assembly.GetTypes().Concat(new[] { typeof(UICamera) }))
        {
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Static fields of an open generic type cannot be read or written through
                // reflection, and constants have no storage, so both are skipped.
                if (type.IsGenericTypeDefinition || f.IsLiteral)
                {
                    continue;
                }
                // Writable static delegate fields, including the backing fields of static events,
                // are set to null. Readonly ones are left as they are.
                if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly)
                {
                    f.SetValue(null, null);
                }
                else if (f.FieldType == typeof(Dictionary<string, Delegate>))
                {
                    ((Dictionary<string, Delegate>)f.GetValue(null)).Clear();   // Messenger's listeners
                }
            }
        }
    }

    /// <summary>
    /// Frames until the board, the player, the views and the one-shot tweens have been idle for a
    /// few frames (coroutines waiting on them resume a frame later) and no request waits for the
    /// server; at most SettleSeconds of game time, not counting the frames that wait on a request
    /// (real time, bounded by the requests' own timeout).
    /// </summary>
    public void Settle()
    {
        // Counts the consecutive frames in which nothing was busy; three in a row end the loop.
        int quiet = 0;
        var real = System.Diagnostics.Stopwatch.StartNew();
        // The loop ends after three quiet frames, after SettleSeconds of counted game time, or
        // after twice Request.Timeout in real seconds. For example, a 0.02 s frame time would
        // allow 250 counted frames within the default 5 s.
        for (float t = 0f; quiet < 3 && t < SettleSeconds && real.Elapsed.TotalSeconds < 2 * Request.Timeout; )
        {
            // While a request is pending, frames still run but game time is not counted, and the 5
            // ms sleep gives the request real time to finish.
            if (Waiting())
            {
                Thread.Sleep(5);
            }
            else
            {
                t += Engine.FrameTime;
            }
            Engine.Frame();
            // Any busy frame resets the count, so only an unbroken run of idle frames ends the
            // settle.
            quiet = IsBusy() ? 0 : quiet + 1;
        }
    }

    static bool Waiting()
    {
        // Any live Request object counts as a request that is still waiting.
        return UnityEngine.Object.FindObjectOfType<Request>() != null;
    }

    /// <summary>
    /// Only enabled tweens with the Once style count as busy, because looping tweens never finish
    /// and would keep Settle running until its time limit.
    /// </summary>
    public bool IsBusy()
    {
        return (Board.Instance != null && Board.Instance.IsBusy)
            || (GameController.Instance != null && GameController.Instance.IsPlayerMoving)
            || (MainViewManager.Instance != null && MainViewManager.Instance.IsViewChanging)
            || Waiting()
            || Engine.AllObjects.Any(go => go.activeInHierarchy
                && go.GetComponents<UITweener>().Any(tw => tw.enabled && tw.style == UITweener.Style.Once));
    }

    /// <summary>
    /// Runs one command line; returns the screen, or one line saying what was wrong (and then
    /// nothing changed). `quit` returns an empty string.
    /// </summary>
    public string Execute(string line)
    {
        // Splitting on a null separator array splits on any whitespace, and RemoveEmptyEntries
        // folds runs of spaces, so "  tap  2 3 " becomes tap, 2, 3.
        string[] p = (line ?? "").Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (p.Length == 0)
        {
            // A blank or null line gives no output at all.
            return "";
        }
        string error;
        try
        {
            error = Run(p);
        }
        catch (Exception e)
        {
            // Methods run through `call` are invoked by reflection, which wraps their exceptions,
            // so the inner exception is reported instead.
            if (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            // The command may have run partway before it threw, so the game is settled and the
            // screen printed after the error line.
            Settle();
            return "error: " + e.GetType().Name + ": " + e.Message + "\n" + Render();
        }
        if (error != null)
        {
            // An error string means the command was rejected before it acted, so there is no
            // settle and no screen.
            return error + "\n";
        }
        if (p[0] == "quit")
        {
            return "";
        }
        // `show` only reprints the screen. While paused no frame may run, so the screen is printed
        // without settling.
        if (p[0] != "show" && !paused)
        {
            Settle();
        }
        return Render();
    }

    string Run(string[] p)
    {
        // Fixed commands must match the whole line. With extra words they fall through to the
        // second switch and are rejected there, so "back now" gives "bad argument".
        string all = string.Join(" ", p);
        switch (all)
        {
            case "back":
                Input.PressKey(KeyCode.Escape);
                return null;
            case "app pause":
            case "app resume":
                // The paused flag follows the command text, and the engine is told so the scripts
                // receive their pause or resume.
                paused = all == "app pause";
                Engine.ApplicationPause(paused);
                return null;
            case "net on":
            case "net off":
                // Only reachability changes; the server keeps running.
                Application.internetReachability = all == "net on" ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                return null;
            case "show":
                return null;
            case "quit":
                Application.Quit();
                return null;
        }
        int x, y;
        float s;
        switch (p[0])
        {
            case "tap":
            case "press":
            case "release":
                GameObject target;
                // The three-word form addresses a board tile by column and row, and the tile must
                // exist and be active in the hierarchy.
                if (p.Length == 3 && int.TryParse(p[1], out x) && int.TryParse(p[2], out y))
                {
                    Tile tile = Board.Instance != null ? Board.Instance.GetTile(x, y) : null;
                    if (tile == null || !tile.gameObject.activeInHierarchy)
                    {
                        return "no tile at " + x + " " + y;
                    }
                    target = tile.gameObject;
                }
                else if (p.Length == 2 && p[0] == "tap")
                {
                    target = Engine.AllObjects.LastOrDefault(go => go.activeInHierarchy && go.name == p[1]);
                    if (target == null)
                    {
                        return "no active object named " + p[1];
                    }
                }
                else
                {
                    return "bad argument: " + all;
                }
                // tap sends a press and then a release, while press and release send one half
                // each, so a long press is press, then wait, then release.
                if (p[0] != "release")
                {
                    UICamera.Press(target);
                }
                if (p[0] != "press")
                {
                    UICamera.Release(target);
                }
                return null;
            case "call":
                return Call(p);
            case "wait":
                // Seconds are parsed with the invariant culture, so "1.5" always means one and a
                // half, and values outside 0 to 3600 are refused.
                if (p.Length != 2 || !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out s) || s < 0f || s > 3600f)
                {
                    return "bad argument: " + all;
                }
                // While paused, a wait is accepted but does nothing, as no frame may run.
                if (!paused)
                {
                    Engine.Run(s);
                }
                return null;
            // These words reach this switch only when the fixed command carried extra words.
            case "back":
            case "app":
            case "net":
            case "show":
            case "quit":
                return "bad argument: " + all;
            default:
                return "unknown command: " + p[0];
        }
    }

    /// <summary>
    /// `call TYPE.METHOD [ARG]`: the public method on the newest active component of that type.
    /// </summary>
    string Call(string[] p)
    {
        // The name is split at its last dot. A missing or leading dot, or a trailing one that
        // leaves the method name empty, is a bad argument: "call Board.Foo 3" gives type Board,
        // method Foo and argument "3".
        int dot = p.Length >= 2 ? p[1].LastIndexOf('.') : -1;
        if (dot <= 0 || dot == p[1].Length - 1)
        {
            return "bad argument: " + string.Join(" ", p);
        }
        string typeName = p[1].Substring(0, dot), methodName = p[1].Substring(dot + 1);
        // All remaining words form one argument joined by single spaces, so "call X.Y a b" passes
        // "a b".
        string arg = p.Length > 2 ? string.Join(" ", p, 2, p.Length - 2) : null;

        // Types are matched by short name, first in the game's assembly and then in UIWidget's
        // assembly, and only Component types qualify.
        Type type = typeof(GameController).Assembly.GetTypes().Concat(typeof(UIWidget).Assembly.GetTypes())
            .FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
        if (type == null)
        {
            return "no component type " + typeName;
        }
        // The last active object in Engine.AllObjects that carries the component supplies the
        // instance.
        Component target = Engine.AllObjects.Where(go => go.activeInHierarchy)
            .Select(go => go.GetComponent(type)).LastOrDefault(c => c != null);
        if (target == null)
        {
            return "no active " + typeName;
        }
        foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
        {
            ParameterInfo[] ps = m.GetParameters();
            // An overload is skipped if its name differs or it is a generic definition. With an
            // argument it must take at least one parameter, and every parameter not supplied must
            // be optional.
            if (m.Name != methodName || m.IsGenericMethodDefinition || (arg != null && ps.Length == 0)
                || ps.Skip(arg == null ? 0 : 1).Any(q => !q.IsOptional))
            {
                continue;
            }
            // Every parameter starts with its default value, and the first is then replaced by the
            // converted argument. With no argument and no parameters the array is empty.
            object[] args = ps.Select(q => q.DefaultValue).ToArray();
            // If the argument cannot be converted for this overload, the next overload is tried.
            // Static methods are invoked without a target.
            if (arg == null || TryConvert(arg, ps[0].ParameterType, out args[0]))
            {
                m.Invoke(m.IsStatic ? null : target, args);
                return null;
            }
        }
        // Reached when no overload had a matching shape or accepted the argument.
        return "no public method " + typeName + "." + methodName + (arg == null ? "()" : "(" + arg + ")");
    }

    /// <summary>
    /// Strings pass unchanged. Enums are parsed ignoring case, primitives are converted with the
    /// invariant culture, and any other type gives null and fails. A parse error is caught: "3" for
    /// int gives 3, "x" gives false.
    /// </summary>
    static bool TryConvert(string s, Type t, out object value)
    {
        try
        {
            value = t == typeof(string) ? s : t.IsEnum ? Enum.Parse(t, s, true)
                : t.IsPrimitive ? Convert.ChangeType(s, t, CultureInfo.InvariantCulture) : null;
        }
        catch (Exception)
        {
            value = null;
        }
        return value != null;
    }

    /// <summary>
    /// The screen as text. It ends with the stand-in lines since the previous screen being kept in
    /// LastLines (they were printed to standard output as they happened).
    /// </summary>
    public string Render()
    {
        var sb = new StringBuilder();
        var gc = GameController.Instance;
        var vm = MainViewManager.Instance;
        // The current view's name, or "none" when there is no view manager or view.
        GameObject view = vm != null ? vm.GetCurrentView() : null;
        sb.Append("view: ").Append(view != null ? view.name : "none").Append('\n');
        if (gc != null)
        {
            // Negative time is shown as zero, and 75.4 seconds prints as 01:15. Only minutes and
            // seconds are printed.
            var ts = TimeSpan.FromSeconds(Mathf.Max(0f, gc.TimeLeft));
            sb.AppendFormat("mode: {0}  score: {1}  best: {2}  moves: {3}  lines: {4}  time: {5:D2}:{6:D2}\n",
                gc.GetGameMode(), gc.Score, gc.BestScore, gc.MovesMade, gc.LinesBurned, ts.Minutes, ts.Seconds);
        }
        // Labels and toggles are listed only for the views other than the game view; the game view
        // is shown through its board.
        if (view != null && view != vm.gameView)
        {
            // Passing false to GetComponentsInChildren leaves out inactive children, and Shown
            // also drops disabled or empty labels.
            var labels = view.GetComponentsInChildren<UILabel>(false).Where(l => Shown(l) != null).Select(l => l.name + " \"" + l.text + "\"").ToList();
            var toggles = view.GetComponentsInChildren<UIToggle>(false).Select(t => t.name + (t.value ? " on" : " off")).ToList();
            if (labels.Count > 0)
            {
                sb.Append("labels: ").Append(string.Join(", ", labels)).Append('\n');
            }
            if (toggles.Count > 0)
            {
                sb.Append("toggles: ").Append(string.Join(", ", toggles)).Append('\n');
            }
        }
        var tl = TimeLeftLabel.Instance;
        // The message line appears only while both the border and the label are active.
        if (tl != null && tl.border.gameObject.activeInHierarchy && tl.label.gameObject.activeInHierarchy)
        {
            sb.Append("message: ").Append(tl.label.text).Append('\n');
        }
        var tc = Scene.tutorial;
        // The tutorial line needs the tutorial HUD to be active. Empty parts are left out and the
        // rest are joined with " | ".
        if (tc != null && tc.gameObject.activeInHierarchy && gc.hudTutorial.activeInHierarchy)
        {
            string title = Shown(tc.titleLabel), message = Shown(tc.messageLabel), great = Shown(tc.greatLabel);
            if (title != null || message != null || great != null)
            {
                sb.Append("tutorial: ").Append(string.Join(" | ", new[] { title, message, great }.Where(t => !string.IsNullOrEmpty(t)))).Append('\n');
            }
        }
        var board = Board.Instance;
        if (board != null && board.gameObject.activeInHierarchy && view == vm.gameView)
        {
            sb.AppendFormat("board {0}x{1}:\n", board.width, board.height);
            // Rows are printed from the top row, y = height - 1, down to row 0, so the printed
            // rows match `tap X Y` with y counting upward. The footer gives the column numbers.
            for (int y = board.height - 1; y >= 0; y--)
            {
                sb.Append(y).Append(" |");
                for (int x = 0; x < board.width; x++)
                {
                    sb.Append(' ').Append(Cell(board.GetTile(x, y)));
                }
                sb.Append(" |\n");
            }
            sb.Append("   ");
            for (int x = 0; x < board.width; x++)
            {
                sb.Append(' ').Append(x);
            }
            sb.Append('\n');
        }
        if (ThemeController.Instance != null)
        {
            // The index of the current theme in the list, or -1 when it is not in the list.
            sb.Append("theme: ").Append(ThemeController.Instance.themes.IndexOf(ThemeController.Instance.currentTheme)).Append('\n');
        }
        // Every active object with a Popup component counts as an open popup, and each is printed
        // with its type name and the text of its visible labels.
        var open = Engine.AllObjects.Where(go => go.activeInHierarchy && go.GetComponent<Popup>() != null).ToList();
        sb.Append("popups: ").Append(open.Count == 0 ? "none" : open.Count.ToString()).Append('\n');
        foreach (var go in open)
        {
            var texts = go.GetComponentsInChildren<UILabel>(false)
                .Where(l => l.enabled && l.gameObject.activeInHierarchy && !string.IsNullOrEmpty(l.text))
                .Select(l => "\"" + l.text + "\"");
            sb.Append("  ").Append(go.GetComponent<Popup>().GetType().Name).Append(": ").Append(string.Join(" ", texts)).Append('\n');
        }
        var log = Logger.Instance;
        if (log != null && log.label.gameObject.activeInHierarchy)
        {
            sb.Append("log:\n");
            // Each non-empty line of the log label is printed indented.
            foreach (string l in log.label.text.Split('\n').Where(t => t.Length > 0))
            {
                sb.Append("  ").Append(l).Append('\n');
            }
        }
        sb.Append("banner: ").Append(BannerState()).Append('\n');

        var all = StandIn.Lines;
        // If StandIn.Lines has shrunk since the last screen, counting restarts at the beginning.
        if (linesSeen > all.Count)
        {
            linesSeen = 0;
        }
        // LastLines gets only the lines added since the previous screen: with 10 seen and 13 now
        // it holds the last 3, and linesSeen becomes 13.
        LastLines = all.Skip(linesSeen).ToList();
        linesSeen = all.Count;
        return sb.ToString();
    }

    static string Shown(UILabel label)
    {
        // Returns the text only for a label that exists, is enabled, is active in the hierarchy
        // and is not empty; otherwise it returns null.
        return label != null && label.enabled && label.gameObject.activeInHierarchy && label.text != "" ? label.text : null;
    }

    /// <summary>
    /// A MOVABLE tile counts as marked only while its movable sprite shows (a move hides the marks
    /// and leaves the states); a FREE tile shows it while the long-press hint lights it.
    /// </summary>
    static char Cell(Tile tile)
    {
        if (tile == null)
        {
            return ' ';
        }
        switch (tile.State)
        {
            case TileState.PLAYER: return 'P';
            case TileState.OCCUPIED: return '#';
            // The 0.5 alpha threshold splits the movable sprite into shown and hidden: '*' is a
            // marked movable tile and '+' a hinted free tile, otherwise '.'.
            case TileState.MOVABLE: return tile.movableCellSprite.alpha >= 0.5f ? '*' : '.';
            case TileState.FREE: return tile.movableCellSprite.alpha >= 0.5f ? '+' : '.';
            case TileState.UNAVAILABLE: return 'x';
            default: return ' ';
        }
    }

    string BannerState()
    {
        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
        // The banner's state is held in private fields, read by name through reflection on
        // Scene.banner.
        Func<string, object> field = n => typeof(BannerController).GetField(n, flags).GetValue(Scene.banner);
        if (Scene.banner == null || field("adMobBannerView") == null)
        {
            return "none";
        }
        // A visible banner is "shown", a loaded but invisible one is "hidden", and anything else
        // is "not loaded".
        return (bool)field("_adMobVisible") ? "shown" : (bool)field("mAdMobBannerLoaded") ? "hidden" : "not loaded";
    }
}
