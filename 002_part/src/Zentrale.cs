/*
 * Validates the start arguments into an extra argument string, then either runs the icon keeper
 * loop for `--symbol` or starts node.exe hidden on programm\pc\start.mjs. When an existing bot
 * window was brought forward, it adds `--fenster-da`. Symbol recognises the bot's top-level
 * windows by window class, title and the profile folder found in the owning process's command
 * line. Both its foreground search and its icon loop depend on the static `profil` field, set from
 * the executable's folder. In helper mode, WinEvent hooks and a 250 ms timer on a message loop
 * keep reapplying icons taken from the executable until no bot window and no bot pipe remain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

internal static class Zentrale
{
    public static string Startargumente(string[] args)
    {
        if (args.Length == 0) return "";
        if (args.Length == 1 && (args[0] == "--still" || args[0] == "--symbol"))
            return " " + args[0];
        // The \A and \z anchors force the whole string to match, so trailing text or a newline
        // fails. The link must be either vorlage/ with 2–64 lowercase letters, digits or hyphens,
        // or app with an optional path of up to 200 allowed characters, each with an optional
        // final slash. Quotes and spaces are not in the allowed sets, so wrapping the link in
        // quotes keeps it a single argument.
        if (args.Length == 2 && args[0] == "--vorlage" &&
            Regex.IsMatch(args[1], "\\Adropbot://(vorlage/[a-z0-9-]{2,64}|app(/[A-Za-z0-9%._-]{1,200})?)/?\\z",
                RegexOptions.CultureInvariant))
            return " --vorlage \"" + args[1] + "\"";
        throw new ArgumentException("Dieser Drop-Bot-Link ist ungültig. Öffne die Vorlage auf der Drop-Bot-Website erneut.");
    }

    /// <summary>
    /// Returns 0 after starting the runtime or after the icon loop ends, and 1 after any message
    /// box reporting a problem.
    /// </summary>
    [STAThread]
    private static int Main(string[] args)
    {
        string extra;
        try
        {
            extra = Startargumente(args);
        }
        catch (ArgumentException fehler)
        {
            MessageBox.Show(fehler.Message, "Drop Bot",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return 1;
        }
        // Helper mode runs the icon loop in this process and never starts the runtime; Halten
        // returns only when its message loop exits.
        if (args.Length == 1 && args[0] == "--symbol")
        {
            Symbol.Halten(Application.ExecutablePath);
            return 0;
        }
        // Only a plain start or an app link looks for an open window, so vorlage links and
        // `--still` never do. The runtime is started either way; `--fenster-da` only tells the
        // script that a window was brought forward.
        if ((args.Length == 0 || (args.Length == 2 && args[1].StartsWith("dropbot://app", StringComparison.Ordinal))) &&
            Symbol.Vorholen(Application.ExecutablePath))
            extra += " --fenster-da";
        var zentrale = AppDomain.CurrentDomain.BaseDirectory;
        var programm = Path.Combine(zentrale, "programm");
        var start = Path.Combine(programm, "pc", "start.mjs");
        var node = Path.Combine(zentrale, "node", "node.exe");
        var merker = Path.Combine(zentrale, "node-pfad.txt");
        // A node-pfad.txt beside the launcher overrides the bundled runtime; its whole trimmed
        // content is taken as the path.
        if (File.Exists(merker)) node = File.ReadAllText(merker).Trim();
        if (!File.Exists(node))
        {
            MessageBox.Show("Die Laufzeit fehlt. Bitte Zentrale-Setup.exe erneut ausführen.",
                "Drop Bot", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return 1;
        }
        // Waits up to 40 × 500 ms = 20 seconds for the start script to appear before reporting an
        // incomplete install.
        for (int warten = 0; warten < 40 && !File.Exists(start); warten++)
            Thread.Sleep(500);
        if (!File.Exists(start))
        {
            MessageBox.Show("Drop Bot ist nicht vollständig installiert.\n\nBitte Zentrale-Setup.exe noch einmal ausführen. Deine Daten bleiben dabei erhalten.",
                "Drop Bot", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return 1;
        }
        // The script path is quoted so spaces in the install folder survive, and `extra` already
        // carries its own leading space and quoting.
        var info = new ProcessStartInfo(node, "\"" + start + "\"" + extra)
        {
            WorkingDirectory = programm,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        // Puts the runtime's folder first on PATH for the child only, so executables beside
        // node.exe are found before others.
        info.EnvironmentVariables["PATH"] = Path.GetDirectoryName(node)
            + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        try
        {
            // The launcher does not wait for the child process and returns right after a
            // successful start.
            Process.Start(info);
        }
        catch (Exception fehler)
        {
            MessageBox.Show("Drop Bot ließ sich nicht starten:\n"
                + fehler.Message + "\n\nBitte Zentrale-Setup.exe noch einmal ausführen.",
                "Drop Bot", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return 1;
        }
        return 0;
    }
}

/// <summary>
/// All state is static and touched from one thread: out-of-context WinEvent callbacks and the Forms
/// timer both run on the thread that pumps the message loop in Halten.
/// </summary>
internal static class Symbol
{
    private const int SW_RESTORE = 9;
    private const int WM_SETICON = 0x0080;
    private const int WM_GETICON = 0x007f;
    private const int ICON_SMALL = 0;
    private const int ICON_BIG = 1;
    private const uint SMTO_ABORTIFHUNG = 0x0002;
    private const uint EVENT_OBJECT_CREATE = 0x8000;
    private const uint EVENT_OBJECT_DESTROY = 0x8001;
    private const uint EVENT_OBJECT_SHOW = 0x8002;
    private const uint EVENT_OBJECT_NAMECHANGE = 0x800c;
    private const uint WINEVENT_OUTOFCONTEXT = 0;
    private const uint WINEVENT_SKIPOWNPROCESS = 0x0002;
    private const int OBJID_WINDOW = 0;
    private const int CHILDID_SELF = 0;
    private const uint GA_ROOT = 2;
    private const uint GW_OWNER = 4;
    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TOOLWINDOW = 0x00000080;
    private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
    private const int ProcessCommandLineInformation = 60;
    /// <summary>
    /// Profile-folder suffix of the standard install, used by IstZentrale as a looser match.
    /// </summary>
    private const string INSTALLIERT = "\\Zentrale\\daten\\fenster";

    /// <summary>
    /// Executable the icons are extracted from; only Halten sets it, so SymbolIn depends on Halten
    /// having run first.
    /// </summary>
    private static string datei;
    /// <summary>
    /// Profile folder beside the executable, searched for in other processes' command lines; it
    /// must be set before IstZentrale runs, since IndexOf throws on null.
    /// </summary>
    private static string profil;
    /// <summary>
    /// Kept in a static so the delegate is not collected while the native hooks still call it.
    /// </summary>
    private static WinEventProc beiEreignis;
    /// <summary>
    /// Icon handles by pixel size, extracted once and kept for the life of the process.
    /// </summary>
    private static readonly Dictionary<int, IntPtr> symbole =
        new Dictionary<int, IntPtr>();
    /// <summary>
    /// Windows confirmed as bot windows; fremd holds rejected ones so their command lines are not
    /// read again on every event.
    /// </summary>
    private static readonly HashSet<IntPtr> fenster =
        new HashSet<IntPtr>();
    private static readonly HashSet<IntPtr> fremd =
        new HashSet<IntPtr>();
    /// <summary>
    /// `start` begins the wait for a first window, `zuletzt` is the last time a bot window was
    /// known, `letzteSuche` the last full enumeration, and `gesehen` whether a window was found
    /// since `start`.
    /// </summary>
    private static DateTime start;
    private static DateTime zuletzt;
    private static DateTime letzteSuche;
    private static bool gesehen;

    private delegate bool EnumProc(IntPtr h, IntPtr l);
    private delegate void WinEventProc(IntPtr haken, uint ereignis, IntPtr h, int objekt, int kind, uint thread, uint zeit);

    /// <summary>
    /// Sequential Unicode layout matching FindFirstFile's output; 260 and 14 are the fixed
    /// character array lengths of the name fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WIN32_FIND_DATA
    {
        public uint dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindFirstFile(string muster, out WIN32_FIND_DATA d);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern bool FindNextFile(IntPtr h, out WIN32_FIND_DATA d);

    [DllImport("kernel32.dll")]
    private static extern bool FindClose(IntPtr h);

    [DllImport("kernel32.dll")]
    private static extern IntPtr OpenProcess(uint zugriff, bool erben, uint pid);

    [DllImport("kernel32.dll")]
    private static extern bool CloseHandle(IntPtr h);

    [DllImport("ntdll.dll")]
    private static extern int NtQueryInformationProcess(IntPtr prozess, int klasse, IntPtr puffer, int laenge, out int gebraucht);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumProc p, IntPtr l);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetClassName(IntPtr h, StringBuilder s, int n);
    [DllImport("user32.dll")]
    private static extern bool IsWindow(IntPtr h);
    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr h);
    [DllImport("user32.dll")]
    private static extern IntPtr GetAncestor(IntPtr h, uint art);
    [DllImport("user32.dll")]
    private static extern IntPtr GetWindow(IntPtr h, uint art);
    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr h, int index);
    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr h, out uint pid);
    [DllImport("user32.dll")]
    private static extern bool PostMessage(IntPtr h, int msg, IntPtr w, IntPtr l);
    [DllImport("user32.dll")]
    private static extern IntPtr SendMessageTimeout(IntPtr h, int msg, IntPtr w, IntPtr l, uint flags, uint timeout, out IntPtr ergebnis);
    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(IntPtr h);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern uint PrivateExtractIcons(string datei, int index, int breite, int hoch, IntPtr[] icons,
        uint[] ids, uint n, uint flags);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(IntPtr h, StringBuilder s, int n);
    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr h);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr h, int befehl);
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr h);
    [DllImport("user32.dll")]
    private static extern IntPtr SetWinEventHook(uint von, uint bis, IntPtr modul, WinEventProc proc,
        uint pid, uint thread, uint flags);
    [DllImport("user32.dll")]
    private static extern bool UnhookWinEvent(IntPtr haken);

    /// <summary>
    /// Failed extractions return zero and are not cached, so a later call tries again.
    /// </summary>
    private static IntPtr SymbolIn(int px)
    {
        IntPtr vorhanden;
        if (symbole.TryGetValue(px, out vorhanden)) return vorhanden;
        var icons = new IntPtr[1];
        var ids = new uint[1];
        IntPtr symbol = PrivateExtractIcons(datei, 0, px, px, icons, ids, 1, 0) == 1 ? icons[0] : IntPtr.Zero;
        if (symbol != IntPtr.Zero) symbole[px] = symbol;
        return symbol;
    }

    /// <summary>
    /// Reads another process's command line, returning empty if the process cannot be opened or
    /// every query fails. It starts with 8192 bytes and, on failure, retries with the size the call
    /// reports, for at most three attempts.
    /// </summary>
    private static string Befehlszeile(uint pid)
    {
        IntPtr h = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
        if (h == IntPtr.Zero) return "";
        try
        {
            int puf = 8192;
            for (int versuch = 0; versuch < 3; versuch++)
            {
                IntPtr mem = Marshal.AllocHGlobal(puf);
                try
                {
                    int noetig;
                    if (NtQueryInformationProcess(h, ProcessCommandLineInformation, mem, puf, out noetig) == 0)
                    {
                        // The buffer holds a counted Unicode string: a 16-bit byte length at the
                        // start and the text pointer at pointer-size offset. The length is halved
                        // to get characters.
                        int len = Marshal.ReadInt16(mem) & 0xffff;
                        IntPtr s = Marshal.ReadIntPtr(mem, IntPtr.Size);
                        return s == IntPtr.Zero ? "" : Marshal.PtrToStringUni(s, len / 2);
                    }
                    // A failure that does not ask for a larger buffer ends the attempts.
                    if (noetig <= puf) return "";
                    puf = noetig;
                }
                finally { Marshal.FreeHGlobal(mem); }
            }
        }
        finally { CloseHandle(h); }
        return "";
    }

    /// <summary>
    /// A process counts as the bot's if its command line contains this profile path. If this
    /// executable's own profile ends with the standard install suffix, any command line containing
    /// that suffix also counts, whatever folder precedes it.
    /// </summary>
    private static bool IstZentrale(uint pid)
    {
        string cmd = Befehlszeile(pid);
        if (cmd.IndexOf(profil, StringComparison.OrdinalIgnoreCase) >= 0) return true;
        return profil.EndsWith(INSTALLIERT, StringComparison.OrdinalIgnoreCase)
            && cmd.IndexOf(INSTALLIERT, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Accepts only root windows of the browser frame class that have no owner and no tool-window
    /// style. A 32-character buffer is enough, because a truncated longer class name never equals
    /// the compared name.
    /// </summary>
    private static bool Kandidat(IntPtr h)
    {
        if (GetAncestor(h, GA_ROOT) != h) return false;
        var klasse = new StringBuilder(32);
        if (GetClassName(h, klasse, 32) == 0 || klasse.ToString() != "Chrome_WidgetWin_1") return false;
        if (GetWindow(h, GW_OWNER) != IntPtr.Zero) return false;
        return (GetWindowLong(h, GWL_EXSTYLE) & WS_EX_TOOLWINDOW) == 0;
    }

    /// <summary>
    /// Sets the big icon to 256 px and the small icon to the first listed size at least 1.1 times
    /// the DPI-scaled 16 px. At 96 DPI the threshold is 17.6, so 24 px is used; at 144 DPI zielPx
    /// is 24 and the threshold 26.4, so 32 px. A failing call or a result of 0 falls back to 96.
    /// </summary>
    private static void Setzen(IntPtr h)
    {
        uint dpi = 96;
        try { dpi = GetDpiForWindow(h); } catch (Exception) {}
        if (dpi == 0) dpi = 96;
        int zielPx = (int)(16 * dpi / 96);
        int klein = 128;
        foreach (int groesse in new[] {16, 24, 32, 48, 64, 128})
        {
            if (groesse >= zielPx * 1.1) { klein = groesse; break; }
        }
        IntPtr gross = SymbolIn(256);
        IntPtr sym = SymbolIn(klein);
        if (gross == IntPtr.Zero || sym == IntPtr.Zero) return;
        // PostMessage does not wait, so a hung window cannot block the loop.
        PostMessage(h, WM_SETICON, new IntPtr(ICON_BIG), gross);
        PostMessage(h, WM_SETICON, new IntPtr(ICON_SMALL), sym);
    }

    /// <summary>
    /// Known bot windows get their icons again; unknown windows are classified once, and rejected
    /// ones stay in fremd until destroyed.
    /// </summary>
    private static void Pruefen(IntPtr h)
    {
        if (h == IntPtr.Zero) return;
        if (fenster.Contains(h)) { Setzen(h); return; }
        if (fremd.Contains(h)) return;
        uint pid;
        if (!Kandidat(h) || GetWindowThreadProcessId(h, out pid) == 0 || !IstZentrale(pid))
            { fremd.Add(h); return; }
        fenster.Add(h);
        gesehen = true;
        zuletzt = DateTime.UtcNow;
        Setzen(h);
    }

    /// <summary>
    /// Only whole-window events count. Destroy drops the handle from both sets so a reused handle
    /// is judged afresh, and a title change refreshes only windows already accepted.
    /// </summary>
    private static void Ereignis(IntPtr haken, uint ereignis, IntPtr h, int objekt, int kind, uint thread, uint zeit)
    {
        if (objekt != OBJID_WINDOW || kind != CHILDID_SELF || h == IntPtr.Zero) return;
        if (ereignis == EVENT_OBJECT_DESTROY)
            { fenster.Remove(h); fremd.Remove(h); return; }
        if (ereignis == EVENT_OBJECT_NAMECHANGE)
            { if (fenster.Contains(h)) Setzen(h); return; }
        Pruefen(h);
    }

    /// <summary>
    /// Periodic full scan that catches windows whose events were missed, and also prunes dead
    /// handles from fremd.
    /// </summary>
    private static void Alle()
    {
        EnumWindows((h, l) => { if (IsWindowVisible(h)) Pruefen(h); return true; }, IntPtr.Zero);
        fremd.RemoveWhere(h => !IsWindow(h));
    }

    /// <summary>
    /// Runs every 250 ms: it restores icons on known windows, rescans every 3 seconds and decides
    /// when to stop.
    /// </summary>
    private static void Takt()
    {
        IntPtr gross = SymbolIn(256);
        foreach (IntPtr h in new List<IntPtr>(fenster))
        {
            if (!IsWindow(h)) { fenster.Remove(h); continue; }
            if (!IsWindowVisible(h)) continue;
            IntPtr tatsaechlich;
            // A window that hangs for 100 ms or fails the query is skipped this tick rather than
            // reset.
            if (SendMessageTimeout(h, WM_GETICON, new IntPtr(ICON_BIG), IntPtr.Zero,
                SMTO_ABORTIFHUNG, 100, out tatsaechlich) == IntPtr.Zero) continue;
            // Re-sets only when the window's big icon differs from the cached handle, which avoids
            // posting icon messages on every tick.
            if (tatsaechlich != gross) Setzen(h);
        }
        DateTime jetzt = DateTime.UtcNow;
        if (fenster.Count > 0) { gesehen = true; zuletzt = jetzt; }
        if ((jetzt - letzteSuche).TotalSeconds >= 3) { letzteSuche = jetzt; Alle(); }
        // Stop checks: no window within 60 s of `start`, or none for 10 s after one was seen. The
        // loop exits only if no bot pipe exists either; otherwise the wait starts over.
        if ((!gesehen && (jetzt - start).TotalSeconds > 60) ||
            (gesehen && fenster.Count == 0 && (jetzt - zuletzt).TotalSeconds > 10))
        {
            if (!DropBotLaeuft()) { Application.ExitThread(); return; }
            start = jetzt; zuletzt = jetzt; gesehen = false;
        }
    }

    /// <summary>
    /// Reports whether any named pipe starting with dropbot-pc- exists, listing the pipe namespace
    /// with the file search functions.
    /// </summary>
    private static bool DropBotLaeuft()
    {
        WIN32_FIND_DATA d;
        IntPtr h = FindFirstFile(@"\\.\pipe\*", out d);
        // A result of -1 is the invalid-handle value, meaning the listing could not start.
        if (h == new IntPtr(-1)) return false;
        try
        {
            do
            {
                if (d.cFileName != null &&
                    d.cFileName.StartsWith("dropbot-pc-", StringComparison.OrdinalIgnoreCase))
                    return true;
            } while (FindNextFile(h, out d));
        }
        finally { FindClose(h); }
        return false;
    }

    /// Holt das bereits geöffnete Drop-Bot-Fenster in den Vordergrund.
    public static bool Vorholen(string exe)
    {
        // Sets `profil` as a side effect, which IstZentrale relies on.
        profil = ProfilNeben(exe);
        IntPtr gefunden = IntPtr.Zero;
        // Stops at the first visible candidate with an app title whose process matches the
        // profile; checking the title first skips the command-line read for most windows.
        EnumWindows((h, l) =>
        {
            uint pid;
            if (!IsWindowVisible(h) || !Kandidat(h) || !AppTitel(h) ||
                GetWindowThreadProcessId(h, out pid) == 0 || !IstZentrale(pid)) return true;
            gefunden = h;
            return false;
        }, IntPtr.Zero);
        if (gefunden == IntPtr.Zero) return false;
        if (IsIconic(gefunden)) ShowWindow(gefunden, SW_RESTORE);
        SetForegroundWindow(gefunden);
        return true;
    }

    /// <summary>
    /// Matches the exact title or one ending in " · Drop Bot"; titles longer than 255 characters
    /// are cut off before the comparison.
    /// </summary>
    private static bool AppTitel(IntPtr h)
    {
        var s = new StringBuilder(256);
        string titel = GetWindowText(h, s, s.Capacity) > 0 ? s.ToString() : "";
        return titel == "Drop Bot" || titel.EndsWith(" · Drop Bot", StringComparison.Ordinal);
    }

    /// <summary>
    /// The profile folder is daten\fenster beside the executable, resolved to a full path.
    /// </summary>
    private static string ProfilNeben(string exe)
    {
        return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(exe)), "daten", "fenster");
    }

    /// Hält das Programmsymbol auf den Drop-Bot-Fenstern, solange der Bot läuft.
    public static void Halten(string exe)
    {
        datei = exe;
        string ordner = Path.GetDirectoryName(Path.GetFullPath(exe));
        profil = ProfilNeben(exe);
        bool neu;
        // One keeper runs per install folder. The name uses the lowercased folder with forward
        // slashes, because backslashes may not follow the Local\ prefix. A second instance returns
        // at once.
        using (var mutex = new Mutex(true,
            @"Local\Zentrale.Symbol." + ordner.ToLowerInvariant().Replace('\\', '/'), out neu))
        {
            if (!neu) return;
            beiEreignis = Ereignis;
            // The first hook covers create through show, which includes destroy. Both hooks skip
            // this process's own windows.
            var haken = new[] {
                SetWinEventHook(EVENT_OBJECT_CREATE, EVENT_OBJECT_SHOW, IntPtr.Zero, beiEreignis,
                    0, 0, WINEVENT_OUTOFCONTEXT | WINEVENT_SKIPOWNPROCESS),
                SetWinEventHook(EVENT_OBJECT_NAMECHANGE, EVENT_OBJECT_NAMECHANGE, IntPtr.Zero, beiEreignis,
                    0, 0, WINEVENT_OUTOFCONTEXT | WINEVENT_SKIPOWNPROCESS) };
            DateTime jetzt = DateTime.UtcNow;
            letzteSuche = jetzt; zuletzt = jetzt;
            start = jetzt;
            // The initial scan picks up windows that were open before the hooks existed.
            Alle();
            var timer = new System.Windows.Forms.Timer { Interval = 250 };
            timer.Tick += (s, e) => Takt();
            timer.Start();
            // Blocks until Takt calls ExitThread; the hooks and the timer depend on this loop to
            // deliver their calls.
            Application.Run();
            timer.Stop();
            // The hooks are removed before the mutex is released at the end of the using block.
            foreach (IntPtr h in haken) if (h != IntPtr.Zero) UnhookWinEvent(h);
        }
    }
}
