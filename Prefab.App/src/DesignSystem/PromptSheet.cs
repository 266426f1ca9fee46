/*
 * Lays out the deploy prompt and the dialogs that follow it side by side in a WinUI control, so
 * each can be inspected in one place. The constructor fills three columns: a full PromptForm built
 * from a sample model, a stack of rows each showing a refusal message, and a stack of previews, a
 * choice group and buttons that open each dialog. Every section uses one shared resolver, and the
 * deploy prompts also share a value store kept under the temp folder. Placeholder lists are
 * rebuilt on each call, so changes made for one section never reach another. Each button writes
 * the outcome of its dialog to a status line under the buttons.
 */
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Prefab.App.Dialogs;
using Prefab.App.Onboarding;
using Prefab.App.Shell;
using Prefab.App.Structure;
using Prefab.Core.Import;
using Prefab.Core.Json;
using Prefab.Core.Models;
using Prefab.Core.Placeholders;
using Prefab.Core.Services;

namespace Prefab.App.DesignSystem;

/// <summary>
/// Everything reached from the deploy prompt or the confirmations that follow it, so they
/// can be seen and judged without running four things at once.
/// </summary>
public sealed class PromptSheet : UserControl
{
    /// <summary>
    /// Status line that each dialog button overwrites with its name and outcome. It is added once,
    /// at the end of the button stack in Dialogs.
    /// </summary>
    private readonly TextBlock _said = PaneFields.Line("Nothing opened yet.", PrefabFont.Callout, "PrefabTextSecondaryBrush");
    /// <summary>
    /// One resolver is handed to every form, row, preview and prompt on the sheet, so they all
    /// resolve values the same way.
    /// </summary>
    private readonly VariableResolver _resolver = new("");
    /// <summary>
    /// Remembered values go to a file under the temp folder rather than the user's own store. The
    /// starter-templates button clears only the templates subfolder, so this file survives between
    /// runs.
    /// </summary>
    private readonly VariableValueStore _store = new(Path.Combine(Path.GetTempPath(), "prefab-design-sheet", "variable-values.json"));

    /// <summary>
    /// The Selection placeholders copy these arrays with a spread, so each placeholder gets its own
    /// options list.
    /// </summary>
    private static readonly string[] Policies = ["Auto", "Home", "Commercial"];
    private static readonly string[] Covers = ["Buildings", "Contents", "Liability"];

    public PromptSheet()
    {
        AutomationProperties.SetAutomationId(_said, "PromptSheetSaid");

        // Two fixed 380-wide columns, with the third taking whatever width is left. A child
        // without Grid.SetColumn stays in column 0.
        var layout = new Grid { ColumnSpacing = 32 };
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(380) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(380) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        layout.Children.Add(Column("Every kind of field", new PromptForm(Model(), _resolver).View));

        var refused = Column("A value refused, at its field", Refused());
        Grid.SetColumn(refused, 1);
        layout.Children.Add(refused);

        var dialogs = new StackPanel { Spacing = 24 };
        dialogs.Children.Add(Column("One field, as the Placeholders tab shows it", Previews()));
        dialogs.Children.Add(Column("A choice of one", Choices()));
        dialogs.Children.Add(Column("The dialogs", Dialogs()));
        Grid.SetColumn(dialogs, 2);
        layout.Children.Add(dialogs);

        Content = layout;
    }

    /// <summary>
    /// Puts a section header above the content, with a 12-unit gap between them.
    /// </summary>
    private static StackPanel Column(string title, FrameworkElement content) => new()
    {
        Spacing = 12,
        Children = { new SectionHeader { Title = title }, content }
    };

    // --- The sample ----------------------------------------------------------

    private static Template Sample(string name) => new()
    {
        Id = Guid.NewGuid(),
        Name = name,
        Description = "",
        Icon = "folder.fill",
        RootNodes = [],
        Variables = [],
        PostCreationActions = [],
        CreatedAt = new PrefabDate(0d),
        UpdatedAt = new PrefabDate(0d)
    };

    /// <summary>
    /// Defaults give a required Text placeholder with an empty default. Each call makes a new Guid.
    /// </summary>
    private static TemplateVariable Placeholder(string key, string label, VariableType type = VariableType.Text, string value = "", bool required = true) => new()
    {
        Id = Guid.NewGuid(),
        Key = key,
        Label = label,
        DefaultValue = value,
        Type = type,
        IsRequired = required
    };

    /// <summary>
    /// Builds a fresh template and placeholder list on every call, so each opening of the deploy
    /// prompt starts from new objects. It offers two presets: one fills five keys, and the other
    /// fills only three.
    /// </summary>
    private DeployPromptModel Model()
    {
        var template = Sample("Client Onboarding");
        // The ordinal comparer makes preset keys match placeholder keys exactly, including case.
        // The Address value is several lines joined with newlines.
        var values = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["client"] = "Acme Insurance Ltd",
            ["office_phone"] = "+44 0113 496 0000",
            ["site"] = "street: 1 Park Row\ntown: Leeds\npostcode: LS1 5HN\ncountry: GB",
            ["policy_type"] = "Auto",
            ["vin"] = "1HGCM82633A004352"
        };
        return new DeployPromptModel(
            template,
            Placeholders(),
            _store,
            _resolver,
            null,
            null,
            [new ValuePreset { Id = Guid.NewGuid(), Name = "Acme Insurance", Values = values },
             new ValuePreset { Id = Guid.NewGuid(), Name = "Bluebell Farm",
                 Values = new Dictionary<string, string>(StringComparer.Ordinal)
                 {
                     ["client"] = "Bluebell Farm",
                     ["policy_type"] = "Home",
                     ["coverage"] = "Contents"
                 } }]);
    }

    /// <summary>One of each type the prompt can be asked for, and one that a condition
    /// of its own hides - so the hidden one stops being asked for.</summary>
    private static List<TemplateVariable> Placeholders()
    {
        // The default "Auto" matches the VIN's ShowWhen value, so the VIN starts visible. The
        // second preset's "Home" would not match it.
        TemplateVariable policy = Placeholder("policy_type", "Policy Type", VariableType.Selection, "Auto");
        policy.Options = [.. Policies];

        TemplateVariable vin = Placeholder("vin", "Vehicle VIN", VariableType.Text, "");
        vin.HelpText = "On the registration document.";
        vin.ShowWhen = new Condition { Key = "policy_type", Values = ["Auto"] };
        // The pattern accepts 17 characters from digits and capitals, leaving out I, O and Q. The
        // preset VIN has 17 such characters, while "1HG" in Refused has only 3.
        vin.Validation = new ValidationRules { Pattern = @"[A-HJ-NPR-Z0-9]{17}", PatternDescription = "17 letters and digits" };

        // Starts with two of the three cover options, comma-separated, because this placeholder
        // allows several choices. It is optional here, but Refused makes a copy of it required.
        TemplateVariable coverage = Placeholder("coverage", "Coverage", VariableType.Selection, "Buildings, Liability", required: false);
        coverage.Options = [.. Covers];
        coverage.AllowsMultiple = true;

        TemplateVariable start = Placeholder("start", "Start Date", VariableType.Date, "today");

        TemplateVariable contact = Placeholder("contact", "Contact Email", VariableType.Email, "");
        contact.Placeholder = "name@example.com";

        TemplateVariable notes = Placeholder("notes", "Notes", VariableType.MultilineText, "", required: false);
        notes.HelpText = "Anything the next person should know. It goes at the top of the welcome letter.";

        TemplateVariable renewal = Placeholder("renewal", "Renewal", VariableType.Toggle, "true");
        renewal.Placeholder = "Remind me before it renews";

        return
        [
            Placeholder("client", "Client", VariableType.Text, "Acme Insurance Ltd"),
            Placeholder("office_phone", "Office Phone", VariableType.Phone, ""),
            Placeholder("site", "Site", VariableType.Address, ""),
            policy,
            vin,
            coverage,
            start,
            contact,
            notes,
            renewal
        ];
    }

    /// <summary>The same placeholders, each carrying a refused value - the prompt goes
    /// straight to which field is wrong instead of naming what is missing.</summary>
    private StackPanel Refused()
    {
        // Uses its own fresh list, so changing IsRequired below touches only this column.
        var rows = new StackPanel { Spacing = 16 };
        var variables = Placeholders();

        // Builds a row around the field for the given value, then attaches the message as that
        // field's problem.
        PromptRow Row(TemplateVariable variable, string value, string problem)
        {
            PromptRow row = new(variable, PromptField.For(variable, value, _resolver));
            row.SetProblem(problem);
            return row;
        }

        // The indexes follow the order of Placeholders: 4 is the VIN, 1 the office phone and 2 the
        // site. The value given for each is the one its message rejects.
        rows.Children.Add(Row(variables[4], "1HG", "Vehicle VIN needs to be 17 letters and digits.").View);
        rows.Children.Add(Row(variables[1], "+44 12", "Office Phone needs to be a phone number, like +44 7700 900123.").View);
        rows.Children.Add(Row(variables[2], "street: 1 Park Row\ntown: Leeds\npostcode: LS1\ncountry: GB",
            "Site: “LS1” isn't a United Kingdom Postcode - they look like SW1A 1AA.").View);

        // Index 5 is the optional coverage placeholder. Making it required and leaving it empty
        // shows the missing-value message.
        TemplateVariable required = variables[5];
        required.IsRequired = true;
        rows.Children.Add(Row(required, "", "Needed before this can be created.").View);
        return rows;
    }

    /// <summary>The lines the Placeholders tab shows beneath a placeholder.</summary>
    private StackPanel Previews()
    {
        var variables = Placeholders();
        var panel = new StackPanel { Spacing = 8 };
        // Client, start date and coverage, which show a Text, a Date and a multiple-choice
        // Selection.
        foreach (var variable in new[] { variables[0], variables[6], variables[5] })
        {
            panel.Children.Add(new Card { Content = PromptRow.Preview(variable, _resolver) });
        }
        return panel;
    }

    /// <summary>
    /// Makes one card per import mode, in the order ImportOptionsDialog.Modes lists them. All cards
    /// share one GroupName, and only the FoldersWithEmptyFiles card starts checked.
    /// </summary>
    private static StackPanel Choices()
    {
        var group = new StackPanel { Spacing = 8 };
        foreach (var (mode, name, message, glyph) in ImportOptionsDialog.Modes)
        {
            group.Children.Add(new ChoiceCard
            {
                Title = name,
                Message = message,
                Glyph = glyph,
                GroupName = "PromptSheetChoice",
                IsChecked = mode == ImportContentMode.FoldersWithEmptyFiles
            });
        }
        return group;
    }

    // --- The page's parts ----------------------------------------------------

    private StackPanel Dialogs()
    {
        var buttons = new StackPanel { Spacing = 8 };

        // Adds a left-aligned button that runs the given dialog against this control's XamlRoot.
        // XamlRoot is read at click time, when the control is already in the visual tree.
        void Open(string name, Func<XamlRoot, Task<string>> open)
        {
            PrefabButton button = new() { Content = name, HorizontalAlignment = HorizontalAlignment.Left };
            button.Click += async (_, _) =>
            {
                // The status reads "open" while the dialog awaits, then gets replaced by its
                // result.
                _said.Text = $"{name}: open";
                _said.Text = $"{name}: {await open(XamlRoot)}";
            };
            buttons.Children.Add(button);
        }

        Open("Deploy prompt", async root =>
        {
            var values = await DeployPrompt.AskAsync(
                root,
                Model(),
                _resolver,
                @"C:\Users\Jordan\Documents\Clients");
            // Null means the prompt was cancelled. Otherwise the pairs are joined as "key=value;
            // ", and any newline becomes " / " so multi-line values stay on one line, for example
            // "a\nb" becomes "a / b".
            return values == null ? "cancelled" : string.Join("; ", values.Select(pair => $"{pair.Key}={pair.Value.Replace("\n", " / ", StringComparison.Ordinal)}"));
        });

        Open("Long deploy prompt", async root =>
        {
            // Fifteen Text fields, field_1 to field_15, each with a line of help to make the
            // prompt long. Only field_15 is required, because index == 15 is passed as the
            // required flag.
            var more = Enumerable.Range(1, 15).Select(index => Placeholder(
                $"field_{index}", $"Field {index}", VariableType.Text, "", index == 15)).ToList();
            foreach (var field in more)
            {
                field.HelpText = "A line of help under the field, as most of these have.";
            }
            // Unlike Model, this passes null where Model passes its presets.
            var values = await DeployPrompt.AskAsync(
                root,
                new DeployPromptModel(Sample("Fifteen Placeholders"), more, _store, _resolver, null, null, null),
                _resolver,
                @"C:\Work");
            return values == null ? "cancelled" : $"created with {values.Count} values";
        });

        // A true answer is reported as "delete", and anything else as "cancelled".
        Open("Delete confirmation", async root =>
            await DeleteConfirmation.AskAsync(root, "Client Shoot") ? "delete" : "cancelled");

        // A null result is reported as cancelled or unchanged.
        Open("Rename", async root =>
            await TemplateRename.AskAsync(root, "Client Shoot", isStarter: true) ?? "cancelled or unchanged");

        Open("Import options", async root =>
        {
            var options = await ImportOptionsDialog.AskAsync(
                root,
                "Brand Refresh");
            // Reports the chosen content mode and whether hidden files were included.
            return options == null
                ? "cancelled"
                : $"{options.ContentMode}, hidden {options.IncludeHiddenFiles}";
        });

        // Shows a summary message together with two reports of different kinds.
        Open("Import summary", async root =>
        {
            await MessageDialog.ShowAsync(
                root,
                "Imported 'Site Launch'",
                "1 embedded template included\n2 included files added",
                [
                    new PrefabReport(
                        ReportKind.Warning,
                        "The alias “Shared” in “Site Launch” points at \\\\studio-nas\\clients, which is on another computer (studio-nas). Creating from this template makes this PC look for it."),
                    new PrefabReport(
                        ReportKind.NotOnWindows,
                        "“02 Selects” has a Finder tag, which Windows does not apply.")
                ],
                null,
                "OK");
            return "closed";
        });

        // Passes no message text, only a single failure report.
        Open("Could not create", async root =>
        {
            await MessageDialog.ShowAsync(
                root,
                "Could not create the folders",
                null,
                [
                    new PrefabReport(ReportKind.Failure, "Vehicle VIN needs to be 17 letters and digits.")
                ],
                null,
                "OK");
            return "closed";
        });

        // A true result is reported as "choose where", and false as "cancelled".
        Open("Spreadsheet summary", async root =>
        {
            var create = await MessageDialog.ShowAsync(
                root,
                "Create 3 from “Awards”?",
                "Columns used: Category → {{category}}, Entry → {{entry}}\n\nNot used: Notes\n\nSkipped:\nRow 4: Entry is empty",
                null,
                "Choose Where…",
                "Cancel");
            return create ? "choose where" : "cancelled";
        });

        // Seven templates, the last with an empty description, so the picker shows both cases.
        Open("Embed a template", async root =>
        {
            var templates = new[]
            {
                ("Podcast Episode", "A session folder, with every take named as it lands"),
                ("Matter Folder", "Correspondence, pleadings and billing for a new matter"),
                ("Client Onboarding", "A client folder named by site postcode, with a welcome letter"),
                ("React App", "Vite + React project, ready to run"),
                ("Node.js Project", "Basic Node.js project structure"),
                ("Swift Package", "Swift Package Manager project structure"),
                ("Photo Shoot", "")
            }.Select(pair =>
            {
                // Sample leaves the description empty, so it is set here from the pair.
                var template = Sample(pair.Item1);
                template.Description = pair.Item2;
                return template;
            }).ToList();
            var picked = await EmbeddedTemplatePicker.ChooseAsync(root, templates);
            return picked?.Name ?? "cancelled";
        });

        Open("Embed, nothing to offer", async root =>
        {
            // Opens the picker with an empty list, to show how it looks with nothing to choose.
            var picked = await EmbeddedTemplatePicker.ChooseAsync(root, Array.Empty<Template>());
            return picked?.Name ?? "cancelled";
        });

        Open("Add starter templates", async root =>
        {
            // A library of its own under the temp folder, like the values above, so what is added
            // here never reaches the user's templates. It starts empty each time, so there is
            // always something to offer.
            var folder = Path.Combine(Path.GetTempPath(), "prefab-design-sheet");
            // The settings file sits beside the templates folder and is not deleted, so it
            // persists between clicks.
            var settings = new AppSettings(Path.Combine(folder, "settings.json"));
            var templates = Path.Combine(folder, "templates");
            if (Directory.Exists(templates)) Directory.Delete(templates, recursive: true);
            var library = new TemplateStore(templates, settings: settings);
            // A true result means templates were added. False covers both cancelling and having
            // nothing to offer.
            return await Welcome.OfferStartersAsync(root, settings, library, new StarterTemplates()) ? "added" : "cancelled or nothing to offer";
        });

        // Adding the status line last puts it below every button.
        buttons.Children.Add(_said);
        return buttons;
    }
}
