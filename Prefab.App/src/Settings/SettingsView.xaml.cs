/*
 * The Settings screen: it fills a sidebar with one row per page and shows the chosen page's built
 * content beside it. Show stores a SettingsContext holding the stores and callbacks, and every
 * page drawn afterwards is built from it. Draw does nothing until Show has run. Each time the view
 * becomes visible it starts again at General, scrolled to the top. A key handler on the window's
 * root content, attached on Loaded and removed on Unloaded, turns Escape into Closed. Redraw is
 * given to the context so a page can rebuild itself while keeping its scroll position and focus.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Prefab.App.DesignSystem;
using Prefab.App.Onboarding;
using Prefab.Core.Services;
using Windows.System;

namespace Prefab.App.Settings;

/// <summary>
/// The Settings screen: a sidebar of pages and the page that is chosen. Escape closes it.
/// </summary>
public sealed partial class SettingsView : UserControl
{
    private const double PageRowHeight = 32;

    /// <summary>
    /// Created once, so the same delegate that AddHandler receives is the one RemoveHandler later
    /// gets.
    /// </summary>
    private readonly KeyEventHandler _onKey;
    private SettingsContext? _context;
    private SettingsPage _page;
    /// <summary>
    /// True only while Choose sets the sidebar selection, so OnPageSelected ignores the
    /// SelectionChanged that this raises.
    /// </summary>
    private bool _choosing;
    /// <summary>
    /// The element the key handler was added to, so StopListening removes it from that same element
    /// even if XamlRoot's content has changed since.
    /// </summary>
    private UIElement? _listeningOn;

    public SettingsView()
    {
        InitializeComponent();
        _onKey = OnWindowKey;
        ToolTipService.SetToolTip(CloseButton, SettingsWording.CloseToolTip);

        // Rows are added in SettingsWording.Pages order, which Choose relies on when it turns a
        // page into an index. Each row's Tag carries its page.
        foreach (SettingsPage page in SettingsWording.Pages)
        {
            SidebarRow row = new()
            {
                Tag = page,
                MinHeight = PageRowHeight,
                Margin = new Thickness(0, 0, 0, 2),
                Content = new SidebarItemLabel { Title = SettingsWording.Name(page), Glyph = SettingsWording.Glyph(page) }
            };
            AutomationProperties.SetName(row, SettingsWording.Name(page));
            Pages.Items.Add(row);
        }

        // Becoming visible resets the view to General, redraws it and scrolls to the top. Becoming
        // hidden changes nothing.
        RegisterPropertyChangedCallback(VisibilityProperty, (_, _) =>
        {
            if (Visibility != Visibility.Visible)
            {
                return;
            }

            _page = SettingsPage.General;
            Draw();
            // The final argument disables animation, so the jump to the top is immediate.
            Scroller.ChangeView(null, 0, null, true);
        });
        Loaded += (_, _) => Listen();
        Unloaded += (_, _) => StopListening();
    }

    public event EventHandler? Closed;

    public void Show(AppSettings settings, VariableValueStore values, Func<Task> agentChanged, TemplateStore templates, StarterTemplates starters, Action libraryChanged)
    {
        // The context receives Redraw and a lambda that reads XamlRoot when it is called, not at
        // the time Show runs.
        _context = new SettingsContext(settings, values, templates, starters, agentChanged, libraryChanged, Redraw, () => XamlRoot);
        Draw();
    }

    private void OnClose(object sender, RoutedEventArgs args) => Closed?.Invoke(this, EventArgs.Empty);

    private void Listen()
    {
        // Detaching first means a second Loaded never leaves two handlers attached.
        StopListening();
        if (XamlRoot?.Content is not { } root)
        {
            return;
        }

        _listeningOn = root;
        // With handledEventsToo false, a key that another handler has already marked handled never
        // reaches OnWindowKey.
        root.AddHandler(KeyDownEvent, _onKey, false);
    }

    private void StopListening()
    {
        _listeningOn?.RemoveHandler(KeyDownEvent, _onKey);
        _listeningOn = null;
    }

    private void OnWindowKey(object sender, KeyRoutedEventArgs args)
    {
        // The root handler sees keys for the whole window, so Escape is acted on only while
        // Settings is visible. Other keys are left unhandled.
        if (args.Key != VirtualKey.Escape || Visibility != Visibility.Visible)
        {
            return;
        }

        args.Handled = true;
        Closed?.Invoke(this, EventArgs.Empty);
    }

    private void OnPageSelected(object sender, SelectionChangedEventArgs args)
    {
        if (_choosing)
        {
            return;
        }

        // If nothing, or something other than a page row, is selected, the current page is
        // selected again rather than drawn.
        if (Pages.SelectedItem is not SidebarRow { Tag: SettingsPage page })
        {
            Choose();
            return;
        }

        // Picking the page that is already shown keeps its content and scroll position.
        if (page == _page)
        {
            return;
        }

        _page = page;
        Draw();
        Scroller.ChangeView(null, 0, null, true);
    }

    /// <summary>Selects the current page in the sidebar without reacting to it.</summary>
    private void Choose()
    {
        _choosing = true;
        try
        {
            // The position in Pages is the row index, because the constructor added rows in that
            // order.
            Pages.SelectedIndex = SettingsWording.Pages.ToList().IndexOf(_page);
        }
        finally
        {
            // Resetting the flag in finally means a failure while selecting cannot leave the view
            // ignoring every later selection.
            _choosing = false;
        }
    }

    private void Draw()
    {
        // With no context yet, which is the case before Show, nothing is drawn.
        if (_context is not { } context)
        {
            return;
        }

        Choose();
        PageTitle.Text = SettingsWording.Name(_page);
        // About is the only page built without the context. Any value not listed, including
        // General, gets the General page.
        Page.Content = _page switch
        {
            SettingsPage.Experience => ExperiencePage.Build(context),
            SettingsPage.Permissions => PermissionsPage.Build(context),
            SettingsPage.About => AboutPage.Build(),
            _ => GeneralPage.Build(context)
        };
    }

    /// <summary>Rebuilds the page, keeping the scroll position and focusing the control named <paramref name="focusName"/>.</summary>
    private void Redraw(string? focusName)
    {
        // Read before Draw swaps the content, which can reset the offset.
        double offset = Scroller.VerticalOffset;
        Draw();
        if (Page.Content is not FrameworkElement built)
        {
            return;
        }

        // Restoring waits for the new page's Loaded and then a low-priority dispatch, so the
        // scroll and focus run only after the page is in the tree.
        built.Loaded += (_, _) =>
        {
            DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () =>
            {
                Scroller.ChangeView(null, offset, null, true);
                if (focusName != null && Named(built, focusName) is { } control)
                {
                    control.Focus(FocusState.Programmatic);
                }
            });
        };
    }

    /// <summary>
    /// Depth-first search: each child is tested and then its own descendants are searched before
    /// the next sibling. The first enabled tab stop whose automation name equals name wins. The
    /// starting element itself is never tested. Returns null when nothing matches.
    /// </summary>
    private static Control? Named(DependencyObject within, string name)
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(within); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(within, i);
            if (child is Control control && control.IsEnabled && control.IsTabStop && AutomationProperties.GetName(control) == name)
            {
                return control;
            }

            if (Named(child, name) is { } found)
            {
                return found;
            }
        }

        return null;
    }
}
