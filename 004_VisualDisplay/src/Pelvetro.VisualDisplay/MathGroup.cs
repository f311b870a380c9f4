namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// The type of math group this is.
  /// </summary>
  public enum MathGroupType
  {
    /// <summary>
    /// Normal is zero, the value of an unset field.
    /// </summary>
    Normal,
    List,
    Mirror,
    Dynamic,
  }
}
