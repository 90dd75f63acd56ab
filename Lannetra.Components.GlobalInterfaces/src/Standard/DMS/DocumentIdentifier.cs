/*
 * Identifies a document by a unique id and a document type, converts that pair to and from a
 * tab-separated string, and compares identifiers by value on both parts.
 */
using System;

namespace Lannetra.Components.GlobalInterfaces.Standard.DMS
{
    public class DocumentIdentifier
    {
        public string UniqueId { get; set; } = "";

        public string DocumentType { get; set; } = "";

        public DocumentIdentifier(string uniqueId, string documentType)
        {
            // Default to an empty string to protect against 'NullReferenceException
            this.UniqueId = uniqueId ?? "";
            this.DocumentType = documentType ?? "";
        }


        /// <summary>
        /// The tab separator lets Parse split the text back, e.g. "A7" and "Invoice" give
        /// "A7\tInvoice".
        /// </summary>
        public override String ToString()
        {
            return this.UniqueId + "\t" + this.DocumentType;
        }


        public static DocumentIdentifier Parse(String documentIdentifierAsText)
        {
            var parts = documentIdentifierAsText.Split('\t');
            // A value that contains a tab produces more than two parts and is rejected, so only
            // tab-free values round-trip.
            if (parts.Length != 2)
            {
                throw new FormatException(documentIdentifierAsText);
            }

            return new DocumentIdentifier(parts[0], parts[1]);
        }


        public override bool Equals(object obj)
        {
            return (obj is DocumentIdentifier identifier)
                && string.Equals(UniqueId, identifier.UniqueId)
                && string.Equals(DocumentType, identifier.DocumentType);
        }

        public static bool operator ==(DocumentIdentifier left, DocumentIdentifier right)
        {
            //Can't use '==' here, it will produce a recursion
            if (ReferenceEquals(left, right)) return true;
            // Two nulls already returned true above, so a single null here means the operands are
            // unequal.
            if (ReferenceEquals(left, null)) return false;
            if (ReferenceEquals(right, null)) return false;

            return left.Equals(right);
        }

        public static bool operator !=(DocumentIdentifier left, DocumentIdentifier right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Hashing only UniqueId stays consistent with Equals, since equal identifiers share that
        /// id.
        /// </summary>
        public override int GetHashCode()
        {
            return UniqueId.GetHashCode();
        }
    }
}
