/*
 * Stand-in for the Vuplex.WebView plugin's WebViewPrefab: a component that makes its web view in
 * Start. No browser runs and nothing is drawn.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public class WebViewPrefab : MonoBehaviour
    {
        public bool isActive;

        public bool ClickingEnabled { get; set; } = true;
        public bool HoveringEnabled { get; set; } = true;
        public bool ScrollingEnabled { get; set; } = true;

        public IWebView WebView => webView;

        [NonSerialized] private IWebView webView;
        [NonSerialized] private TaskCompletionSource<bool> initialized;

        /// <summary>
        /// Completes once Start has made the web view; callers that await it resume on the frame
        /// loop, after Start.
        /// </summary>
        public Task WaitUntilInitialized()
        {
            return Initialized.Task;
        }

        private TaskCompletionSource<bool> Initialized => initialized ??= new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        private void Start()
        {
            webView = new MockWebView();
            Initialized.TrySetResult(true);
        }
    }
}
