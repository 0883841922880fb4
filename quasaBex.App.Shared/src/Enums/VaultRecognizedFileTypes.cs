namespace quasaBex.App.Shared.Enums;
/// <summary>
/// Used to specify the extensions for which it's allowed to enqueue files to a given futur project folder
/// </summary>
public enum VaultRecognizedFileTypes
{
  /// <summary>
  /// Values run 0 to 10 in order; UnsupportedFileTypes is last.
  /// </summary>
  Embroidery,
  EmbroideryEncrypted,
  Bmp,
  Images,
  Stitches,
  ProjectCreatorFiles,
  VectorImages,
  CraftingProjects,
  CraftingProjectsEncrypted,
  Quilting,
  UnsupportedFileTypes
}
