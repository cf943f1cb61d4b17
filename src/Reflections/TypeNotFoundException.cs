/*
 * Exception type with the three usual constructors (none, a message, or a message with an inner
 * exception), each passing straight through to Exception.
 */
using System;

namespace Solteto.Backend.Reflections;

public class TypeNotFoundException : Exception
{
    public TypeNotFoundException()
    {
    }

    public TypeNotFoundException(string message)
        : base(message)
    {
    }

    public TypeNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
