/*
 * Presents one unit test module as a row of the runner. Every count and the module's status are
 * computed from the module's test list on each read, so nothing is cached between reads. Disabled
 * tests are left out of every count except DisabledCount. The runner calls Reset before a run and
 * Update after results arrive, and Update raises the change notices for each bound value and for
 * the parent's totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
  /// <summary>
  /// A unit test module in the Unit Test Runner: its tests and how many of them passed, failed or had errors in the last run.
  /// </summary>
  public class UnitTestRunnerItemContent : ContentBase
  {
    private readonly MemberContainer container;

    public override MemberContainer Container { get { return container; } }

    /// <summary>
    /// Throws if the container holds something other than a UnitTest; the runner adds only
    /// containers whose member is one.
    /// </summary>
    public UnitTest UnitTestMember { get { return (UnitTest)container.Member; } }

    public IEnumerable<UnitTestInfo> EnabledTests { get { return UnitTestMember.UnitTests.Where(u => !u.Disabled); } }

    public string Name { get { return container.Member.ToString(); } }

    public TimeSpan ElapsedTime { get; set; }

    public int TestCount { get { return EnabledTests.Count(); } }
    public int PassedCount { get { return EnabledTests.Count(t => t.TestStatus == UnitTestStatus.Passed); } }
    public int FailedCount { get { return EnabledTests.Count(t => t.TestStatus == UnitTestStatus.Failed); } }
    public int ErrorCount { get { return EnabledTests.Count(t => IsError(t.TestStatus)); } }
    public int DisabledCount { get { return UnitTestMember.UnitTests.Count(u => u.Disabled); } }

    // the state of the module: errors before failures before tests not run
    public UnitTestStatus Status
    {
      get
      {
        var tests = EnabledTests.ToList();
        // Running takes precedence over everything else, so a module shows as running while any of
        // its tests is running; with no enabled tests the status is New.
        if (tests.Any(t => t.TestStatus == UnitTestStatus.Running))
          return UnitTestStatus.Running;
        if (tests.Any(t => IsError(t.TestStatus)))
          return UnitTestStatus.Error;
        if (tests.Any(t => t.TestStatus == UnitTestStatus.Failed))
          return UnitTestStatus.Failed;
        // The count check keeps an empty module from showing as passed, since All returns true on
        // an empty list.
        if (tests.Count > 0 && tests.All(t => t.TestStatus == UnitTestStatus.Passed))
          return UnitTestStatus.Passed;
        return UnitTestStatus.New;
      }
    }

    public string ImageSource
    {
      get
      {
        switch (Status)
        {
          // Errors and failures share the red X; New and any other status get the blank image.
          case UnitTestStatus.Error:
          case UnitTestStatus.Failed:
            return UICommon.GetImageString(ImageType.RedX);
          case UnitTestStatus.Passed:
            return UICommon.GetImageString(ImageType.GreenCheck);
          case UnitTestStatus.Running:
            return UICommon.GetImageString(ImageType.UnitTestRunning);
        }
        return UICommon.GetImageString(ImageType.Blank);
      }
    }

    public UnitTestRunnerItemContent(UnitTestRunnerContent parentContent, MemberContainer container) : base(parentContent)
    {
      this.container = container;
      ViewModel = new UnitTestRunnerItemViewModel(this);
    }

    /// <summary>
    /// NotUnitTest and NotUnitTestErrorMessage count as errors, both here and in the runner's
    /// totals.
    /// </summary>
    internal static bool IsError(UnitTestStatus status)
    {
      return status == UnitTestStatus.Error || status == UnitTestStatus.NotUnitTest || status == UnitTestStatus.NotUnitTestErrorMessage;
    }

    // clears the results of the last run
    internal void Reset()
    {
      // Only enabled tests are cleared; disabled ones keep their last results.
      foreach (UnitTestInfo info in EnabledTests)
      {
        info.TestStatus = UnitTestStatus.New;
        info.ActualResult = null;
        info.ErrorMessage = null;
      }
      ElapsedTime = TimeSpan.Zero;
      Update();
    }

    // shows the results of the module's tests
    public void Update()
    {
      // Does nothing before the view model is built.
      if (ViewModel == null)
        return;
      ViewModel.OnPropertyChanged("Name");
      ViewModel.OnPropertyChanged("ImageSource");
      ViewModel.OnPropertyChanged("TestCount");
      ViewModel.OnPropertyChanged("PassedCount");
      ViewModel.OnPropertyChanged("FailedCount");
      ViewModel.OnPropertyChanged("ErrorCount");
      ViewModel.OnPropertyChanged("DisabledCount");
      ViewModel.OnPropertyChanged("ElapsedTime");
      // Also refreshes the runner's totals line, since it sums over all rows.
      ParentContent?.ViewModel?.OnPropertyChanged("TotalsText");
    }
  }
}
