namespace Prefab.Core.Placeholders;

using Models;

/// <summary>
/// Ready-made placeholders a template can pick up for what it is being built for.
/// </summary>
public static class PlaceholderPresets
{

    /// <summary>The presets suited to the given kind of user.</summary>
    public static IReadOnlyList<PlaceholderPreset> For(Persona persona) => persona switch
    {
        Persona.Developer => [ProjectName, Version, PackageName, License],
        Persona.Creative => [ProjectTitle, ClientName, DeliveryDate, Dimensions],
        Persona.Writer => [DocumentTitle, Author, Genre, WordCount],
        Persona.Professional => [ClientName, MatterNumber, CaseType, Jurisdiction],
        _ => [ClientName, Version, Description, Author],
    };

    /// <summary>
    /// Keys here are written in lower case ASCII, which NormalisedKey leaves as they are, so they
    /// reach answers without normalising.
    /// </summary>
    public static PlaceholderPreset ClientName { get; } = new("client_name", "Client Name", "person", VariableType.Text, "", "Enter client name");
    public static PlaceholderPreset Version { get; } = new("version", "Version Number", "number", VariableType.Text, "1.0.0", "1.0.0");
    public static PlaceholderPreset Description { get; } = new("description", "Description", "text.alignleft", VariableType.MultilineText, "", "Enter a description");
    public static PlaceholderPreset Email { get; } = new("email", "Email Address", "envelope", VariableType.Email, "", "your@email.com");
    public static PlaceholderPreset Website { get; } = new("website", "Website URL", "link", VariableType.Url, "", "https://example.com");
    public static PlaceholderPreset Author { get; } = new("author_name", "Author Name", "person.text.rectangle", VariableType.Text, "", "Your name");
    /// <summary>
    /// Selection presets carry a fixed option list and no hint text; CreateVariable copies the list
    /// so each new placeholder can change its own.
    /// </summary>
    public static PlaceholderPreset License { get; } = new("license", "License Type", "doc.text", VariableType.Selection, "", null, ["MIT", "Apache 2.0", "GPL 3.0", "BSD 3-Clause", "ISC", "Proprietary"]);
    public static PlaceholderPreset ProjectName { get; } = new("project_name", "Project Name", "folder", VariableType.Text, "", "my-awesome-project");
    public static PlaceholderPreset PackageName { get; } = new("package_name", "Package Name", "shippingbox", VariableType.Text, "", "com.example.package");
    public static PlaceholderPreset RepoUrl { get; } = new("repo_url", "Repository URL", "arrow.triangle.branch", VariableType.Url, "", "https://github.com/user/repo");
    public static PlaceholderPreset ProjectTitle { get; } = new("project_title", "Project Title", "textformat", VariableType.Text, "", "My Creative Project");
    /// <summary>
    /// Dates carry neither a default nor hint text.
    /// </summary>
    public static PlaceholderPreset DeliveryDate { get; } = new("delivery_date", "Delivery Date", "calendar", VariableType.Date, "");
    public static PlaceholderPreset Dimensions { get; } = new("dimensions", "Dimensions", "aspectratio", VariableType.Text, "", "1920x1080");
    public static PlaceholderPreset DocumentTitle { get; } = new("document_title", "Document Title", "doc.text", VariableType.Text, "", "Untitled Document");
    public static PlaceholderPreset Genre { get; } = new("genre", "Genre", "tag", VariableType.Selection, "", null, ["Fiction", "Non-Fiction", "Academic", "Technical", "Poetry", "Other"]);
    public static PlaceholderPreset WordCount { get; } = new("word_count", "Target Word Count", "number", VariableType.Number, "", "50000");
    /// <summary>
    /// The hint shows the expected shape of a matter number, not a default value; DefaultValue
    /// stays empty.
    /// </summary>
    public static PlaceholderPreset MatterNumber { get; } = new("matter_number", "Matter Number", "number.square", VariableType.Text, "", "2024-001");
    public static PlaceholderPreset CaseType { get; } = new("case_type", "Case Type", "folder.badge.questionmark", VariableType.Selection, "", null, ["Litigation", "Corporate", "Real Estate", "Family", "Criminal", "Other"]);
    public static PlaceholderPreset Jurisdiction { get; } = new("jurisdiction", "Jurisdiction", "building.columns", VariableType.Text, "", "State/Country");

    /// <summary>Every default there is, in the order a template usually wants them.</summary>
    public static IReadOnlyList<PlaceholderPreset> All { get; } =
    [
        ClientName,
        Version,
        Description,
        Email,
        Website,
        Author,
        License,
        ProjectName,
        PackageName,
        RepoUrl,
        ProjectTitle,
        DeliveryDate,
        Dimensions,
        DocumentTitle,
        Genre,
        WordCount,
        MatterNumber,
        CaseType,
        Jurisdiction,
    ];
}

/// <summary>A default a template can typically use.</summary>
/// <param name="Key">The key the placeholder is written with.</param>
/// <param name="Label">The name shown for it.</param>
/// <param name="Icon">The symbol shown beside it.</param>
/// <param name="Type">As in <see cref="Models.TemplateVariable.Type" /></param>
/// <param name="DefaultValue">As in <see cref="Models.TemplateVariable.DefaultValue" /></param>
/// <param name="Placeholder">As in <see cref="Models.TemplateVariable.Placeholder" /></param>
/// <param name="Options">As in <see cref="Models.TemplateVariable.Options" /></param>
public sealed record PlaceholderPreset(
    string Key,
    string Label,
    string Icon,
    VariableType Type = VariableType.Text,
    string DefaultValue = "",
    string? Placeholder = null,
    IReadOnlyList<string>? Options = null)
{
    /// <summary>A placeholder ready to add to a template, carrying this preset's key, label and type.</summary>
    public TemplateVariable CreateVariable(int sortOrder) => new()
    {
        Id = Guid.NewGuid(),
        Key = Key,
        Label = Label,
        DefaultValue = DefaultValue,
        Type = Type,
        Options = Options?.ToList(),
        Placeholder = Placeholder,
        SortOrder = sortOrder,
    };
}
