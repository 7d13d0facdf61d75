/*
 * Tests Zentrale's argument checking directly, then runs the unpacked Zentrale.exe through the
 * stubs. Window tables given in STUB_FENSTER and pipe folders given in STUB_PIPES stand for open
 * browser windows and running pipes. Fake browser processes supply the profile folder on their
 * command lines. Standard output shows what was handed to the runtime, and standard error logs the
 * window calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

public class ZentraleTests
{
    [Fact]
    public void StartargumenteNehmenDieGueltigenFormenUndLehnenAndereLinksAb()
    {
        // Valid input comes back as a suffix with a leading space, or as empty, and the link is
        // wrapped in quotes.
        Assert.Equal("", Zentrale.Startargumente(new string[0]));
        Assert.Equal(" --still", Zentrale.Startargumente(new[] { "--still" }));
        Assert.Equal(" --symbol", Zentrale.Startargumente(new[] { "--symbol" }));
        Assert.Equal(" --vorlage \"dropbot://vorlage/mein-shop2\"", Zentrale.Startargumente(new[] { "--vorlage", "dropbot://vorlage/mein-shop2" }));
        Assert.Equal(" --vorlage \"dropbot://app\"", Zentrale.Startargumente(new[] { "--vorlage", "dropbot://app" }));
        Assert.Equal(" --vorlage \"dropbot://app/Liste%20A/\"", Zentrale.Startargumente(new[] { "--vorlage", "dropbot://app/Liste%20A/" }));
        // Each of these must throw: an unknown flag, two flags together, a one-letter, capitalised
        // or 65-letter template name, a quote or newline in the link, and a non-dropbot scheme.
        foreach (var args in new[]
        {
            new[] { "--foo" },
            new[] { "--still", "--symbol" },
            new[] { "--vorlage", "dropbot://vorlage/a" },
            new[] { "--vorlage", "dropbot://vorlage/Gross" },
            new[] { "--vorlage", "dropbot://vorlage/" + new string('a', 65) },
            new[] { "--vorlage", "dropbot://vorlage/abc\" --still \"" },
            new[] { "--vorlage", "dropbot://vorlage/abc\n" },
            new[] { "--vorlage", "https://vorlage/abc" },
        })
            Assert.Throws<ArgumentException>(() => Zentrale.Startargumente(args));
    }

    [Fact]
    public void StartetDieLaufzeitMitDenArgumenten()
    {
        var ordner = Hilfe.Paket();
        byte[] aus;
        // Output is exactly the arguments passed on, ending in a newline.
        Assert.Equal(0, Hilfe.Ausfuehren(Path.Combine(ordner, "Zentrale.exe"), "--vorlage dropbot://vorlage/abc", out aus));
        Assert.Equal("--vorlage dropbot://vorlage/abc\n", Encoding.UTF8.GetString(aus));
        Assert.Equal(0, Hilfe.Ausfuehren(Path.Combine(ordner, "Zentrale.exe"), "--still", out aus));
        Assert.Equal("--still\n", Encoding.UTF8.GetString(aus));
    }

    [Fact]
    public void HoltNurDasEigeneDropBotFensterNachVorn()
    {
        var ordner = Hilfe.Paket();
        // Only eigener's --user-data-dir points into this install's daten/fenster.
        var eigener = Hilfe.Browser(Path.Combine(ordner, "daten", "fenster"));
        var fremder = Hilfe.Browser("/anderswo/daten/fenster");
        try
        {
            var tabelle = Path.Combine(ordner, "fenster.txt");
            // Each row is handle, process id, class, title, then three numbers, the last being the
            // DPI. 0x11 has the right title but a foreign profile, and 0x12 has the own profile
            // but another title, so only 0x13 qualifies.
            File.WriteAllText(tabelle,
                "0x11\t" + fremder.Id + "\tChrome_WidgetWin_1\tDrop Bot\t1\t1\t96\n" +
                "0x12\t" + eigener.Id + "\tChrome_WidgetWin_1\tEinstellungen\t1\t1\t96\n" +
                "0x13\t" + eigener.Id + "\tChrome_WidgetWin_1\tVorlagen · Drop Bot\t1\t1\t96\n");
            var umgebung = new Dictionary<string, string> { { "STUB_FENSTER", tabelle } };
            var fehler = new StringBuilder();
            byte[] aus;
            Assert.Equal(0, Hilfe.Ausfuehren(Path.Combine(ordner, "Zentrale.exe"), "--vorlage dropbot://app/x", out aus, null, umgebung, fehler));
            Assert.Equal("--vorlage dropbot://app/x --fenster-da\n", Encoding.UTF8.GetString(aus));
            // 9 is SW_RESTORE, so the window is restored before it is brought forward.
            Assert.Equal("ShowWindow(0x13, 9)\nSetForegroundWindow(0x13)\n", fehler.ToString());

            // Without an open Drop Bot window nothing is touched and no --fenster-da is passed.
            File.WriteAllText(tabelle, "0x11\t" + fremder.Id + "\tChrome_WidgetWin_1\tDrop Bot\t1\t1\t96\n");
            fehler.Clear();
            // With no arguments and only the foreign window, the runtime gets an empty line and no
            // calls are logged.
            Assert.Equal(0, Hilfe.Ausfuehren(Path.Combine(ordner, "Zentrale.exe"), "", out aus, null, umgebung, fehler));
            Assert.Equal("\n", Encoding.UTF8.GetString(aus));
            Assert.Equal("", fehler.ToString());
        }
        finally
        {
            eigener.Kill();
            fremder.Kill();
        }
    }

    /// <summary>
    /// Two keepers at once: both set the icons by the window's DPI; once their window is gone,
    /// the one without a dropbot-pc-* pipe ends after about 10 s, the other keeps running.
    /// </summary>
    [Fact]
    public void SymbolHalterSetztSymboleUndEndetOhneFensterUndPipe()
    {
        var laeufe = new List<Tuple<Process, StringBuilder, string, Process>>();
        try
        {
            // One keeper runs without a pipe file and one runs with dropbot-pc-1, each with its
            // own install and browser.
            foreach (var pipe in new[] { "", "dropbot-pc-1" })
            {
                var ordner = Hilfe.Paket();
                var pipes = Directory.CreateDirectory(Path.Combine(ordner, "pipes")).FullName;
                if (pipe != "") File.WriteAllText(Path.Combine(pipes, pipe), "");
                var browser = Hilfe.Browser(Path.Combine(ordner, "daten", "fenster"));
                var tabelle = Path.Combine(ordner, "fenster.txt");
                File.WriteAllText(tabelle, "0x21\t" + browser.Id + "\tChrome_WidgetWin_1\tDrop Bot\t1\t0\t144\n");
                var fehler = new StringBuilder();
                var halter = Hilfe.Starten(Path.Combine(ordner, "Zentrale.exe"), "--symbol", fehler,
                    new Dictionary<string, string> { { "STUB_FENSTER", tabelle }, { "STUB_PIPES", pipes } });
                laeufe.Add(Tuple.Create(halter, fehler, tabelle, browser));
            }
            foreach (var lauf in laeufe)
            {
                Func<string> meldungen = () => { lock (lauf.Item2) return lauf.Item2.ToString(); };
                // Waits up to 10 s, reading fehler under the lock its handler uses.
                for (int i = 0; i < 100 && !meldungen().Contains("ICON_SMALL"); i++) Thread.Sleep(100);
                Assert.StartsWith("PostMessage(0x21, WM_SETICON, ICON_BIG, 256 px)\nPostMessage(0x21, WM_SETICON, ICON_SMALL, 32 px)\n", meldungen());
                // An empty table means the window is gone.
                File.WriteAllText(lauf.Item3, "");
            }
            var ohnePipe = laeufe[0].Item1;
            // Not ending within 8 s but ending within another 10 s brackets the roughly 10 s grace
            // period.
            Assert.False(ohnePipe.WaitForExit(8000));
            Assert.True(ohnePipe.WaitForExit(10000));
            Assert.Equal(0, ohnePipe.ExitCode);
            Assert.False(laeufe[1].Item1.HasExited);
        }
        finally
        {
            foreach (var lauf in laeufe)
            {
                // Kills surviving keepers and every fake browser, which would otherwise sleep for
                // 120 s.
                if (!lauf.Item1.HasExited) lauf.Item1.Kill();
                lauf.Item4.Kill();
            }
        }
    }
}
