/*
 * Holds the rows of one titled sidebar section. Its header properties raise PropertyChanged
 * through the collection's own notification, and only when the value actually differs.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;

namespace Prefab.App.Shell;

public sealed class SidebarSection(string title) : ObservableCollection<TemplateRow>
{
    public string Title { get; } = title;

    /// <summary>
    /// -1 means the header shows no count.
    /// </summary>
    private int _count = -1;
    public int HeaderCount
    {
        get => _count;
        set => Set(ref _count, value, nameof(HeaderCount));
    }

    private bool _isFoldable;
    public bool IsFoldable
    {
        get => _isFoldable;
        set => Set(ref _isFoldable, value, nameof(IsFoldable));
    }

    private bool _isExpanded = true;
    public bool IsExpanded
    {
        get => _isExpanded;
        set => Set(ref _isExpanded, value, nameof(IsExpanded));
    }

    private Thickness _topMargin;
    public Thickness TopMargin
    {
        get => _topMargin;
        set => Set(ref _topMargin, value, nameof(TopMargin));
    }

    /// <summary>
    /// Gives, for example, "Starters, 3", or just the title when there is no count.
    /// </summary>
    public override string ToString() =>
        HeaderCount == -1 ? Title : $"{Title}, {HeaderCount}";

    private void Set<T>(ref T field, T value, string name)
    {
        // Skipping equal values avoids raising a notification when nothing has changed.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(name));
    }
}
