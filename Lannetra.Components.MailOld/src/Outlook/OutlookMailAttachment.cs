using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using OA = Microsoft.Office.Interop.Outlook;

namespace Lannetra.Components.MailOld.Outlook
{
    /// <summary>
    /// definiert ein mailAttachment(anhang) mit DisplayName, dateiname und Groesse
    /// </summary>
    public class OutlookMailAttachment : Mail.Interfaces.IMailAttachment
    {
        /// <summary>
        /// oa.Attachment-Objekt
        /// </summary>
        private readonly OA.Attachment _attachmentObject;
        /// <summary>
        /// displayName des Attachments
        /// </summary>
        public string DisplayName { get; private set; }
        /// <summary>
        /// dateiname des Attachments
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// Größe in bytes
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// Initialisierung des OutlookMailAttachments mit einem Oa.Attachment
        /// </summary>
        /// <param name="a">das Outlook-Attachment, das verwendet werden soll</param>
        public OutlookMailAttachment(Attachment a)
        {
            // The COM object is kept because ReadAttachment and SaveAttachmentAsFile read from it
            // later, so it must stay valid while this wrapper is used.
            _attachmentObject = a;

            DisplayName = a.DisplayName;

            try
            {
                // Reading the file name can throw a COMException. It is caught so the wrapper can
                // still be built, and FileName then stays null, so callers must handle a null
                // name.
                FileName = a.FileName;
            }
            catch (COMException)
            {
                // okay, not much we can do about not being able to read it
            }

            // Size is read once here and is not refreshed afterwards.
            Size = a.Size;
        }

        /// <summary>
        /// gibt die Attachment-Daten als byte-array zurück
        /// </summary>
        /// <returns>byte[] von attachment</returns>
        public byte[] ReadAttachment()
        {
            // GetProperty returns an object, and the cast throws if the property value is not a
            // byte array. The whole content is loaded into memory at once.
            return (byte[])_attachmentObject.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37010102");
        }

        /// <summary>
        /// speichert das Attachment in einer Datei
        /// </summary>
        /// <param name="filename">Dateipfad und Name zu dem Attachment</param>
        public void SaveAttachmentAsFile(string filename)
        {
            _attachmentObject.SaveAsFile(filename);
        }
    }
}
