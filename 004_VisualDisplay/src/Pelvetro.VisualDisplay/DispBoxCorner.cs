namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// List of corners for small boxes which are associated with larger expressions/objects.
  /// </summary>
  public enum DispBoxCorner
  {
    /// <summary>
    /// Top left.
    /// </summary>
    TL,
    /// <summary>
    /// Top middle.
    /// </summary>
    TM,
    /// <summary>
    /// Top right.
    /// </summary>
    TR,
    /// <summary>
    /// Middle left.
    /// </summary>
    ML,
    /// <summary>
    /// Middle middle.
    /// </summary>
    MM,
    /// <summary>
    /// Middle right.
    /// </summary>
    MR,
    /// <summary>
    /// Bottom left.
    /// </summary>
    BL,
    /// <summary>
    /// Bottom middle.
    /// </summary>
    BM,
    /// <summary>
    /// Bottom right.
    /// </summary>
    BR,
    /// <summary>
    /// Center left.
    /// </summary>
    CL,
    /// <summary>
    /// Center right.
    /// </summary>
    CR
  }

  /// <summary>
  /// Arrow direction modifier.
  /// </summary>
  public enum ArrowDir
  {
    /// <summary>
    /// Points upwards.
    /// </summary>
    ar_Up,
    /// <summary>
    /// Points downwards.
    /// </summary>
    ar_Dn,
    /// <summary>
    /// Points left.
    /// </summary>
    ar_Left,
    /// <summary>
    /// Points right.
    /// </summary>
    ar_Right
  }
}
