using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Interface for classes which converts an expression from one class to another and counts the number of conversions
  /// </summary>
  public interface IClassConverter
  {
    /// <summary>
    /// Converts one class to another
    /// </summary>
    /// <param name="classExpr">Class to convert from</param>
    /// <returns>Class to convert to</returns>
    MathOnlyObj ConvertClass(MathOnlyObj classExpr);
  }
}
