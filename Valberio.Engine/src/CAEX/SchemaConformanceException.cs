namespace Valberio.Engine.CAEX;

using System;
using System.Runtime.Serialization;

/// <summary>
/// The exception that is thrown when a caex instance violates rules defined by its schema.
/// </summary>
[Serializable]
public class SchemaConformanceException : ApplicationException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SchemaConformanceException" /> class.
    /// </summary>
    public SchemaConformanceException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SchemaConformanceException" /> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public SchemaConformanceException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SchemaConformanceException" /> class with a specific message of an
    /// inner exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The inner exception.</param>
    public SchemaConformanceException(string message, Exception inner)
        : base(message, inner)
    {
    }

    /// <summary>
    ///  Initializes a new instance of the <see cref="SchemaConformanceException" /> class.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception
    /// being thrown.</param>
    /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or
    /// destination.</param>
    protected SchemaConformanceException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
