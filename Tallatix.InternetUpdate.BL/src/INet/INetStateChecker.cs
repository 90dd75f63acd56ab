using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Tallatix.InternetUpdate.BL.Configuration;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using Tallatix.InternetUpdate.BL.Feedback;
using Tallatix.InternetUpdate.BL.General;
using Tallatix.InternetUpdate.BL.Marketing;
using Tallatix.InternetUpdate.BL.Properties;
using NLog;

namespace Tallatix.InternetUpdate.BL.INet
{
	/// <summary>
	/// Checks the internet for actualisation of the 'Sperren&Angel' and the 'Kackelmeldungen'
	/// </summary>
	public class INetStateChecker
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IFeedManager _feedManager;
        private readonly IDownloadManager _downloadManager;
        /// <summary>
        /// Signalled by CheckNow to wake the worker early.
        /// </summary>
        private readonly AutoResetEvent _threadResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Index 1 in the wait array; signalling it ends the worker loop.
        /// </summary>
        private readonly AutoResetEvent _terminateEvent = new AutoResetEvent(false);
        private readonly Thread _connectThread;
        private int _checkInterval;
        /// <summary>
        /// Volatile because CheckNow writes it from another thread while the worker reads it.
        /// </summary>
        private volatile IContextMode _forcedCheck;

		public static void ShowMessageServerOverloaded()
		{
            Error.InfoMessage( Resources.MessageOneServerIsOverloaded);
		}

		///<summary>
		/// Setzt den Zeitpunkt, an dem IsConnected geprüft wird
		///</summary>
		///<param name="checkInterval"></param>
		private void SetCheckInterval(int checkInterval)
		{
            logger.Info("SetCheckInterval at {0}", checkInterval);
			_checkInterval = checkInterval;
		}

		private bool TestOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Searching for it
		/// Wird im Threadproc aufgerufen, um den Status der Verbindung zu ermitteln
		/// Darf nicht aufgerufen werden, wenn bereits geprüft wird!!
		/// </summary>
		public event ConnectionStateChangedHandler ConnectionStateChanged;

		/// <summary>
		/// Raises the ConnectionStateChanged event
		/// </summary>
		protected virtual void OnConnectionStateChanged(ConnectionStateChangedEventArgs e)
		{
			logger.Debug(string.Format("Enter: {0} {1}{2}", "OnConnectionStateChanged", "PARAM(ConnectionState): ", e.ConnectionState));

			if (ConnectionStateChanged != null)
			{
				ConnectionStateChanged(this, e);
			}
		}

		private void ResetForceCheck()
		{
            // A context without a window stands for an automatic, non-manual check.
            _forcedCheck = new ContextMode(null);
		}

		public INetStateChecker(IFeedManager feedManager, IDownloadManager downloadManager)
		{
			_feedManager = feedManager;
			_downloadManager = downloadManager;
			ResetForceCheck();
			// new method to decide if we have to check internet 
			if (ConfigManager.Instance.GetUseRandomValues())
			{
				// Between 18:00 and 08:00 the configured interval is used; during the day the
				// first check is delayed randomly up to three hours so clients do not all connect
				// at once.
				if (DateTime.Now.Hour >= 18 || DateTime.Now.Hour < 8)
				{
					//from 6 pm to 8 am =0
					SetCheckInterval(ConfigManager.Instance.GetConnectIntervall());
				}
				else
				{
					if (TestOnly)
					{
						SetCheckInterval(1000);
					}
					else
					{
						// Three hours in milliseconds, 10,800,000, well within int range.
						const int max3h = 3 * 3600000;
						var random = new Random().Next(max3h);
						SetCheckInterval(random);
					}
				}
			}
			else
			{
				SetCheckInterval(ConfigManager.Instance.GetConnectIntervall());
			}
			_connectThread = new Thread(CheckAccordingToUpdateMode);
			_connectThread.Name = "ConnectionCheckerThread";
			_connectThread.IsBackground = true;
		}

		/// <summary>
		/// CheckNow the InternetAccess
		/// </summary>
		public void StartChecking()
		{
			//first time we start the thread checking internet connection
			if ((_connectThread.ThreadState & ThreadState.Unstarted) != 0)
			{
				_connectThread.Start();
			}

			// only until the first 'connected' found internal interval is n/a
			if (_checkInterval == Int32.MaxValue)
			{
				SetCheckInterval(ConfigManager.Instance.GetConnectIntervall());
			}
		}

		/// <summary>
		/// Checks the connection immediately
		/// </summary>
		public void CheckNow(IContextMode contextMode)
		{
			// Set before signalling so the woken worker sees the caller's context.
			_forcedCheck = contextMode;
			_threadResetEvent.Set();
		}

		/// <summary>
		/// Termintates the connection detection
		/// </summary>
		public void Terminate()
		{
			_connectThread.Abort();
		}

		/// <summary>
		/// In diese Routine geht der Thread, wenn er gestartet wird. Er wartet dann auf Signale in die 3 Events, die darauf angekündigt werden.
		/// </summary>
		private void CheckAccordingToUpdateMode()
		{
			logger.Debug(string.Format("Enter: {0} ", "CheckAccordingToUpdateMode"));
            int signaledHandle;
			try
			{
				do
				{
					// handles:  threadResetEvent Connection will executed NOW! from Server
					//          terminateEvent Thread will terminate,  
					//          checkInterval
					signaledHandle = WaitHandle.WaitAny(new WaitHandle[] { _threadResetEvent, _terminateEvent }, _checkInterval, true);
                    if (signaledHandle == 1)
					{
						logger.Info("SignaledHandle = 1 empfangen, beende die Threadproc");
						break;
					}

					// While a download is running the wake-up is dropped; a forced check is not
					// repeated later.
					if (!_downloadManager.IsDownloading)
					{
						var isGiven = false;
						try
						{
							// Shared mutex serialises this automatic check with manual downloads;
							// an abandoned mutex is still owned by this thread after the
							// exception, so it counts as acquired.
							isGiven = _downloadManager.ManualOrAutomatic.WaitOne(ConfigManager.Instance.MutexTimeout);
						}
						catch (AbandonedMutexException ae)
						{
							isGiven = true;
							logger.Error(ae.ToString());
						}
                        
						if (isGiven)
						{
							try
							{
								logger.Info("Starte Perform Check");
								PerformCheck();
								logger.Info("Ende Perform Check");
							}
							finally
							{
								// Released in finally so a failing check never leaves the mutex
								// held.
								_downloadManager.ManualOrAutomatic.ReleaseMutex();
							}
						}
					}
					// when WaitAny equals 0 forcedCheck is initialized to default, also when the
					// check was skipped
					if (signaledHandle == 0)
					{
						ResetForceCheck();
					}
				} while (signaledHandle != 1);
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				logger.Warn("Error:");
				logger.Warn(ex.Message);
				logger.Warn(ex.StackTrace);
				Error.ShowErrorMessage(ErrorCode.ErrorInternetThread,
									   "Beim Prüfen auf eine Internetverbindung ist eine Fehler aufgetreten:" + ex.Message,
									   "Thread:" + Thread.CurrentThread.Name + "\n" + ex.StackTrace);
				throw;
			}
		}

		/// <summary>
		/// Performs a check
		/// </summary>
		private void PerformCheck()
		{
			try
			{
				logger.Debug("Enter PerformCheck");
				if (!TestOnly)
				{
					// After each check the next one is scheduled 3 to 5 hours later, e.g. 3.5 h is
					// 12,600,000 ms.
					const int maxTime = 5 * 3600000; // 5 hours in milliseconds
					const int minTime = 3 * 3600000; // 3 hours in milliseconds
					var randomTime = new Random().Next(minTime, maxTime);
					SetCheckInterval(randomTime);
				}

				var newState = eConnectionState.ServerStatusOK;

                //if Blocks&Angles and not forcedCheck only search for update in sa and live product line and not go on further
			    if (!_forcedCheck.ManualMode && ConfigManager.Instance.UpdateMode == UpdateMode.UpdateBlocksAndAngels)
                {
                    CheckForBlocksAndAngles(_feedManager, _forcedCheck);
                }
                else
                {
                    DateTime checkStartTime = DateTime.Now;
                    CheckForBlocksAndAnglesAndUpdates(_downloadManager, _feedManager, _forcedCheck);
                    ConfigManager.Instance.SetLastSuccessfulCheckDate(checkStartTime);
                }

				OnConnectionStateChanged(new ConnectionStateChangedEventArgs(newState));
			}
			catch (Exception)
			{
				// A failed check shortens or lengthens the wait to the configured retry time,
				// replacing the random interval set above.
				var resetTime = ConfigManager.Instance.GetCheckAfterTime();
				SetCheckInterval(resetTime);
				//if we did not find any connection and we have done a manual search, tell the client that the connection failed
				if (_forcedCheck.ManualMode)
				{
					OnConnectionStateChanged(new ConnectionStateChangedEventArgs(eConnectionState.NotConnected));
				}
			}
		}

        /// <summary>
        /// Checks for landing fees, blocks/angles and news
        /// </summary>
        private static void CheckForBlocksAndAngles(IFeedManager feedManager, IContextMode manualMode)
        {
            logger.Debug("P:manualMode{0}", manualMode);

            feedManager.CheckForBlocksAndAngles(manualMode);

            CheckTelemetry();

            FeedbackManager feedbackManager = new FeedbackManager();
            feedbackManager.SendCondensedFeedback();
        }

        private static void CheckTelemetry()
        {
            try
            {
                // Ordinal comparison, so only that exact spelling skips the uploader.
                if (ResourcesEx.CompanyName.Equals("Linear", StringComparison.Ordinal))
                {
                    return;
                }
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = DownloadManager.GetExecutablePathFromLisaFolder(@"TelemetryUploader.exe"),
                    UseShellExecute = true,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                });
            }
            catch (Exception e)
            {
                // Failure to start the uploader is logged and never stops the check.
                logger.Error(e, "Failed to start telemetry uploader");
            }
        }

        /// <summary>
        /// Def for the 'internal' searching = did a check via tray icon context menu
        /// def for the schedulered searching= did a check via  'user' or via 'timer'
        /// </summary>
        /// <param name="downloadManager"></param>
        /// <param name="feedManager"></param>
        /// <param name="manualMode"></param>
        public static void CheckForBlocksAndAnglesAndUpdates(IDownloadManager downloadManager, IFeedManager feedManager, IContextMode manualMode)
		{
            logger.Debug("P:manualMode{0}", manualMode);

            // Product updates are searched before feeds, then telemetry and feedback follow in the
            // same order as the feed-only path.
            downloadManager.CheckForUpdates("", manualMode);

            feedManager.CheckForBlocksAndAngles(manualMode);

            CheckTelemetry();

            FeedbackManager feedbackManager = new FeedbackManager();
            feedbackManager.SendCondensedFeedback();
		}

		/// <summary>
		/// Quick internet connectivity check, just to see if internet is generally working.
		/// Please do not use this check to see for new content, also do not check regulary.
		/// It's only only for the user feedback.
		/// Also we should consider checking again a second time if first result indicates the a missing internet connection,
		/// This ensures that a server hiccup or slowness is not interprent as missing internet connectivity.
		/// </summary>
		public static bool CheckInternetConnection()
		{
			try
			{
				var webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(ResourcesEx.ReachabilityTestUrl);
				// HEAD fetches only headers, keeping this probe cheap.
				webRequest.Method = "HEAD";
				using (var webResponse = ((System.Net.HttpWebResponse)webRequest.GetResponse()))
				{
					// GetResponse throws on most non-success codes, so those end in the catch and
					// also return false.
					if (webResponse.StatusCode == System.Net.HttpStatusCode.OK)
					{
						return true;
					}
					logger.Warn(string.Format(@"File for reachablity test on updates.example is not reacable. {0}", webResponse.StatusCode));
					return false;
				}
			}
			catch (Exception ex)
			{
				logger.Debug(@"Check internet connection failed: " + ex.Message);
				return false;
			}
		}
	}
}
