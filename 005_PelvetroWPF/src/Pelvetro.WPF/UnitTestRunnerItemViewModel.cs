/*
 * Exposes one runner row to the view by reading each value from its content when asked. The
 * content's Update raises the change notices that make the view read these values again.
 */
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
  /// <summary>
  /// A row of the Unit Test Runner: a unit test module and the results of its tests.
  /// </summary>
  public class UnitTestRunnerItemViewModel : ViewModelBase
  {
    private readonly UnitTestRunnerItemContent content;

    public override ContentBase Content { get { return content; } }

    public MemberContainer Container { get { return content.Container; } }

    public string Name { get { return content.Name; } }
    public string ImageSource { get { return content.ImageSource; } }
    public int TestCount { get { return content.TestCount; } }
    public int PassedCount { get { return content.PassedCount; } }
    public int FailedCount { get { return content.FailedCount; } }
    public int ErrorCount { get { return content.ErrorCount; } }
    public int DisabledCount { get { return content.DisabledCount; } }
    /// <summary>
    /// Formats the time with two decimals; for example, 1.5 seconds shows as "1.50 s".
    /// </summary>
    public string ElapsedTime { get { return string.Format("{0:F2} s", content.ElapsedTime.TotalSeconds); } }

    public UnitTestRunnerItemViewModel(UnitTestRunnerItemContent content)
    {
      this.content = content;
    }
  }
}
