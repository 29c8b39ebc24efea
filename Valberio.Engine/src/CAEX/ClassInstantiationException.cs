namespace Valberio.Engine.CAEX;

using System;
using System.Runtime.Serialization;

/// <summary>
/// The exception that is thrown when an instance can't be created.
/// </summary>
[Serializable]
public class ClassInstantiationException : ApplicationException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ClassInstantiationException" /> class.
    /// </summary>
    public ClassInstantiationException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClassInstantiationException" /> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public ClassInstantiationException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ClassInstantiationException" /> class with a specific message of an
    /// inner exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The inner exception.</param>
    public ClassInstantiationException(string message, Exception inner)
        : base(message, inner)
    {
    }

    /// <summary>
    ///  Initializes a new instance of the <see cref="ClassInstantiationException" /> class.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception
    /// being thrown.</param>
    /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or
    /// destination.</param>
    protected ClassInstantiationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
