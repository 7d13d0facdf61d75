/*
 * Answers one bootstrap request, and only when the caller is the extension whose id is derived
 * from its manifest key. It reads a length-prefixed JSON request from standard input and writes a
 * local JSON file back with a four-byte length prefix. Any rejection or exception gives exit code
 * 1 with no output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

/// <summary>
/// Schmale Verbindung zwischen der Erweiterung und dem Programm.
/// Sie beantwortet nur die Startanfrage der bekannten Erweiterung.
/// </summary>
internal static class ChromeHost
{
    /// <summary>
    /// Loops because Read may return fewer bytes than asked for. A zero-byte read means the stream
    /// ended early and throws, which Main turns into exit code 1.
    /// </summary>
    static byte[] Lesen(Stream stream, int n)
    {
        byte[] daten = new byte[n];
        int gelesen = 0;
        while (gelesen < n)
        {
            int schritt = stream.Read(daten, gelesen, n - gelesen);
            if (schritt == 0) throw new IOException();
            gelesen += schritt;
        }
        return daten;
    }

    static int Main(string[] args)
    {
        try
        {
            // This is the parent of the program's directory. Both the manifest path and the data
            // path are built from it.
            string programm = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            JavaScriptSerializer json = new JavaScriptSerializer();

            // Wer ruft an? Nur die bekannte Erweiterung.
            Dictionary<string, object> manifest = json.Deserialize<Dictionary<string, object>>(
                File.ReadAllText(Path.Combine(programm, "erweiterung", "manifest.json")));
            byte[] hash = SHA256.Create().ComputeHash(Convert.FromBase64String((string)manifest["key"]));
            string kennung = "";
            // Maps each of the first 16 hash bytes to two letters, one per nibble, from 'a' to
            // 'p'. For example, byte 0x3F gives "dp".
            for (int i = 0; i < 16; i++) kennung = kennung + (char)('a' + (hash[i] >> 4)) + (char)('a' + (hash[i] & 15));

            if (args.Length == 0 || args[0] != "chrome-extension://" + kennung + "/") return 1;

            Stream eingabe = Console.OpenStandardInput();
            // The length prefix is read in the machine's byte order, as BitConverter reads it.
            int laenge = BitConverter.ToInt32(Lesen(eingabe, 4), 0);
            if (laenge < 2 || laenge > 4096) return 1;

            Dictionary<string, object> anfrage = json.Deserialize<Dictionary<string, object>>(
                Encoding.UTF8.GetString(Lesen(eingabe, laenge)));
            if (!anfrage.ContainsKey("typ") || (string)anfrage["typ"] != "bootstrap") return 1;

            string datei = Path.GetFullPath(Path.Combine(programm, "..", "daten", "chrome-bruecke.json"));
            if (new FileInfo(datei).Length > 1024) return 1;

            byte[] antwort = Encoding.UTF8.GetBytes(File.ReadAllText(datei));
            Stream ausgabe = Console.OpenStandardOutput();
            // The reply prefix uses the same byte order as the request prefix.
            ausgabe.Write(BitConverter.GetBytes(antwort.Length), 0, 4);
            ausgabe.Write(antwort, 0, antwort.Length);
            ausgabe.Flush();
            return 0;
        }
        catch { return 1; }
    }
}
