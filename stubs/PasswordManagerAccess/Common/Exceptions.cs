// Stand-in for the PasswordManagerAccess library: the errors of a sign-in.
using System;

namespace PasswordManagerAccess.Common
{
    public class BaseException : Exception
    {
        public BaseException(string message) : base(message)
        {
        }
    }

    public class BadCredentialsException : BaseException
    {
        public BadCredentialsException(string message) : base(message)
        {
        }
    }

    public class BadMultiFactorException : BaseException
    {
        public BadMultiFactorException(string message) : base(message)
        {
        }
    }

    public class CanceledMultiFactorException : BaseException
    {
        public CanceledMultiFactorException(string message) : base(message)
        {
        }
    }
}
