using Prefab.Core.Models;

namespace Prefab.App.Placeholders;

/// <summary>
/// A placeholder as the Globals tab shows it: its declared form, and how it relates to
/// the template being read.
/// </summary>
public sealed record GlobalEntry(TemplateVariable Placeholder, GlobalStatus Status, int UsageCount = 0)
{
    /// <summary>"Used in 3 places", "Overridden here", or "Not used here".</summary>
    public string Label => Status == GlobalStatus.InUse
        ? UsageCount == 1 ? "Used in 1 place" : $"Used in {UsageCount} places"
        : Status == GlobalStatus.Overridden ? "Overridden here" : "Not used here";

    /// <summary>
    /// An empty default leaves just the status label. Otherwise the default comes first, as in
    /// "main · Used in 2 places".
    /// </summary>
    public string Subtitle => Placeholder.DefaultValue.Length == 0
        ? Label
        : Placeholder.DefaultValue + " · " + Label;

    /// <summary>
    /// The interpolated branches need five braces on each side to print "{{key}}". The first branch
    /// uses plain concatenation, where "{{" is literal.
    /// </summary>
    public string Help => Status switch
    {
        GlobalStatus.InUse => "Filled from Globals when you create from this template. " +
                              "Edit it in Globals. Click to copy {{" + Placeholder.Key + "}}.",
        GlobalStatus.Overridden => $"This template defines its own {{{{{Placeholder.Key}}}}}, which is used instead of the global.",
        _ => $"Write {{{{{Placeholder.Key}}}}} anywhere in this template and it will be filled from Globals. " +
             "Click to copy it.",
    };

    /// <summary>Dimmed when this template does not use the global.</summary>
    public bool IsDimmed => Status != GlobalStatus.InUse;
}

/// <summary>How a global stands with the template being read: used by it, defined by it as well (and
/// so overridden), or not used at all.</summary>
public enum GlobalStatus { InUse, Overridden, Unused }
