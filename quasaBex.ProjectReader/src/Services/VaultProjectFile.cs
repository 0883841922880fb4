using System;
using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.ProjectReader.Services;

/// <summary>
/// Represents a project file stored in a vault.
/// </summary>
public class VaultProjectFile : IVaultProjectFile
{
    /// <inheritdoc/>
    public string ID { get; set; }
    /// <inheritdoc/>
    public string Name { get; set; }
    /// <inheritdoc/>
    public object Image { get; set; }
    /// <inheritdoc/>
    public DateTime LastModified { get; set; }
}
