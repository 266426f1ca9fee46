namespace Prefab.App.DesignSystem;

/// <summary>A state pinned against the pointer and keyboard focus, so the design sheet can show it still.</summary>
public enum PrefabForcedState { None, Hover, Pressed, Focus }

/// <summary>What a PrefabButton is for; each role has its own look (PrefabButton.LookState).</summary>
public enum PrefabButtonRole { Secondary, Primary, Quiet, Toolbar, Destructive, Link }

/// <summary>A PrefabButton's height and padding (ButtonMetrics).</summary>
public enum PrefabButtonSize { Regular, Small, Large }

/// <summary>A SectionHeader's type: a small uppercase overline, or a heading.</summary>
public enum SectionHeaderKind { Overline, Heading }

/// <summary>An InlineTip's tone. The names are also its visual-state names.</summary>
public enum InlineTipKind { Info, Warning }

/// <summary>A FormRow's layout: the control under its title, or at the row's trailing end.</summary>
public enum FormRowLayout { Stacked, Trailing }

/// <summary>How a sidebar row is lit: not at all, selected in the focused list of the active window (Key),
/// selected in a list without focus, or selected in an inactive window. The names are visual-state names.</summary>
public enum SidebarRowEmphasis { None, Key, Selected, Inactive }
