/*
 * Thrown by LoginService when the account that signed in differs from the one already stored.
 */
using System;

namespace Mellera.OnlineBackup.CommonUI.Services.Exceptions
{
    public class LoggedInToOtherAccountException : Exception
    {
        #region Constructor
        public LoggedInToOtherAccountException() { }
        #endregion
    }
}
