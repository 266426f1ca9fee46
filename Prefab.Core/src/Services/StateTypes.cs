/*
 * Immutable records that services return: kind-tagged report messages, deploy and archive-import
 * outcomes with their tallies, stored asset identity and size, and captured command output with a
 * timeout flag.
 */
namespace Prefab.Core.Services;

using System.Collections.Generic;
using Prefab.Core.Models;

/// <summary>
/// Being a readonly record struct, a report compares by value and is copied without a heap
/// allocation.
/// </summary>
public readonly record struct PrefabReport(ReportKind Kind, string Message);
public sealed record DeployResult(bool Success, string? CreatedPath, IReadOnlyList<PrefabReport> Reports);
public sealed record ImportedArchive(IReadOnlyList<Template> Templates, int AssetsInstalled, IReadOnlyList<string> MissingAssets, int GlobalPlaceholdersInstalled, int GlobalActionsInstalled, int DependenciesIncluded, IReadOnlyList<PrefabReport> Reports);
public readonly record struct StoredAsset(string Id, long Size);
public sealed record CommandResult(int ExitCode, string StandardOutput, string StandardError, bool TimedOut);
