// Stand-in for the app's backend: one WebSocket subscriber; its sends go one at a time.
using System.Net.WebSockets;

public class Subscriber
{
    readonly WebSocket socket;
    readonly SemaphoreSlim sending = new(1, 1);

    // 0 until the socket has subscribed.
    public int Number { get; set; }

    public Subscriber(WebSocket socket)
    {
        this.socket = socket;
    }

    public async Task<bool> SendAsync(byte[] notice)
    {
        await sending.WaitAsync();
        try
        {
            await socket.SendAsync(notice, WebSocketMessageType.Text, true, CancellationToken.None);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            sending.Release();
        }
    }
}
