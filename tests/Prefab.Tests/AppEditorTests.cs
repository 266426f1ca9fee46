/*
 * Tests the template editor's models with templates built in memory by Make, so no PrefabPaths
 * root or temp folder is needed. StructureModel carries the tree edits with undo and redo, the
 * clipboard, drops, and the rows shown under search, folding and ordering. PlaceholdersModel and
 * PlaceholderEdits carry the placeholders tab. NodeDetail, FolderTagChoices and FileText decide
 * what the side panel shows.
 */
using Prefab.App.Placeholders;
using Prefab.App.Structure;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;

namespace Prefab.Tests;

/// <summary>The template editor's logic: the structure canvas's model, the placeholders tab's model and edits,
/// and the words and choices the panel is drawn from. No WinUI object is made.</summary>
public sealed class AppEditorTests
{
    [Fact]
    public void Structure_AddsRenamesAndUndoesAsOneStepEach()
    {
        var docs = Make.Node("Docs");
        var model = new StructureModel(Make.Template("T", [docs, Make.Node("readme.txt", "file", "hi")]));
        // Adds go into the selected folder, so both new files end up as children of Docs.
        model.Select(docs.Id);
        var first = model.Add(NodeType.File, "a.txt", "x");
        // The same name again gets " 2" before the extension, and content is set only when one is
        // passed.
        var second = model.Add(NodeType.File, "a.txt");
        Assert.Equal(["a.txt", "a 2.txt"], TemplateTree.Find(docs.Id, model.Nodes)!.Children.Select(node => node.Name));
        Assert.Equal("x", first.FileContent);
        Assert.Null(second.FileContent);

        // The rename is trimmed and keeps the typed case. Because "A.TXT" clashes with "a.txt"
        // whatever the case, the name becomes "A 2.TXT". A blank name is refused.
        Assert.True(model.Rename(second.Id, " A.TXT "));
        Assert.Equal("A 2.TXT", TemplateTree.Find(second.Id, model.Nodes)!.Name);
        Assert.False(model.Rename(second.Id, "   "));

        // Each undo reverses one step: first the rename, then the add. Redo adds the file back.
        Assert.True(model.Undo());
        Assert.Equal("a 2.txt", TemplateTree.Find(second.Id, model.Nodes)!.Name);
        Assert.True(model.Undo());
        Assert.Null(TemplateTree.Find(second.Id, model.Nodes));
        Assert.True(model.Redo());
        Assert.NotNull(TemplateTree.Find(second.Id, model.Nodes));
    }

    [Fact]
    public void Structure_DeleteTakesAttachedActionsAndUndoBringsThemBack()
    {
        var file = Make.Node("a.txt", "file");
        var folder = Make.Node("Docs", "folder", null, file);
        var template = Make.Template("T", [folder]);
        template.NodeActions.Add(Make.Attach(file.Id));
        var model = new StructureModel(template);

        // Deleting the folder also drops the action attached to the file inside it. Deleting the
        // same id again reports false.
        Assert.True(model.Delete([folder.Id]));
        Assert.Empty(model.Nodes);
        Assert.Empty(template.NodeActions);
        Assert.False(model.Delete([folder.Id]));

        // Undo brings the attached action back along with the nodes, and redo removes it again.
        model.Undo();
        Assert.Single(template.NodeActions);
        model.Redo();
        Assert.Empty(template.NodeActions);
    }

    [Fact]
    public void Structure_CutCopyPasteAndMove()
    {
        var file = Make.Node("a.txt", "file");
        var docs = Make.Node("Docs");
        var model = new StructureModel(Make.Template("T", [docs, file]));

        model.Select(file.Id);
        model.Copy();
        model.Select(docs.Id);
        // Two pastes of one copied file give "a.txt" and "a 2.txt", each with a fresh id that
        // differs from the source.
        Assert.True(model.Paste());
        Assert.True(model.Paste());
        var pasted = TemplateTree.Find(docs.Id, model.Nodes)!.Children;
        Assert.Equal(["a.txt", "a 2.txt"], pasted.Select(node => node.Name));
        Assert.NotEqual(pasted[0].Id, pasted[1].Id);
        Assert.DoesNotContain(file.Id, pasted.Select(node => node.Id));

        model.Select(file.Id);
        // Cut takes the top-level file away, and the clipboard can still be pasted afterwards.
        model.Cut();
        Assert.Single(model.Nodes);
        Assert.True(model.CanPaste);

        // A drop on a file lands beside it; a folder cannot go inside its own branch.
        var inner = pasted[0].Id;
        var other = model.Add(NodeType.Folder, "Other");
        // Dropping a folder onto a file inside Docs puts it beside the file, so its parent becomes
        // Docs.
        Assert.True(model.Drop(other.Id, inner));
        Assert.Equal(docs.Id, TemplateTree.ParentId(other.Id, model.Nodes));
        // Other now sits inside Docs, so moving Docs into Other would put a folder in its own
        // branch, and the move is refused.
        Assert.False(model.Move(docs.Id, other.Id));

        // A row copied with its folder is carried inside the folder's copy, not copied again.
        model.SelectAll();
        // With everything selected, the clipboard holds one entry per top-level node. A file
        // selected along with its folder is not counted twice.
        model.Copy();
        Assert.Equal(model.Nodes.Count, model.Clipboard.Count);
    }

    [Fact]
    public void Structure_RowsFollowSearchFoldingAndOrder()
    {
        var deep = Make.Node("match.txt", "file");
        var shut = Make.Node("Shut", "folder", null, deep);
        shut.IsExpanded = false;
        var model = new StructureModel(Make.Template("T", [Make.Node("b.txt", "file"), shut, Make.Node("Alpha")]));

        // By default folders come before files and names are sorted without regard to case. Shut
        // is closed, so its child is not listed.
        Assert.Equal(["Alpha", "Shut", "b.txt"], model.Rows().Select(row => row.Node.Name));
        model.Order = TreeOrder.FilesFirst;
        Assert.Equal("b.txt", model.Rows()[0].Node.Name);
        // A search opens what it finds, and keeps the folders on the way to it.
        model.Search = "match";
        Assert.Equal(["Shut", "match.txt"], model.Rows().Select(row => row.Node.Name));
        model.Search = " ";
        Assert.DoesNotContain(model.Rows(), row => row.Node.Name == "match.txt");
    }

    [Fact]
    public void Placeholders_ListsOwnUndefinedGlobalsAndBuiltIns()
    {
        var client = Make.Var("client");
        // The name uses five placeholders. client and shared are the template's own, while team,
        // shared and idle are globals.
        var template = Make.Template("T", [Make.Node("{{client}} {{year}} {{due_date}} {{team}} {{shared}}")], client, Make.Var("shared"));
        var model = new PlaceholdersModel(template, Make.Resolver(), _ => null, [Make.Var("team"), Make.Var("shared"), Make.Var("idle")]);

        // Of the five, only due_date is offered as a suggestion; year is left out as well.
        Assert.Equal(["due_date"], model.Suggestions);
        // Globals are listed in the order given. team is in use, shared is covered by the
        // template's own shared, and idle is unused.
        Assert.Equal([GlobalStatus.InUse, GlobalStatus.Overridden, GlobalStatus.Unused], model.Globals.Select(entry => entry.Status));
        Assert.Equal("Used in 1 place", model.Globals[0].Label);
        Assert.Equal(Enum.GetValues<BuiltInVariable>().Length, model.BuiltIns.Count);

        // The search ignores case, so "CLI" keeps only client among the own placeholders and
        // leaves no suggestion.
        model.Search = "CLI";
        Assert.Equal([client], model.Own);
        Assert.Empty(model.Suggestions);
    }

    [Fact]
    public void Placeholders_DefineGuessesTheTypeAndRenameRefusesATakenKey()
    {
        var template = Make.Template("T", [], Make.Var("client"));
        var model = new PlaceholdersModel(template, Make.Resolver(), _ => null, []);

        // The type is guessed from the key: a key ending in email gives Email, and one ending in
        // postcode gives an Address with only the postcode part.
        Assert.Equal(VariableType.Email, model.Define("billing_email")!.Type);
        var postcode = model.Define("site_postcode")!;
        Assert.Equal(VariableType.Address, postcode.Type);
        Assert.Equal(["postcode"], postcode.AddressParts);
        // A key that is already defined gives null. AddNew picks the first free generic key,
        // placeholder_1.
        Assert.Null(model.Define("client"));
        Assert.Equal("placeholder_1", model.AddNew()!.Key);

        // A rename onto a key that is taken is refused, while a free key is accepted. MoveTo 0
        // puts the placeholder first.
        Assert.False(model.Rename(postcode.Id, "client"));
        Assert.True(model.Rename(postcode.Id, "site_zip"));
        Assert.True(model.MoveTo(postcode.Id, 0));
        Assert.Equal(postcode.Id, model.FirstId);
    }

    [Fact]
    public void PlaceholderEdits_KeepTheirRules()
    {
        var choice = Make.Var("size", "selection");
        choice.Options = ["S", "M"];
        List<string>? stashed = null;
        // Leaving Selection moves the options into the stash, and going back to Selection restores
        // them.
        PlaceholderEdits.SetType(choice, VariableType.Text, ref stashed);
        Assert.Null(choice.Options);
        PlaceholderEdits.SetType(choice, VariableType.Selection, ref stashed);
        Assert.Equal(["S", "M"], choice.Options);

        var phone = Make.Var("phone", "phone");
        PlaceholderEdits.SetPhoneStyle(phone, PhoneStyle.Digits);
        Assert.Equal(PhoneStyle.Digits, PlaceholderEdits.PhoneStyleOf(phone));
        // International is kept as a null PhoneStyle and still reads back as International.
        PlaceholderEdits.SetPhoneStyle(phone, PhoneStyle.International);
        Assert.Null(phone.PhoneStyle);
        Assert.Equal(PhoneStyle.International, PlaceholderEdits.PhoneStyleOf(phone));

        var address = Make.Var("address", "address");
        address.AddressParts = ["postcode", "country"];
        // Turning off the postcode part is refused here, and the parts stay as they were.
        Assert.False(PlaceholderEdits.SetAddressPart(address, AddressPart.Postcode, false));
        Assert.Equal(["postcode", "country"], address.AddressParts);
    }

    [Fact]
    public void Panel_ChoosesTheSheetAndOffersTags()
    {
        // The panel kind follows the selection: nothing selected, several nodes, a plain file, a
        // file with a stored asset, or a template reference.
        Assert.Equal(NodeDetailKind.None, NodeDetail.For(Array.Empty<TemplateNode>()));
        Assert.Equal(NodeDetailKind.Several, NodeDetail.For([Make.Node("a"), Make.Node("b")]));
        Assert.Equal(NodeDetailKind.EditableFile, NodeDetail.For(Make.Node("a.txt", "file")));
        var attached = Make.Node("a.docx", "file");
        attached.FileAssetId = "x";
        Assert.Equal(NodeDetailKind.OfficeFile, NodeDetail.For(attached));
        Assert.Equal(NodeDetailKind.TemplateReference, NodeDetail.For(Make.Node("T", "templateReference")));

        var tagged = Make.Node("Docs");
        // The tag "red" does not appear in lowercase. The offer gives the template's Client tag
        // with Home, Important and Work in name order, then the colour tags in a fixed order.
        tagged.SetTags([new FolderTag { Name = "Client", Color = FolderColor.None }, new FolderTag { Name = "red", Color = FolderColor.Blue }]);
        var offered = FolderTagChoices.Offered([Make.Template("T", [tagged])]).Select(tag => tag.Name).ToList();
        Assert.Equal(["Client", "Home", "Important", "Work", "Red", "Orange", "Yellow", "Green", "Blue", "Purple", "Gray"], offered);
    }

    [Fact]
    public void Panel_KeepsTypedTextOnlyWhileTheFileHoldsWhatItWasFilledWith()
    {
        // The typed text is kept only while the file still holds what the box was filled from;
        // once the file's text changes, the box shows that text.
        Assert.Equal("typed", FileText.Kept("typed", "old", "old"));
        // Refreshed from its source, undone or given a file: the box shows the file's text.
        Assert.Equal("refreshed", FileText.Kept("typed", "old", "refreshed"));
    }
}
