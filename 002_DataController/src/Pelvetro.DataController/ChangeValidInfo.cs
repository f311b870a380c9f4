/*
 * Gathers the errors of one validation check together with a user-cancel flag; the result is valid
 * only when neither is present, and Message keeps the text of the latest error.
 */
using System.Collections;
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class ChangeValidInfo
    {
    readonly List<IErrorMessage> errorList = new();

    public bool Cancelled;
    public bool Error => errorList.Count > 0;
    public bool Valid => !Cancelled && !Error;
    public ValidateCommand Command;
    public string Message;

    public void Add(IErrorMessage errorMsg)
      {
      errorList.Add(errorMsg);
      Message = errorMsg.Text;
      }

    /// <summary>
    /// A public GetEnumerator is enough for foreach to walk the errors in the order they were
    /// added.
    /// </summary>
    public IEnumerator<IErrorMessage> GetEnumerator()
      {
      return errorList.GetEnumerator();
      }
    }
  }
