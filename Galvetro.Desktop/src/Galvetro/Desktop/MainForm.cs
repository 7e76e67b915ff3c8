/*
 * Shows the locally hosted web UI in a maximized window filled by a WebView2 control. The browser
 * engine starts in the Load handler, then gets its settings and finally its address, so navigation
 * waits until it is ready. Closing by the user only hides the form, so the same window can be
 * shown again.
 */
using Microsoft.Web.WebView2.Core;

namespace Galvetro.Desktop;

public class MainForm : Form
{
    private readonly Microsoft.Web.WebView2.WinForms.WebView2 _webView;

    public MainForm()
    {
        Text = "Galvetro";
        Width = 1280;
        Height = 800;
        var icoPath = Path.Combine(AppContext.BaseDirectory, "galvetro.ico");
        if (File.Exists(icoPath)) Icon = new System.Drawing.Icon(icoPath);
        StartPosition = FormStartPosition.CenterScreen;
        WindowState = FormWindowState.Maximized;

        _webView = new Microsoft.Web.WebView2.WinForms.WebView2 { Dock = DockStyle.Fill };
        Controls.Add(_webView);

        Load += async (_, _) =>
        {
            var dataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Galvetro", "WebView2");
            // Browser data goes under local app data rather than beside the executable.
            var env = await CoreWebView2Environment.CreateAsync(null, dataFolder);
            await _webView.EnsureCoreWebView2Async(env);
            _webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            _webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            _webView.Source = new Uri("http://localhost:5200");
        };
    }

    // Hide instead of close when window X is clicked
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        if (e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            Hide();
        }
        else
        {
            // Other close reasons, such as Application.Exit, close the form normally.
            base.OnFormClosing(e);
        }
    }
}
