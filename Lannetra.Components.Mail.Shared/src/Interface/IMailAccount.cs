using System;
using System.ComponentModel;

namespace Lannetra.Components.Mail.Shared.Interface
{
    /// <summary>
    /// A stored mail account. Views bind to it and edit a Clone, which WasChanged and
    /// RollbackChanges compare against.
    /// </summary>
    public interface IMailAccount : INotifyPropertyChanged, ICloneable
    {
        string Alias { get; set; }
        string MailAddress { get; set; }
        string UserName { get; set; }
        bool IsDefault { get; set; }
        bool IsIncomplete { get; set; }

        bool WasChanged<T>(T unchangedObject);
        void RollbackChanges<T>(T unchangedObject);
    }
}
