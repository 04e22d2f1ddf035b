/*
 * Stand-in for a Vuplex web view: it keeps the address and size. A load finishes at
 * once, and since no page runs, no script result or console message ever comes back.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public class MockWebView : IWebView
    {
        public string Url { get; private set; } = "";
        public Vector2Int Size { get; private set; } = new Vector2Int(1920, 1080);

        public event EventHandler<UrlChangedEventArgs> UrlChanged;
        public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
#pragma warning disable CS0067
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessageLogged;
#pragma warning restore CS0067

        public void LoadUrl(string url)
        {
            Url = url;
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Finished, 1f));
        }

        public void Resize(int width, int height)
        {
            Size = new Vector2Int(width, height);
        }

        public Task<string> ExecuteJavaScript(string script)
        {
            return Task.FromResult<string>(null);
        }
    }
}
