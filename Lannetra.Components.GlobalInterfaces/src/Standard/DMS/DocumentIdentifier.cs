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


        public override String ToString()
        {
            return this.UniqueId + "\t" + this.DocumentType;
        }


        public static DocumentIdentifier Parse(String documentIdentifierAsText)
        {
            // A tab inside either part yields more than two fields and fails here, so values
            // containing tabs do not round-trip through ToString.
            var text = documentIdentifierAsText.Split('\t');
            if (text.Length != 2)
            {
                throw new FormatException(documentIdentifierAsText);
            }

            return new DocumentIdentifier(text[0], text[1]);
        }


        public override bool Equals(object obj)
        {
            // Comparison is ordinal and case-sensitive.
            return (obj is DocumentIdentifier identifier)
                && string.Equals(UniqueId, identifier.UniqueId)
                && string.Equals(DocumentType, identifier.DocumentType);
        }

        public static bool operator ==(DocumentIdentifier obj1, DocumentIdentifier obj2)
        {
            //Can't use '==' here, it will produce a recursion
            if (ReferenceEquals(obj1, obj2)) return true;
            // Both-null already returned true above.
            if (ReferenceEquals(obj1, null)) return false;
            if (ReferenceEquals(obj2, null)) return false;

            return obj1.Equals(obj2);
        }

        public static bool operator !=(DocumentIdentifier obj1, DocumentIdentifier obj2)
        {
            return !(obj1 == obj2);
        }

        public override int GetHashCode()
        {
            // Hashing only UniqueId stays consistent with Equals, since equal identifiers share
            // it; identifiers differing only in DocumentType collide but still compare unequal.
            return UniqueId.GetHashCode();
        }
    }
}
