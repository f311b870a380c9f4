/*
 * Gathers error messages and a cancel flag from one validation, so callers check Valid to decide
 * whether a change may proceed.
 */
using System.Collections.Generic;
using Zenlavik.Engine;

namespace Zenlavik.DataController {
	public class ChangeValidInfo {
		readonly List<IErrorMessage> errorList = new List<IErrorMessage>();

		public bool Cancelled;
		public ValidateCommand Command;

		public string Message;
		public bool Error => errorList.Count > 0;
		public bool Valid => !Cancelled && !Error;

		public void Add(IErrorMessage errorMsg) {
			errorList.Add(errorMsg);
			// Message keeps only the text of the most recently added error.
			Message = errorMsg.Text;
		}

		/// <summary>
		/// Lets callers walk the errors with foreach.
		/// </summary>
		public IEnumerator<IErrorMessage> GetEnumerator() {
			return errorList.GetEnumerator();
		}

	}
}
