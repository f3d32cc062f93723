using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts stubs/server on a free loopback port with 25 s rounds and points the game at it (and at a
// temporary PlayerPrefs file) before any game class is touched; stops it at the end.
public sealed class ServerFixture : IDisposable
{
    public static string Root { get; private set; }
    public static string BaseUrl { get; private set; }
    readonly Process server;
    readonly string prefs = Path.Combine(Path.GetTempPath(), "fungame-prefs-" + Guid.NewGuid().ToString("N") + ".json");

    public ServerFixture()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir) ?? throw new Exception("Game.sln not found");
        Root = dir;
        // GAME_LOG=file keeps what the game prints (logs, errors) for a failing run.
        if (Environment.GetEnvironmentVariable("GAME_LOG") is string log && log != "")
            Console.SetOut(new StreamWriter(log) { AutoFlush = true });
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var psi = new ProcessStartInfo("node", Path.Combine(Root, "stubs", "server", "server.js"))
        { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        psi.Environment["PORT"] = port.ToString();
        psi.Environment["ROUND_SECONDS"] = "25";
        server = Process.Start(psi);
        server.OutputDataReceived += (_, e) => { };
        server.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine("[server] " + e.Data); };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        BaseUrl = "http://127.0.0.1:" + port;
        var sw = Stopwatch.StartNew();
        while (true)
        {
            try { if (Api.Http.GetAsync(BaseUrl + "/main/game.exe").Result.IsSuccessStatusCode) break; }
            catch (Exception) when (sw.Elapsed.TotalSeconds < 20 && !server.HasExited) { System.Threading.Thread.Sleep(100); }
        }
        Environment.SetEnvironmentVariable("FUNGAME_API_URL", BaseUrl);
        Environment.SetEnvironmentVariable("FUNGAME_UPDATE_URL", BaseUrl + "/main/game.exe");
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        try { server.Kill(true); server.WaitForExit(5000); } catch (InvalidOperationException) { }
        File.Delete(prefs);
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<ServerFixture> { }

// The server as the tests see it: plain HTTP, no cookies.
public static class Api
{
    public static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseCookies = false });
    static Dictionary<string, JsonElement> users;

    public static JsonElement User(string name)
    {
        users ??= JsonDocument.Parse(File.ReadAllText(Path.Combine(ServerFixture.Root, "stubs", "server", "users.json")))
            .RootElement.EnumerateArray().ToDictionary(u => u.GetProperty("username").GetString());
        return users[name];
    }

    public static string Password(string name) => User(name).GetProperty("password").GetString();
    public static string Id(string name) => User(name).GetProperty("id").GetString();
    public static string Pin(string name) => User(name).GetProperty("pin").GetString();

    // Note: a login makes the server log out that user's open sockets.
    public static string Login(string name) =>
        Send("POST", "/api/auth/login", null, new { username = name, password = Password(name), source = "test" })
            .json.GetProperty("data").GetProperty("accessToken").GetString();

    public static (int status, JsonElement json) Send(string method, string path, string token, object body = null)
    {
        var req = new HttpRequestMessage(new HttpMethod(method), ServerFixture.BaseUrl + path);
        if (token != null) req.Headers.Add("Authorization", "Bearer " + token);
        if (body != null) req.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        HttpResponseMessage res = Http.SendAsync(req).Result;
        string text = res.Content.ReadAsStringAsync().Result;
        return ((int)res.StatusCode, text.Length > 0 ? JsonDocument.Parse(text).RootElement : default);
    }

    public static JsonElement Get(string path, string token) => Send("GET", path, token).json.GetProperty("data");

    public static decimal Balance(string token) => Get("/api/player/balance", token).GetProperty("balance").GetDecimal();

    public static JsonElement Session(string game, string token) => Get($"/api/games/{game}/sessions/active", token);
}

// Each test starts from a reset world and drives example/'s scenes as a person would.
[Collection("game")]
public abstract class GameTest
{
    static bool registered;

    protected GameTest()
    {
        EngineHost.Reset();
        if (!registered) { Scenes.Register(); registered = true; }
        PlayerPrefs.DeleteKey("UserAccessToken");
        PlayerPrefs.DeleteKey("InactivityCount");
        PlayerPrefs.Save();
    }

    // Builds the scene and runs its first frame (Start), as the player does before any input.
    protected static void Load(string scene)
    {
        EngineHost.LoadSceneNow(scene);
        EngineHost.Step();
    }

    protected static void Do(params string[] commands) { foreach (string c in commands) Commands.Execute(c); }
    protected static void Click(params string[] names) { foreach (string n in names) { Do("click " + n); EngineHost.Step(); } }
    protected static void Until(Func<bool> condition, float seconds, string what) =>
        Assert.True(EngineHost.RunUntil(condition, seconds), "timed out waiting for " + what);

    protected static GameObject Go(string name) => EngineHost.Find(name) ?? throw new Exception("no active object " + name);
    protected static string Text(string name) => EngineHost.Find(name)?.GetComponent<TMP_Text>()?.text;
    protected static string Sprite(string name) => Go(name).GetComponent<Image>().sprite?.name;
    protected static string Scene => SceneManager.GetActiveScene().name;
    protected static string Token => TokenManager.GetToken();
    protected static decimal Number(string name) => decimal.Parse(Text(name), System.Globalization.CultureInfo.InvariantCulture);

    // True when the frame loop ends by Application.Quit within that time.
    protected static bool Quits(float seconds)
    {
        var clock = Stopwatch.StartNew();
        using (new System.Threading.Timer(_ => EngineHost.Stop(), null, (int)(seconds * 1000), -1)) EngineHost.Run();
        return clock.Elapsed.TotalSeconds < seconds;
    }

    // True once the button's image has shown both its own sprite and the glow within ~2 s.
    protected static bool Flashes(string button, string glow)
    {
        var seen = new HashSet<string>();
        EngineHost.RunUntil(() => { seen.Add(Sprite(button)); return seen.Count > 1; }, 2f);
        return seen.Contains(glow) && seen.Contains(button);
    }

    // Opens the login page and waits for the end of the update check.
    protected static void LoginPage()
    {
        Load("LoginPage");
        Until(() => Text("MessageText") == "Please Now Login", 15, "the login prompt");
    }

    // Logs in through the login page and waits for the dashboard.
    protected static void LogIn(string user)
    {
        LoginPage();
        Do("type UsernameInput " + user, "type PasswordInput " + Api.Password(user), "click EnterButton");
        Until(() => Scene == "Dashboard", 10, "the dashboard after logging in as " + user);
        EngineHost.Step();
    }

    protected static void OpenGame(string user, string scene, int seconds = 12)
    {
        LogIn(user);
        EnterGame(scene, seconds);
    }

    // Takes any winnings left by an earlier test, opens the game and waits until its balance and
    // an open round with more than `seconds` left are shown.
    protected static void EnterGame(string scene, int seconds = 12)
    {
        string game = scene == "FunTarget" ? "fun_target" : "roulette";
        foreach (JsonElement w in Api.Session(game, Token).GetProperty("pending_winnings").EnumerateArray())
            Api.Send("POST", $"/api/games/{game}/sessions/{w.GetProperty("session_id").GetString()}/claim", Token);
        Load(scene);
        Until(() => Text("ScoreText") is string s && s != "" && TimerSeconds() > seconds
            && Text("InstructionText").StartsWith("Please Bet"), 60, "an open round in " + scene);
    }

    protected static int TimerSeconds() =>
        Text("TimerText") is string t && t.Contains(':') ? int.Parse(t.Split(':')[0]) * 60 + int.Parse(t.Split(':')[1]) : -1;
}
