/*
 * Backs the choice between sending through an installed mail client and through a configured mail
 * server account. The constructor asks MailFactory once which client is present, preferring
 * Outlook over Thunderbird, and stores a display name for it; when neither is found it disables
 * the client option and preselects the server option. The two checked flags are separate values:
 * their setters do not make them exclusive, so the code that sets them keeps them consistent. The
 * configure command switches to the server option and opens the account dialog, raising
 * MailException when that dialog returns false.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Properties;
using Lannetra.Components.MailOld.UserInterface.Helpers;
using Lannetra.Components.MailOld.UserInterface.Utilities;

namespace Lannetra.Components.MailOld.UserInterface.ViewModel
{
  public class MailClientSelectionViewModel : INotifyPropertyChanged
  {
    private ICommand _configureClickCommand;

    /// <summary>
    /// These defaults assume a client is available; the constructor overrides them when none is
    /// found.
    /// </summary>
    private bool _mailClientChecked = true;
    private bool _smtpChecked;

    public MailClientSelectionViewModel()
    {
      var mailFactory = new MailFactory();

      // Outlook is checked first, so when both clients are present Outlook is the one shown.
      if (mailFactory.IsOutlookUsedAsDefault())
      {
        DefaultMailClient = "Microsoft Outlook";
      }
      else if (mailFactory.HasTunderbirdClient())
      {
        DefaultMailClient = "Mozilla Thunderbird";
      }
      else
      {
        DefaultMailClient = "(Es ist kein Mail-Client installiert)";
        // With no client found, the client option is disabled and only the mail server account
        // path remains, so that one is checked.
        MailClientEnabled = false;
        MailClientChecked = false;
        SmtpChecked = true;
      }

    }

    public bool MailClientChecked
    {
      get => _mailClientChecked;
      set
      {
       _mailClientChecked = value;
        OnPropertyChanged();
      }
    }

    public bool SmtpChecked
    {
      get => _smtpChecked;
      set
      {
       _smtpChecked = value;
        OnPropertyChanged();
      }
    }
 

    /// <summary>
    /// The initializer equals the no-client text, but the constructor assigns one of its three
    /// texts in every case.
    /// </summary>
    private string _defaultMailClient = "(Es ist kein Mail-Client installiert)";

    public string DefaultMailClient
    {
      get => _defaultMailClient;
      set
      {
       _defaultMailClient = value;
        OnPropertyChanged();
      }
    }

    private bool _mailClientEnabled = true;

    public bool MailClientEnabled
    {
      get => _mailClientEnabled;
      set
      {
      _mailClientEnabled = value;
        OnPropertyChanged();
      }
    }
    
    /// <summary>
    /// Created on first access and cached in the field, so each later get returns the same command
    /// instance.
    /// </summary>
    public ICommand ConfigureClickCommand => _configureClickCommand ?? (_configureClickCommand = new CommandHandler(param => this.ConfigureClick(), true));

    /// <summary>
    /// The selection switches to the server option before the dialog opens, so it stays switched
    /// even when the dialog is cancelled and the exception propagates to the caller.
    /// </summary>
    private void ConfigureClick()
    {
      MailClientChecked = false;
      SmtpChecked = true;
      var smtpConfigHelper = new SmtpMailHelper();

      if (!smtpConfigHelper.ShowConfigDialog())
      {
        throw new MailException("Die Kontenauswahl wurde vom Benutzer abgebrochen!");
      }

    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters call this without
    /// arguments; nothing is raised while no handler is attached.
    /// </summary>
    [NotifyPropertyChangedInvocator]
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
