/*
 * Stand-in for the Vuplex.WebView plugin's IWebView: the members the project uses.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        string Url { get; }
        Vector2Int Size { get; }

        event EventHandler<UrlChangedEventArgs> UrlChanged;
        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        event EventHandler<ConsoleMessageEventArgs> ConsoleMessageLogged;

        void LoadUrl(string url);
        void Resize(int width, int height);
        Task<string> ExecuteJavaScript(string script);
    }
}
