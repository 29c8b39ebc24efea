using System;
using System.Linq;
using System.Xml.Linq;
using Valberio.Engine.Adapter;
using Valberio.Engine.CAEX;
using Valberio.Engine.CAEX.Extensions;
using Valberio.Engine.ValberioObjects.Extensions;
using Valberio.Engine.Services.Interfaces;
using Valberio.Engine.Xml;
using Valberio.Engine.Xml.Extensions;
using System.Xml;
using System.Globalization;
using Valberio.Engine.ValberioObjects;

namespace Valberio.Engine.Services
{
    /// <summary>
    /// A validation result for an invalid element, offering the available repair options.
    /// </summary>
    public class ValidationElement : IValidationResult
    {
        ValidationKey validationKey;

        /// <summary>
        /// Text used when a validation result has not been repaired.
        /// </summary>
        public const string NOT_REPAIRED = "not repaired";

        /// <summary>
        /// Creates a validation result for an element.
        /// </summary>
        /// <param name="element">the element that failed the validation</param>
        /// <param name="validationKey">the key text and the kind of validation</param>
        internal ValidationElement(XElement element, ValidationKey validationKey)
        {
            Element = element;
            this.validationKey = validationKey;
        }

        /// <summary>
        /// Checks the element again.
        /// </summary>
        /// <returns>true if the name is unique now or the path reference is empty or can be resolved</returns>
        public bool ReValidate()
        {
            // A name-definition result is judged only on name uniqueness, even if a path-reference
            // flag is also set; the path check below is reached only when this flag is clear.
            if ((AvailableRepairOptions & RepairTypeEnum.NameDefinitionOption) != 0)
            {
                IUniqueName unique;
                // The unique-name service is registered only for the duration of this check and
                // released right after, so nothing stays registered between calls.
                ServiceLocator.BeginService(UniqueNameService.Register, out unique);

                // If no service could be begun, isUnique stays null and the result counts as not
                // unique.
                bool? isUnique = unique?.IsUniqueCAEXName(Element);

                ServiceLocator.EndService(UniqueNameService.UnRegister, unique);
                return isUnique.GetValueOrDefault();
            }

            // Results offering neither name nor path repairs cannot be checked again and always
            // report false.
            if ((AvailableRepairOptions & RepairTypeEnum.PathReferenceOption) == 0)
            {
                return false;
            }

            string reference = Element.Attribute(ValidatedAttribute)?.Value;
            // An absent or empty reference counts as valid; otherwise the path must resolve within
            // the same document.
            return string.IsNullOrEmpty(reference) || ServiceLocator.QueryService.FindByPath(Element.CaexDocument(), reference, true) != null;
        }

        /// <summary>
        /// The available repair options.
        /// </summary>
        public RepairTypeEnum AvailableRepairOptions { get; internal set; }

        /// <summary>
        /// Get the Caex-Element of the validation element
        /// </summary>
        public CAEXBasicObject CAEXElement { get { return Element.CreateCAEXWrapper() as CAEXBasicObject; }  }
		
		
		/// <summary>
		/// Original element with validation failed
		/// </summary>
		public XElement Element { get; }
		
		/// <summary>
        /// Is the repair result for the validationkey
        /// </summary>
        public string RepairResult { get; private set; }

        /// <summary>
        /// The validation sets the text with the referenced element.
        /// </summary>
        public string ValidatedAttribute { get; set; }

        /// <summary>
        /// Message sets the brief validation description ~ max 120 symbols.
        /// </summary>
        public string ValidationInformation { get; set; }

        /// <summary>
        /// LongDescription contains all available Information from the ExceptionException.
        /// </summary>
        public string LongDescription { get; set; }

        /// <summary>
        /// ValidationType of for the Validation
        /// </summary>
        public ValidationTypeEnum ValidationType { get { return validationKey.ValidationType; } }

        /// <summary>
        /// Repair the name of an element and store the result in the RepairResult property
        /// </summary>
        /// <param name="repairOption">specifies how to repair: GenerateXmlName encodes the name according to XML rules,
        /// otherwise a name that is unique in respect to the XML parent is set if the current name is not unique
        /// </param>
        /// <returns>Repair was successful</returns>
        internal bool RenameElement(RepairTypeEnum repairOption)
        {
            // Only CAEX objects carry a Name that can be changed; any other wrapper leaves the
            // element untouched and reports failure.
            CAEXObject element = CAEXElement as CAEXObject;
			
			if (element == null) return false;
			
            bool repairResult = true;

			IUniqueName unique;
			ServiceLocator.BeginService(UniqueNameService.Register, out unique);
			
            // XML encoding takes precedence over making the name unique; when this flag is set no
            // uniqueness check is made.
            if (repairOption.HasFlag(RepairTypeEnum.GenerateXmlName))
            {
                element.Name = XmlConvert.EncodeName(element.Name);
                this.RepairResult = "Element's name changed to " + element.Name;
            }
            else if (unique != null && !string.IsNullOrEmpty(element.Name) && unique.IsUniqueCAEXName(Element))
            {
                this.RepairResult = "Name is unique and has not been changed.";
            }
            else if (unique != null)
            {
                // The new name only has to be unique among the siblings under the XML parent; the
                // element's tag name and current Name attribute are passed so the service can base
                // the new name on them.
                element.Name = unique.UniqueCAEXName(Element.Parent, Element.Name.LocalName, Element.Attribute("Name")?.Value);
                this.RepairResult = "Element's name changed to " + element.Name;
            }
            else
            {
                // Without the service no name is generated and RepairResult keeps its earlier
                // value.
                repairResult = false;
            }
			
			// The service is ended on every path through the branches above, including the failure
			// path.
			ServiceLocator.EndService(UniqueNameService.UnRegister, unique);
            return repairResult;
        }

        /// <summary>
        /// Compares the CAEX element and the validated attribute.
        /// </summary>
        /// <param name="obj">the object to compare with</param>
        /// <returns>true if the objects are equal</returns>
        public override bool Equals(object? obj)
        {
            if(obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            else
            {
                ValidationElement validationResult = (ValidationElement)obj;
                // Equality compares the wrappers built on each call with ==, together with the
                // validated attribute, so two results for the same element and attribute are meant
                // to match.
                return CAEXElement == validationResult.CAEXElement && ValidatedAttribute == validationResult.ValidatedAttribute;
            }
        }

        /// <summary>
        /// Combines the hash codes of the CAEX element and the validated attribute.
        /// </summary>
        /// <returns>the combined hashcode</returns>
        public override int GetHashCode()
        {
            // XOR of both parts; a null wrapper or attribute adds 0, so a result with neither
            // hashes to 0.
            return (CAEXElement?.GetHashCode() ?? 0) ^ (ValidatedAttribute?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// This method sets the schema version of the CAEXFile of the document.
        /// </summary>
        /// <returns>Repair was successful</returns>
        internal bool RepairSchemaVersion()
        {
            var element = this.Element;
            // The schema version is written on the CAEXFile node of the document that owns the
            // element, not on the element itself.
            if (element is not null) element.SchemaManager().SetSchemaVersion(CAEXDocument.Document(Element)?.CAEXFile.Node);
            RepairResult = "Schema Version Attribute changed.";
            return true;
        }

        /// <summary>
        /// This method sets the AutomatioMLVersion to the highest version that is in the VALBERIODocumentInformation.
        /// </summary>
        /// <returns>Repair was successful</returns>
        internal bool RepairQuaviFenVersion()
        {
            var quaviFenFile = new VALBERIOFile(CAEXDocument.Document(Element)?.CAEXFile.Node);
            // The document version is raised to the highest version listed in its document
            // information.
            quaviFenFile.QuaviFenVersion = quaviFenFile.MaximalVALBERIOVersion.ToString();
            RepairResult = "QuaviFen Version Attribute set to " + quaviFenFile.QuaviFenVersion + ".";
            return true;
        }

        /// <summary>
        /// Adds source document meta information with WriterID '1' and the current time to the document.
        /// </summary>
        /// <returns>Repair was successful</returns>
        internal bool RepairWriterHeader()
        {
            // The writing time uses the current culture's date format, so the stored text depends
            // on the machine's settings.
            CAEXDocument.Document(Element)?.CAEXFile.VALBERIOFile()?.SetMetaInformation(new MetaInformation() { WriterID="1",LastWritingDateTime = DateTime.Now.ToString(CultureInfo.CurrentCulture)});
            RepairResult = "Empty source information with ID '1' added to document";
            return true;
        }

        /// <summary>
        /// A new Guid is generated and stored into Element for the invalid CAEXElement.
        /// </summary>
        /// <returns>Repair was successful</returns>
        internal bool RepairID()
        {
            // Format "D" gives 32 hex digits in hyphenated groups without braces, e.g. 8-4-4-4-12
            // characters.
            string uniqueID = Guid.NewGuid().ToString("D");
            CAEXObject element = Element.CreateCAEXWrapper() as CAEXObject;
            // The message is built before the assignment so it still shows the old ID.
            RepairResult = $"ID '{element.ID}' of {element.Name} changed to '{uniqueID}'";
            element.ID = uniqueID;
            return true;
        }

        /// <summary>
        /// Removes the value of the validated attribute.
        /// </summary>
        /// <returns>Repair was successful</returns>
        internal bool RemoveAttributeValue()
        {
            CAEXWrapper element = Element.CreateCAEXWrapper();
            string oldRef = element.GetXAttributeValue(this.ValidatedAttribute);
            // Setting null clears the validated attribute's value; the old value is kept only in
            // the message.
            element.SetXAttributeValue(this.ValidatedAttribute, null);
            RepairResult = "Reference '" + oldRef + "' removed in " + element.Name();
            return true;
        }

        /// <summary>
        /// The CAEX Element will be removed if not all references point to valid targets.
        /// </summary>
        /// <returns>Repair was successful</returns>
        internal bool RemoveElement()
        {
            var element = Element.CreateCAEXWrapper();
            var xAttributeValue = element.GetXAttributeValue(this.ValidatedAttribute);
            RepairResult = $"Element {element.Name()} with reference '{xAttributeValue}' has been removed";
            // The whole element is removed, not just the reference; the message is built first
            // while the name is still readable.
            element.Remove(false);
            return true;
        }
 		
		
		   
        /// <summary>
        /// Removes the alias from the reference in the validated attribute.
        /// </summary>
        /// <returns>Repair was successful</returns>
        internal bool RemoveAlias()
        {
            CAEXBasicObject element = Element.CreateCAEXWrapper() as CAEXBasicObject;
            string reference = element.GetXAttributeValue(this.ValidatedAttribute);
            // A missing attribute leaves the element unchanged and reports failure.
            if (reference == null) return false;
            element.SetXAttributeValue(this.ValidatedAttribute,
                reference.Replace(CAEXPathBuilder.AliasFromReference(reference, element.CAEXSchema())+"@", ""));
            RepairResult = "Alias in '" + reference + "' removed in " + element.Name();
            return true;

        }

        /// <summary>
        /// Changes a file URI in the attribute value to a relative reference.
        /// </summary>
        /// <returns>Repair was successful</returns>
        internal bool ChangeFileURLToRelative()
        {
            var fileRef = new AttributeType(this.Element);
            var old = fileRef.Value;
            fileRef.Value = fileRef.Value.Replace("file:","").TrimStart('/');
            RepairResult = $"RefURI changed from FileURI '{old}' to relative reference '{fileRef.Value}'.";
            return true;
        }

    }
}
