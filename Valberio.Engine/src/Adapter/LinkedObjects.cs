/*
 * Adapts an InternalLinkType to older partner-side property names. Every property reads or writes
 * straight through the wrapped link, so the class keeps no state besides that one reference, which
 * can be replaced at any time.
 */
using Valberio.Engine.CAEX;
using System;

namespace Valberio.Engine.Adapter
{
    [Obsolete("The properties are all directly supported in the InternalLinkType itself.")]
    public class LinkedObjects
    {
        public LinkedObjects(InternalLinkType internalLink)
        {
            // No null check is made here, so with a null link every partner property and ToString
            // throw a NullReferenceException.
            this.InternalLink = internalLink;
        }

        public InternalLinkType InternalLink { get; set; }

        [Obsolete("Use InternalLink.ASystemUnitClass")]
        public SystemUnitClassType RefPartnerSideAElement { get { return this.InternalLink.ASystemUnitClass; } }
        [Obsolete("Use InternalLink.AInterface")]
        public ExternalInterfaceType RefPartnerSideAExternalInterface { get { return this.InternalLink.AInterface; } set { this.InternalLink.AInterface = value; } }

        [Obsolete("Use InternalLink.BSystemUnitClass")]
        public SystemUnitClassType RefPartnerSideBElement { get { return this.InternalLink.BSystemUnitClass; } }
        [Obsolete("Use InternalLink.BInterface")]
        public ExternalInterfaceType RefPartnerSideBExternalInterface { get { return this.InternalLink.BInterface; } set { this.InternalLink.BInterface = value; } }

        public override string ToString()
        {
            // Only the element sides are printed, and a null side shows as an empty string in the
            // interpolation.
            return $"RefSideA: {this.RefPartnerSideAElement}, RefSideB: {this.RefPartnerSideBElement}";
        }
    }
}

namespace Valberio.Engine.Adapter
{
    internal class NamespaceDoc
    {
    }
}
