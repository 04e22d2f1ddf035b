/*
 * Reads config.json from the application's folder once and hands out its settings.
 */
using System;
using System.IO;
using System.Text.Json;

public class Configuration
{
    private static readonly Lazy<Configuration> instance = new Lazy<Configuration>(() => new Configuration());

    public static Configuration Instance => instance.Value;

    private readonly AppConfig config;

    private Configuration()
    {
        string path = Path.Combine(AppContext.BaseDirectory, "config.json");
        config = JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(path));
    }

    public AppConfig GetConfig()
    {
        return config;
    }
}
