/*
 * Runs the Chrome native-messaging host end to end from a freshly unpacked install folder, passing
 * an extension origin as its argument and length-prefixed messages on standard input. A bootstrap
 * request is answered with the bridge file's text, framed the same way. Everything else must give
 * exit code 1 and no output.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

public class ChromeHostTests
{
    const string Herkunft = "chrome-extension://elcnpallbapcbklfdjnmbpbolafhpcle/";

    /// <summary>
    /// Frames json the way the host reads it: a 4-byte length in platform byte order, then the
    /// UTF-8 body. laenge overrides only the prefix, for example 40 before a 19-byte body, to build
    /// frames whose prefix is wrong.
    /// </summary>
    static byte[] Nachricht(string json, int? laenge = null)
    {
        var text = Encoding.UTF8.GetBytes(json);
        var nachricht = new byte[4 + text.Length];
        BitConverter.GetBytes(laenge ?? text.Length).CopyTo(nachricht, 0);
        text.CopyTo(nachricht, 4);
        return nachricht;
    }

    [Fact]
    public void BeantwortetDieStartanfrageMitDerBrueckendatei()
    {
        var ordner = Hilfe.Paket();
        File.WriteAllText(Path.Combine(ordner, "daten", "chrome-bruecke.json"), "{\"pipe\":\"dropbot-pc-1\"}");
        byte[] aus;
        // The expected reply is the bridge file's text framed by the same helper.
        Assert.Equal(0, Hilfe.Ausfuehren(Path.Combine(ordner, "programm", "chrome", "ChromeHost.exe"), Herkunft,
            out aus, Nachricht("{\"typ\":\"bootstrap\"}")));
        Assert.Equal(Nachricht("{\"pipe\":\"dropbot-pc-1\"}"), aus);
    }

    [Fact]
    public void LehntFremdeUndKaputteAnfragenOhneAusgabeAb()
    {
        var ordner = Hilfe.Paket();
        var host = Path.Combine(ordner, "programm", "chrome", "ChromeHost.exe");
        var bruecke = Path.Combine(ordner, "daten", "chrome-bruecke.json");
        var anfrage = Nachricht("{\"typ\":\"bootstrap\"}");
        Action<string, byte[]> abgelehnt = (herkunft, eingabe) =>
        {
            byte[] aus;
            Assert.Equal(1, Hilfe.Ausfuehren(host, herkunft, out aus, eingabe));
            Assert.Empty(aus);
        };
        // There is no bridge file yet, so even a valid request is refused.
        abgelehnt(Herkunft, anfrage);
        File.WriteAllText(bruecke, "{\"pipe\":\"dropbot-pc-1\"}");
        abgelehnt("chrome-extension://aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa/", anfrage);
        abgelehnt("", anfrage);
        abgelehnt(Herkunft, Nachricht("{\"typ\":\"anderes\"}"));
        abgelehnt(Herkunft, Nachricht("{}"));
        abgelehnt(Herkunft, Nachricht("{", 1));
        abgelehnt(Herkunft, Nachricht(new string(' ', 4097)));
        // The prefix claims 40 bytes, but input ends after 19.
        abgelehnt(Herkunft, Nachricht("{\"typ\":\"bootstrap\"}", 40));
        abgelehnt(Herkunft, Nachricht("{\"typ\":"));
        // A 1020-character pipe name makes the framed reply 1035 bytes, and the host must refuse
        // to send it.
        File.WriteAllText(bruecke, "{\"pipe\":\"" + new string('x', 1020) + "\"}");
        abgelehnt(Herkunft, anfrage);
    }
}
