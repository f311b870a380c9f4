using System;

namespace Zenlavik.Engine
{
  /// <summary>
  /// Keeps one live canceler per CancellerType. Asking for a new one cancels the previous canceler
  /// of that kind only.
  /// </summary>
  public class CancellerFactory
  {
    private Canceler editCancel;
    private Canceler commandCancel;
    private Canceler unitTestCancel;

    public Canceler NewCanceler(CancellerType whichCanceler)
    {
      switch (whichCanceler)
      {
        case CancellerType.Command:
          // Cancels the previous command so that only the newest command can run.
          commandCancel?.Cancel();
          // create a new canceler 
          commandCancel = new Canceler();
          return commandCancel;
        case CancellerType.Edit:
          // if a previous edit was pending, cancel it
          editCancel?.Cancel();
          // create a new canceler 
          editCancel = new Canceler();
          return editCancel;
        case CancellerType.UnitTest:
          // cancel any unit test cancelers that are still running
          unitTestCancel?.Cancel();
          // create a new canceler 
          unitTestCancel = new Canceler();
          return unitTestCancel;
        // Any kind without a case here throws, so a new CancellerType value needs its own case.
        default:
          throw new NotImplementedException();
      }
    }
  }
}
