namespace Valberio.Engine.CAEX
{
    /// <summary>
    /// VerifySignature returns a nullable bool, so callers must handle null separately from false.
    /// </summary>
    public interface IDigitalSigned : ICAEXObject
    {
        /// <summary>
        /// Verifies the signature.
        /// </summary>
        /// <param name="publicKey"></param>
        /// <returns></returns>
        bool? VerifySignature(string publicKey = null);

        /// <summary>
        /// Verifies the signature in the document using the given publicKey. There is no need for the document to contain a signatureInformation.
        /// </summary>
        /// <param name="signature"></param>
        /// <param name="publicKey"></param>
        /// <returns></returns>
        bool? VerifySignature(string signature, string publicKey);
    }



    /// <summary>
    /// When document is null, CreateClassInstance falls back to this object's document.
    /// </summary>
    public interface IInstantiable : ICAEXObject
    {
        /// <summary>
        /// Creates a new object for the passed document, that is an instance copy of this object.
        /// </summary>
        /// <param name="document">The new instance should be created in. When this parameter is null, the parameter of this will be used.</param>
        /// <returns></returns>
        CAEXWrapper CreateClassInstance(CAEXDocument document = null);
    }

    public interface IInstance
    {
        bool UpdateInstance();
    }

    /// <summary>
    /// Class is constrained to IInstantiable, so an instance always refers to something that can
    /// create instances.
    /// </summary>
    public interface IInstance<T> : IInstance
        where T : IInstantiable
    {
        T Class { get; set; }
    }
}
