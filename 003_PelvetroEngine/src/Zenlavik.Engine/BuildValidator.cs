/*
 * Declares a validation contract whose findings come back as a sequence of error messages.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public interface IBuildValidator
    {
        IEnumerable<IErrorMessage> Validate();
    }
}
