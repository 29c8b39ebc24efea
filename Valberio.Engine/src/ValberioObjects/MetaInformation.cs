namespace Valberio.Engine.ValberioObjects
{
    /// <summary>
    /// What a writer of a document records about itself: the writer header of a CAEX 2.15
    /// document, the source document information of a CAEX 3.0 document.
    /// </summary>
    public class MetaInformation
    {
        /// <summary>
        /// The identifier of the writing tool (2.15: WriterID, 3.0: OriginID).
        /// </summary>
        public string WriterID { get; set; }

        /// <summary>
        /// When the document was written.
        /// </summary>
        public string LastWritingDateTime { get; set; }
    }
}
