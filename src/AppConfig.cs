/// <summary>
/// Holds the two settings that Configuration deserializes from config.json.
/// </summary>
public class AppConfig
{
    public string WebSocketServerAddress { get; set; }
    public string AppstoreApiUrl { get; set; }
}
