using System;
using Valberio.Engine.CAEX;

namespace Valberio.Engine.Services
{
    /// <summary>
    /// The ValidationKey-Class combines a key text and the validationtype.
    /// </summary>
    public class ValidationKey : Tuple<string, ValidationTypeEnum>
    {
        /// <summary>
        /// Creates a key for a validation.
        /// </summary>
        /// <param name="key">element text or element name</param>
        /// <param name="validationType">describes the kind of validation</param>

        public ValidationKey(string key, ValidationTypeEnum validationType) : base(key, validationType)
        {
        }

        /// <summary>
        /// The key text.
        /// </summary>
        public string Key => Item1;

        /// <summary>
        /// The kind of validation.
        /// </summary>
        public ValidationTypeEnum ValidationType => Item2;
    }
}
