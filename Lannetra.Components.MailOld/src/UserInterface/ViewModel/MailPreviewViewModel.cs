/*
 * Holds an editable preview of an outgoing mail. The constructor copies the IMailToSend's
 * addresses, attachments, subject and body into bindable properties, and SendClick writes the
 * edited values back into that same mail object before closing the window passed as the command
 * parameter with a true dialog result. Addresses are edited as plain strings; on send each string
 * is matched back to an original address object with the same Address when one exists, otherwise a
 * new one is built. Attachments removed in the view are deleted from the mail by file name. From
 * and ReplyTo are only displayed and are not written back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Properties;
using Lannetra.Components.MailOld.UserInterface.Utilities;

namespace Lannetra.Components.MailOld.UserInterface.ViewModel
{
  public class MailPreviewViewModel : INotifyPropertyChanged
  {
    
    public MailPreviewViewModel(IMailToSend mail, string defaultClient)
    {
      // The setter wraps the name in a sentence, so Tooltip returns the full text rather than the
      // name passed in.
      Tooltip = defaultClient;
      
      ChangedMail = mail;

      // FromVisible and From are set only here, and their setters raise no change notification.
      if (mail.From==null)
      {
        FromVisible = false;
      }
      else
      {
        FromVisible = true;
        From = mail.From.Address;
      }
      
      if (mail.ReplyTo!=null)
      {
        ReplyTo = mail.ReplyTo.Address;
      }
      // The recipient lists become plain strings; the original address objects stay in ChangedMail
      // for SendClick to match against.
      To = mail.To.ToList().ConvertAll(address => address.Address);
      Cc = mail.Cc.ToList().ConvertAll(address => address.Address);
      Bcc = mail.Bcc.ToList().ConvertAll(address => address.Address);

      // A separate collection, so removals through DeleteAttachment leave the mail's own
      // attachments untouched until SendClick.
      Attachments = new ObservableCollection<IMailAttachment>(mail.Attachments.ToList());
        
      Subject = mail.Subject;
      Message = mail.Message;

    }
    

    private string _toolTip;  
    public string Tooltip
    {
      get => _toolTip;
      // Example: the value "Microsoft Outlook" is stored as "Diese Mail wird mit Microsoft Outlook
      // gesendet".
      set => _toolTip = $"Diese Mail wird mit {value} gesendet";
    }

    public bool FromVisible { get; set; }

    public string From { get; private set;}

    private string _replyTo;

    public string ReplyTo
    {
      get => _replyTo;
      set
      {
        // Equal values raise nothing; ReplyToVisible is derived from this field, so its
        // notification is raised together with this one.
        if (value == _replyTo)
        {
          return;
        }

        _replyTo = value;
        OnPropertyChanged();
        OnPropertyChanged(nameof(ReplyToVisible));
      }
    }
    
    public bool ReplyToVisible
    {
      get
      {
        // Null and empty both count as no reply-to address.
        return !string.IsNullOrEmpty(_replyTo);
      }
    }
    
    private List<string> _to = new List<string>();
    public List<string> To
    {
      get => _to;
      set
      {
        _to = value;
        OnPropertyChanged();
      }
    }

    private List<string> _cc = new List<string>();
    public List<string> Cc
    {
      get => _cc;
      set
      {
        _cc = value;
        OnPropertyChanged();
      }
    }

    private List<string> _bcc = new List<string>();
    public List<string> Bcc
    {
      get => _bcc;
      set
      {
        _bcc = value;
        OnPropertyChanged();
      }
    }

    public ObservableCollection<IMailAttachment> Attachments { get; set; }

    private string _subject = "";
    public string Subject
    {
      get => _subject;
      set
      {
        _subject = value;
        OnPropertyChanged();
      }
    }

    private string _message = "";
    public string Message
    {
      get => _message;
      set
      {
        _message = value;
        OnPropertyChanged();
      }
    }

    public IMailToSend ChangedMail { get; private set; }

    private ICommand _fileLinkCommand;
    public ICommand FileLinkCommand => _fileLinkCommand ?? (_fileLinkCommand = new CommandHandler(param => this.FileLink(param), true));

    private ICommand _deleteCommand;
    public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new CommandHandler(param => this.DeleteAttachment(param), true));

    private ICommand _sendClickCommand;
    public ICommand SendClickCommand => _sendClickCommand ?? (_sendClickCommand = new CommandHandler(param => this.SendClick(param), true));

    /// <summary>
    /// Each recipient list is rebuilt in the order of the edited strings. Example: with original To
    /// holding an object for a@x and the edited list ["a@x", "", "b@y"], a@x reuses the original
    /// object, the empty entry is dropped, and b@y gets a new address built with the string as both
    /// arguments. Strings removed in the view are dropped, and a repeated string yields a repeated
    /// entry.
    /// </summary>
    private void SendClick(object o)
    {
      var exToAddresses = ChangedMail.To.ToList();
      var toAddresses = new List<IMailAddress>();

      foreach (var toAddress in To)
      {
        if( exToAddresses.Exists(address => address.Address == toAddress) )
        {
          toAddresses.Add(exToAddresses.Find(address =>address.Address == toAddress));
        }
        else if(!String.IsNullOrEmpty(toAddress))
        {
          toAddresses.Add(GenericMailAddress.CreateGetMailAddress(toAddress,toAddress));
        }
      }
      ChangedMail.To = toAddresses.ToArray();

      var exCcAddresses = ChangedMail.Cc.ToList();
      var ccAddresses = new List<IMailAddress>();

      foreach (var ccAddress in Cc)
      {
        if (exCcAddresses.Exists(address => address.Address == ccAddress))
        {
          ccAddresses.Add(exCcAddresses.Find(address => address.Address == ccAddress));
        }
        else if(!String.IsNullOrEmpty(ccAddress))
        {
          ccAddresses.Add(GenericMailAddress.CreateGetMailAddress(ccAddress, ccAddress));
        }
      }
      ChangedMail.Cc = ccAddresses.ToArray();

      var exBccAddresses = ChangedMail.Bcc.ToList();
      var bccAddresses = new List<IMailAddress>();

      foreach (var bccAddress in Bcc)
      {
        if (exBccAddresses.Exists(address => address.Address == bccAddress))
        {
          bccAddresses.Add(exBccAddresses.Find(address => address.Address == bccAddress));
        }
        else if(!String.IsNullOrEmpty(bccAddress))
        {
          bccAddresses.Add(GenericMailAddress.CreateGetMailAddress(bccAddress, bccAddress));
        }
      }
      ChangedMail.Bcc = bccAddresses.ToArray();

      // ToList takes a snapshot, so deleting from the mail inside the loop does not alter the
      // sequence being iterated; Contains compares against the objects copied in the constructor.
      foreach (var attachment in ChangedMail.Attachments.ToList())
      {
        if (!Attachments.ToList().Contains(attachment))
        {
          ChangedMail.DeleteAttachment(attachment.FileName);
        }
      }

      ChangedMail.Subject = Subject;
      ChangedMail.Message = Message;

      // Cleared after the edited Message is copied, so the mail keeps no HTML body from before the
      // edit.
      ChangedMail.HtmlMessage = null;

      (o as Window).DialogResult = true;

      (o as Window).Close();
    }

    /// <summary>
    /// Removes the first attachment whose FileName equals the string parameter; returning right
    /// after Remove ends the foreach before it would advance over the changed collection. When
    /// nothing matches, the list stays unchanged.
    /// </summary>
    private void DeleteAttachment(object o)
    {
      var fileName = (o as string);

      foreach (var attachment in Attachments)
      {
        if (attachment.FileName == fileName)
        {
          Attachments.Remove(attachment);
          return;
        }
      }
    }

    /// <summary>
    /// Hands the parameter to Process.Start, which opens the file with the program registered for
    /// it.
    /// </summary>
    private void FileLink(object o)
    {
        var fileName = (o as string);

        Process.Start(fileName);
    }
    
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The caller's member name is supplied automatically, so property setters pass no argument.
    /// </summary>
    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
