using System;

namespace Lannetra.Components.Mail.Interfaces
{
    /// <summary>
    /// Connection to one mail client or mail service of the old mail interface.
    /// </summary>
    public interface IMailConnector : IDisposable
    {
        void SendMail(IMailItem mail);
        void DisplayMail(IMailItem mail);
        IMailItem ReadReverseNextMailInfo();
        IMailItem ReadMailById(string identifier);
        bool AreHtmlMailsSupported();
        bool IsDisplayMailSupported();
        void DeleteMail(IMailItem mail, bool forcePermanentDelete);
        string DefaultFrom { get; }
        string[] GetInboxFolders();
        void SwitchFolderAndResetIteration(string foldername);
        string[] AvailableAccountNames { get; }
        bool AllowOwnPreviewWindow { get; set; }
        void Close();
    }
}
