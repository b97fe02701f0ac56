/*
 * Stand-in for the Vuplex webview the game's web UI runs in: it prints each script it is given
 * (a long one as its first line and its length) and keeps them.
 */
namespace Vuplex.WebView
{
    public interface IWebView
    {
        void ExecuteJavaScript(string javaScript, Action<string>? callback);
    }

    public sealed class CanvasWebViewPrefab
    {
        public IWebView WebView { get; } = new PrintingWebView();
    }

    public sealed class PrintingWebView : IWebView
    {
        private const int LongScript = 400;

        public List<string> Scripts { get; } = new();

        public void ExecuteJavaScript(string javaScript, Action<string>? callback)
        {
            Scripts.Add(javaScript);
            var firstLine = javaScript.Split('\n')[0];
            Console.WriteLine(javaScript.Length > LongScript || firstLine.Length < javaScript.Length
                ? $"[webview] {firstLine} ... ({javaScript.Length} chars)"
                : $"[webview] {javaScript}");
        }
    }
}
