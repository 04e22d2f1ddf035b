// Stand-in for the app's backend: one WebSocket subscriber; its sends go one at a time.
using System.Net.WebSockets;

public class Subscriber
{
    static readonly TimeSpan SendTimeout = TimeSpan.FromSeconds(5);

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
            using var timeout = new CancellationTokenSource(SendTimeout);
            await socket.SendAsync(notice, WebSocketMessageType.Text, true, timeout.Token);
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

    public async Task CloseAsync()
    {
        await sending.WaitAsync();
        try
        {
            using var timeout = new CancellationTokenSource(SendTimeout);
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, timeout.Token);
        }
        catch (Exception)
        {
            socket.Abort();
        }
        finally
        {
            sending.Release();
        }
    }

    public void Abort()
    {
        socket.Abort();
    }
}
