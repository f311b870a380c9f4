/*
 * A cancellation flag that Cancel sets for good, since nothing here clears it.
 */
namespace Zenlavik.Engine
{
  public class Canceler
  {
    private static int idIndex;

    /// <summary>
    /// Each instance takes the next number from a static counter, which ToString shows to tell
    /// instances apart.
    /// </summary>
    private readonly int id = idIndex++;

    public Canceler(string msg = null)
    {
      Canceled = false;
      Msg = msg;
    }

    public void Cancel()
    {
      Canceled = true;
    }

    public string Msg;

    public bool Canceled { get; private set; }

    public override string ToString()
    {
      return string.Format("Canceler - {0} (ID = {1})", Canceled, id);
    }
  }
}
