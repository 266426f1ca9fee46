using System;
using System.Linq;
using Prefab.App.DesignSystem;
using Prefab.App.Dialogs;
using Prefab.App.Placeholders;
using Prefab.App.Shell;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;
using Prefab.Platform;
using WinRT;

// Entry point of the unpackaged WinUI 3 application. `Application.Start` boots the Windows App
// SDK runtime and the XAML layer, then constructs the `App` instance declared in `App.xaml.cs`.
// The COM wrappers must be initialised first so that XAML can host the generated bindings, and a
// dispatcher queue synchronisation context must be installed so that awaiting a task continues on
// the UI thread rather than the thread pool.
namespace Prefab.App;

/// <summary>
/// Entry point for the WinUI 3 application. Boots the Windows App SDK runtime and the XAML
/// layer, then hands control to the generated <c>App</c> instance declared in
/// <c>App.xaml.cs</c>.
/// </summary>
public static class Program
{
    /// <summary>
    /// Application entry point. The arguments are read from the process command line, without
    /// the path of the executable.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        var args = System.Environment.GetCommandLineArgs().Skip(1).ToArray();

        // Start capturing the log before anything else runs.
        new LogFile(null).Capture();

        var parsed = DesignSheet.Parse(args);
        // A parsed design sheet makes this process open its own interface even when another copy
        // is already running.
        var handoff = parsed != null;

        // When a design sheet was parsed from the arguments, shell integration and the
        // redirect to a running instance are skipped.
        if (!handoff && ShellIntegration.Handle(args))
        {
            // Returning here exits without opening any window.
            return;
        }

        if (!handoff && App.RedirectedToRunningInstance())
        {
            return;
        }

        DateFormatTranslator.Writer = WindowsIcu.Open();

        PromptPreview.Field = request =>
        {
            // The resolver is passed as null when it is not a VariableResolver.
            var field = PromptField.For(
                request.Variable,
                request.StartsWith,
                request.Resolver as VariableResolver);

            foreach (var control in field.Controls)
            {
                // Preview controls are kept out of the keyboard tab order, so Tab moves past the
                // preview instead of into it.
                control.IsTabStop = false;
            }

            return field.View;
        };

        global::WinRT.ComWrappersSupport.InitializeComWrappers();
        global::Microsoft.UI.Xaml.Application.Start(parameters =>
        {
            var context = new global::Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(
                global::Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());

            // Installed before App is constructed, so awaits begun during construction already
            // resume on the UI thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);

            new App();
        });
    }
}
