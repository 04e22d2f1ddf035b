// Test helper: a fresh scene driven by the player's commands, beside the backend replacement.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Each session builds a fresh scene, optionally starts the backend first, and exposes helpers that
/// either drive the player's commands frame by frame or call the backend over HTTP.
/// </summary>
public sealed class Session : IDisposable
{
    /// <summary>
    /// The key under which the backend stores the Portfolio app's state in app_states.
    /// </summary>
    public const string PortfolioId = "6f1c2a4e-8b3d-4c57-9e21-0a7d5b3f9c10";
    /// <summary>
    /// This client is shared by every session. It targets the same host and port that StartBackend
    /// listens on.
    /// </summary>
    private static readonly HttpClient http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:5290/") };
    private readonly StringWriter log = new StringWriter();
    private WebApplication backend;

    public GameManager Game { get; private set; }

    public Session(bool mouse = false, bool withBackend = true)
    {
        // Console.SetError swaps the error writer for the whole process, so Log collects
        // everything written to standard error from now on. The assembly attribute above turns off
        // parallel tests, so two sessions never share it at once.
        Console.SetError(log);
        if (withBackend)
        {
            // The backend is started before the scene is built, so start-up can reach it. Passing
            // withBackend false lets a test start it later instead.
            StartBackend();
        }
        Game = SceneBuilder.Build(mouse);
    }

    public string Log => log.ToString();

    public void StartBackend()
    {
        // Blocking waits for StartAsync to finish, so the backend is already listening when this
        // method returns.
        Blocking(() =>
        {
            backend = Backend.Build(new[] { "--urls", "http://127.0.0.1:5290" });
            return backend.StartAsync();
        });
    }

    /// <summary>
    /// Quits the program and starts it again against the same backend.
    /// </summary>
    public void Restart(bool mouse = false)
    {
        // Only the websocket client of the old scene is shut down here. The backend keeps running
        // and keeps what was saved, so the rebuilt scene loads the same state.
        Quit();
        Game = SceneBuilder.Build(mouse);
    }

    public void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            // Each command is followed by exactly one engine frame, and its text output is
            // discarded.
            Commands.Execute(line, TextWriter.Null);
            EngineLoop.Frame();
        }
    }

    /// <summary>
    /// The `mouse` command that puts the pointer over a point of the world.
    /// </summary>
    public string MouseAt(Vector3 world)
    {
        Vector3 viewport = Game.cameraController.mainCamera.WorldToViewportPoint(world);
        // Viewport coordinates run from 0 to 1 and are scaled to a 1920x1080 screen. For example,
        // the viewport point (0.5, 0.5) becomes "mouse 960 540".
        return $"mouse {viewport.x * 1920f:0.#} {viewport.y * 1080f:0.#}";
    }

    public string Scene()
    {
        StringWriter screen = new StringWriter();
        Commands.Execute("scene", screen);
        return screen.ToString();
    }

    public void Until(Func<bool> condition, float seconds = 30f)
    {
        // If the wait times out, the failure message includes the captured error log.
        Assert.True(EngineLoop.RunUntil(condition, seconds), "timed out; log:\n" + Log);
    }

    public void StartedUp()
    {
        Until(() => Game.initHttp.appInstallationStates == AppInstallationStates.Ready, 40f);
    }

    /// <summary>
    /// Calls the backend as another client would; the result's data.
    /// </summary>
    public JsonElement Call(string method, object parameters)
    {
        // Builds a JSON-RPC 2.0 request. @params escapes the keyword so the property is named
        // params, and null parameters are serialized as null.
        string body = JsonSerializer.Serialize(new { jsonrpc = "2.0", id = 1, method, @params = parameters });
        string answer = Blocking(async () =>
        {
            HttpResponseMessage response = await http.PostAsync("rpc", new StringContent(body, Encoding.UTF8, "application/json"));
            return await response.Content.ReadAsStringAsync();
        });
        // A response with no result.data property makes GetProperty throw.
        return JsonDocument.Parse(answer).RootElement.GetProperty("result").GetProperty("data");
    }

    public JsonElement Workspace()
    {
        // Only the first workspace the backend returns is used.
        return Call("app_get_workspaces", null).GetProperty("workspaces")[0];
    }

    /// <summary>
    /// The saved window entries of the Portfolio app in the workspace.
    /// </summary>
    public JsonElement PortfolioEntries()
    {
        return Workspace().GetProperty("app_states").GetProperty(PortfolioId).GetProperty("settings");
    }

    public void Dispose()
    {
        Quit();
        if (backend != null)
        {
            Blocking(() => backend.StopAsync());
        }
    }

    private void Quit()
    {
        // Auto-reconnect is turned off before the disconnect.
        Game.initHttp._webSocketClient.SetAutoReconnect(false);
        Game.initHttp._webSocketClient.Disconnect();
    }

    private static void Blocking(Func<Task> work)
    {
        // Task.Run moves the work off the calling thread, and GetResult blocks until it ends. A
        // failure is rethrown as its own exception rather than wrapped in an AggregateException.
        Task.Run(work).GetAwaiter().GetResult();
    }

    private static T Blocking<T>(Func<Task<T>> work)
    {
        return Task.Run(work).GetAwaiter().GetResult();
    }
}
