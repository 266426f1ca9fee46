using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppLifecycle;
using Prefab.App.DesignSystem;
using Prefab.App.Settings;
using Prefab.App.Shell;
using Prefab.Core.Diagnostics;
using Prefab.Core.Services;
using Prefab.Platform;

namespace Prefab.App;

public partial class App : Application
{
    /// <summary>
    /// Every copy started with this key resolves to the same first registered copy, which makes it
    /// the single running instance.
    /// </summary>
    const string InstanceKey = "com.example.prefab.main";

    MainWindow? _window;
    DispatcherQueue? _dispatcher;

    public static MainWindow? Window { get; private set; }

    public App()
    {
        // The theme is applied before anything else is drawn.
        var themeOverride = DesignSheet.Parse(CommandLine());
        // A requested design sheet's own theme wins over the saved preference; without one, the
        // saved preference is used.
        Themes.ApplyAtStartup(themeOverride?.ApplicationTheme ?? new AppSettings().Current.ThemePreference);

        InitializeComponent();

        // An exception that reaches the top is logged and left to the runtime.
        UnhandledException += (_, args) =>
        {
            PrefabLog.Write($"Unhandled: {args.Exception}");
            args.Handled = false;
        };
    }

    /// <summary>
    /// Whether this copy should stand aside for one that is already running.
    /// </summary>
    public static bool RedirectedToRunningInstance()
    {
        // The first copy to register the key becomes the current one; later copies get the first
        // copy back instead.
        var registered = AppInstance.FindOrRegisterForKey(InstanceKey);
        if (registered.IsCurrent)
        {
            return false;
        }

        // Blocks until the hand-over completes, so the running copy has these arguments before
        // this one reports it should stand aside.
        registered.RedirectActivationToAsync(AppInstance.GetCurrent().GetActivatedEventArgs()).AsTask().GetAwaiter().GetResult();
        return true;
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        // Captured on the UI thread because OnRedirected is raised on another thread and needs
        // this to get back.
        _dispatcher = DispatcherQueue.GetForCurrentThread();

        // A request for the design sheet opens the sheet instead of the main window.
        var designSheet = DesignSheet.Parse(CommandLine());
        if (designSheet is not null)
        {
            DesignSheet.Open(designSheet);
            return;
        }

        // Only the main-window path listens for handed-over launches; a copy showing the design
        // sheet never subscribes.
        AppInstance.GetCurrent().Activated += OnRedirected;

        var first = ShellRequests.ParseAll(StartupArguments());
        PrefabLog.Write($"Started with {first.Count} request(s)");
        var background = first.Any(request => request is ShellRequest.StartInBackground);

        _window = new MainWindow();
        // Set before the requests are handled, since Handle drops any request while no window
        // exists.
        Window = _window;

        // Started in the background, the window is not shown.
        if (!background)
        {
            _window.Activate();
        }

        foreach (var request in first)
        {
            Handle(request);
        }
    }

    /// <summary>
    /// The command line beneath a protocol activation, where one arrived that way.
    /// </summary>
    static string[] StartupArguments()
    {
        // Anything other than a protocol activation, including missing activation data, falls back
        // to the process's own arguments.
        if (AppInstance.GetCurrent().GetActivatedEventArgs()?.Data is not Windows.ApplicationModel.Activation.IProtocolActivatedEventArgs protocol)
        {
            return CommandLine();
        }

        return new[] { protocol.Uri.AbsoluteUri };
    }

    static string[] CommandLine() => Environment.GetCommandLineArgs().Skip(1).ToArray();

    void OnRedirected(object? sender, AppActivationArguments args)
    {
        string[] arguments;

        if (args.Data is Windows.ApplicationModel.Activation.IProtocolActivatedEventArgs protocol)
        {
            // A link followed while we are already running arrives as the
            // address that was followed.
            arguments = new[] { protocol.Uri.AbsoluteUri };
        }
        else if (args.Data is Windows.ApplicationModel.Activation.ILaunchActivatedEventArgs launch)
        {
            arguments = Split(launch.Arguments);
        }
        else
        {
            arguments = Array.Empty<string>();
        }

        PrefabLog.Write("A second launch handed over: " + string.Join(" ", arguments));

        // If the queue no longer accepts work, these requests are not handled.
        _dispatcher?.TryEnqueue(() =>
        {
            foreach (var request in ShellRequests.ParseAll(arguments))
            {
                Handle(request);
            }
        });
    }

    // Takes a command line apart at unquoted spaces; ShellRequests decides
    // what the pieces mean.
    static string[] Split(string commandLine)
    {
        // For example, "C:\Prefab.exe" --open "My File" gives --open and My File. Quotes are
        // dropped and have no escape.
        var pieces = new List<string>();
        var current = new System.Text.StringBuilder();
        var quoted = false;

        foreach (var character in commandLine)
        {
            if (character == '"')
            {
                quoted = !quoted;
                continue;
            }

            if (character == ' ' && !quoted)
            {
                // Runs of spaces yield no empty pieces, and an empty "" pair yields nothing.
                if (current.Length > 0)
                {
                    pieces.Add(current.ToString());
                }

                current.Clear();
                continue;
            }

            current.Append(character);
        }

        if (current.Length > 0)
        {
            pieces.Add(current.ToString());
        }

        // A command line that starts with the program itself has it dropped.
        if (pieces.Count > 0 && pieces[0].StartsWith('-') is false && pieces[0].EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
        {
            return pieces.Skip(1).ToArray();
        }

        return pieces.ToArray();
    }

    void Handle(ShellRequest request)
    {
        var window = _window;
        if (window is null)
        {
            PrefabLog.Write("Nothing to hand that to: there is no window yet.");
            return;
        }

        Run(_ => ShellDispatcher.HandleAsync(request, window));
    }

    void Run(Func<MainWindow, Task> work)
    {
        var window = _window;
        if (window is null)
        {
            return;
        }

        // The work itself runs on the window's thread.
        _ = Task.Run(async () =>
        {
            try
            {
                // The caller never waits; any failure, including a refused enqueue, is only
                // logged.
                await window.DispatcherQueue.EnqueueAsync(() => work(window));
            }
            catch (Exception failure)
            {
                PrefabLog.Write($"That request did not finish: {failure}");
            }
        });
    }
}
