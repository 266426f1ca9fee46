/*
 * An exception carrying only a message, with no inner exception.
 */
using System;

namespace Prefab.Core.Deploy;

public sealed class DeployException : Exception
{
    public DeployException(string message)
        : base(message)
    {
    }
}
