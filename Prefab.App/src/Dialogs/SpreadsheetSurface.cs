using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prefab.Core.Deploy;

namespace Prefab.App.Dialogs;

/// <summary>
/// The workbook operations the app's pickers complete, in one place: choosing a file, choosing a folder, and
/// revealing files.
/// </summary>
public sealed record SpreadsheetSurface(
    Func<Task<string?>> ChooseFile,
    Func<CreateDestination.Ask, string, Task<string?>> ChooseFolder,
    Action<IReadOnlyList<string>> Reveal);
