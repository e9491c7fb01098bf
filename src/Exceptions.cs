/*
 * Message-only exception types that let callers pick an HTTP outcome by type. The tests show
 * GetProblem choosing the status from the type: NotModifiedException gives 409 like
 * ConflictException, ServerErrorException gives 417, and CustomException gives 500, the same as a
 * plain Exception.
 */
using System;

namespace DALTATO.Exceptions
{
    public class ConflictException : Exception
    {
        public ConflictException(string message) : base(message)
        {
        }
    }

    public class DependencyException : Exception
    {
        public DependencyException(string message) : base(message)
        {
        }
    }

    public class ModelNotValidException : Exception
    {
        public ModelNotValidException(string message) : base(message)
        {
        }
    }

    public class NotExistException : Exception
    {
        public NotExistException(string message) : base(message)
        {
        }
    }

    public class NotModifiedException : Exception
    {
        public NotModifiedException(string message) : base(message)
        {
        }
    }

    public class ServerErrorException : Exception
    {
        public ServerErrorException(string message) : base(message)
        {
        }
    }

    public class UnAuthorizedException : Exception
    {
        public UnAuthorizedException(string message) : base(message)
        {
        }
    }

    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {
        }
    }
}
