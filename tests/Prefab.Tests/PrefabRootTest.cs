using Prefab.Core;

namespace Prefab.Tests;

/// <summary>A test class whose tests each get Prefab's data folder (<see cref="PrefabPaths.Root" />)
/// in a fresh temp folder, set back when the test is done.</summary>
public abstract class PrefabRootTest : IDisposable
{
    private readonly string _previous = PrefabPaths.Root;

    protected PrefabRootTest() => PrefabPaths.Root = Root;

    protected string Root { get; } = Directory.CreateTempSubdirectory("prefab-test").FullName;

    public virtual void Dispose()
    {
        PrefabPaths.Root = _previous;
        Directory.Delete(Root, recursive: true);
    }
}
