/*
 * Keeps the app in the notification area: a tray icon with a menu, the main window it opens, and a
 * SignalR link to the local alarm hub. The constructor builds these, shows the window and starts
 * the hub connection without awaiting it. A balloon appears only when the overdue count rises, and
 * clicking it opens the window.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace Galvetro.Desktop;

public class TrayManager : IDisposable
{
    private readonly NotifyIcon _notifyIcon;
    private readonly MainForm _mainForm;
    private HubConnection? _hub;

    public TrayManager()
    {
        _notifyIcon = new NotifyIcon
        {
            Text = "Galvetro",
            Visible = true,
        };
        _notifyIcon.Icon = BuildIcon();

        var menu = new ContextMenuStrip();
        menu.Items.Add("Open Galvetro", null, (_, _) => OpenWindow());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Exit", null, (_, _) => { _notifyIcon.Visible = false; Application.Exit(); });
        _notifyIcon.ContextMenuStrip = menu;

        _notifyIcon.DoubleClick += (_, _) => OpenWindow();
        _notifyIcon.BalloonTipClicked += (_, _) => OpenWindow();

        _mainForm = new MainForm();
        OpenWindow();
        ConnectSignalR();
    }

    private void OpenWindow()
    {
        // A visible window is raised and maximized again; a hidden one, left by closing with X, is
        // shown.
        if (_mainForm.Visible)
        {
            _mainForm.BringToFront();
            _mainForm.WindowState = FormWindowState.Maximized;
        }
        else
        {
            _mainForm.Show();
        }
    }

    /// <summary>
    /// This is async void, so the constructor returns before the hub connects and cannot catch a
    /// failed start.
    /// </summary>
    private async void ConnectSignalR()
    {
        _hub = new HubConnectionBuilder()
            .WithUrl("http://localhost:5200/hubs/alarm")
            .WithAutomaticReconnect()
            .Build();

        // The closure keeps this value across updates: counts 0, 2, 2, 3 alert at 2 and 3, and a
        // drop to 1 then back to 2 alerts again.
        int prevOverdue = 0;
        _hub.On<AlarmStatus>("AlarmStatusUpdate", status =>
        {
            if (status.OverdueCount > prevOverdue)
                _notifyIcon.ShowBalloonTip(5000, "Galvetro",
                    $"{status.OverdueCount} overdue alarm(s)! Click to open.",
                    ToolTipIcon.Warning);
            prevOverdue = status.OverdueCount;
        });

        await _hub.StartAsync();
    }

    /// <summary>
    /// Drawn in code, so the tray icon does not depend on galvetro.ico.
    /// </summary>
    private static Icon BuildIcon()
    {
        const int size = 32;
        var bmp = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(bmp);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        g.Clear(Color.Transparent);

        // Gradient hexagon
        var gradient = new System.Drawing.Drawing2D.LinearGradientBrush(
            new System.Drawing.Point(0, 0),
            new System.Drawing.Point(size, 0),
            Color.FromArgb(74, 222, 128),   // green
            Color.FromArgb(59, 130, 246)    // blue
        );
        var s = (float)size;
        var points = new System.Drawing.PointF[]
        {
            new(s*0.50f, s*0.04f),  // top
            new(s*0.88f, s*0.22f),  // top right
            new(s*0.88f, s*0.72f),  // bottom right
            new(s*0.50f, s*0.96f),  // bottom
            new(s*0.12f, s*0.72f),  // bottom left
            new(s*0.12f, s*0.22f),  // top left
        };
        using var path = new System.Drawing.Drawing2D.GraphicsPath();
        path.AddPolygon(points);
        g.FillPath(gradient, path);

        // "S" mark: upper bar (right) + lower bar (left)
        g.SetClip(path);
        // Both bars are clipped to the hexagon; at 32 pixels the upper bar covers x 14.7 to 28.2,
        // the lower x 3.8 to 17.3.
        g.FillRectangle(Brushes.White, s * 0.46f, s * 0.38f, s * 0.42f, s * 0.08f);
        g.FillRectangle(Brushes.White, s * 0.12f, s * 0.54f, s * 0.42f, s * 0.08f);
        g.ResetClip();

        gradient.Dispose();

        // The icon comes from a handle made by GetHicon, so disposing the bitmap afterwards leaves
        // it intact.
        var hIcon = bmp.GetHicon();
        var icon = System.Drawing.Icon.FromHandle(hIcon);
        bmp.Dispose();
        return icon;
    }

    public void Dispose()
    {
        // Waits at most one second for the hub to close.
        _hub?.DisposeAsync().AsTask().Wait(1000);
        _notifyIcon.Dispose();
        _mainForm.Dispose();
    }
}

/// <summary>
/// Message body of AlarmStatusUpdate; only OverdueCount is read.
/// </summary>
public record AlarmStatus(int OverdueCount, int DueSoonCount, int OkCount);
