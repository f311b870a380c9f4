namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// PelvetroDocument interface used for cross project referencing
  /// </summary>
  public interface IDocument
  {
    /// <summary>
    /// Module settings of the document, exposed for use across projects.
    /// </summary>
    ModuleSettings ModuleSettings { get; }
  }
}
