/*
 * Four progress states, Pending, InProgess, Complete and Invalid, with no attached behavior.
 */
namespace Zenlavik.Engine
{
    #region DeclaredObjDefStatus Enumeration
        public enum DeclaredObjDefStatus 
        {
            Pending,
            InProgess,
            Complete,
            Invalid
        }
        #endregion
}
