using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Prefab.App.DesignSystem;
using Prefab.Core.Models;

namespace Prefab.App.Globals;

/// <summary>
/// One global Placeholder in the list, with how many templates use it.
/// </summary>
public sealed record GlobalPlaceholderRow(TemplateVariable Placeholder, int UsedBy);

/// <summary>
/// One global Action in the list, with how many templates use it.
/// </summary>
public sealed record GlobalActionRow(ActionDefinition Definition, int UsedBy);
