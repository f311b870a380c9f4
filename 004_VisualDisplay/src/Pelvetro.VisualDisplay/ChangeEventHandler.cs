namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Method that is called when a change event occurs.
  /// </summary>
  public delegate void ChangeEventHandler();
}
