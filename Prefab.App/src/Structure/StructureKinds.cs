namespace Prefab.App.Structure;

/// <summary>How the children of one folder are sorted on the canvas; a view, never an edit.</summary>
public enum TreeOrder { FoldersFirst, FilesFirst, NameAscending, NameDescending, ByKind }

/// <summary>Where an alias stands (<see cref="AliasWords.State"/>).</summary>
public enum AliasState { NothingChosen, ChosenOnAMac, Reachable, NotThere }

/// <summary>What an attachment refers to (<see cref="ResolvedAttachment.For"/>): its own body, this
/// template's definition, a global one, or an id neither holds.</summary>
public enum AttachmentLink { Inline, Shared, Global, Missing }

/// <summary>What re-reading one file from its original came to.</summary>
public enum FileRefreshOutcome { Updated, Unchanged, Unavailable, NoSource }

/// <summary>Which sheet the panel shows for a selection (<see cref="NodeDetail.For(IReadOnlyCollection{Prefab.Core.Models.TemplateNode})"/>).</summary>
public enum NodeDetailKind { None, Several, Folder, Alias, TemplateReference, EditableFile, OfficeFile, BinaryFile }

/// <summary>What the template page asks the window to do with the template it shows; the page's
/// part of the sidebar's row commands.</summary>
public enum TemplateCommand { Duplicate, CopyDeployLink, Export, Delete }
