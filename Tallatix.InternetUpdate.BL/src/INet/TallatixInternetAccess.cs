using System;
using System.Collections;
using System.IO;
using NLog;

namespace Tallatix.InternetUpdate.BL.INet
{
	/// <summary>
	/// Tallatix Internet Access Implementation. Nothing Special till now.
	/// </summary>
	public class TallatixInternetAccess : IInternetAccess
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Downloads a file from the url into fileName
		/// </summary>
		public void DownloadFile(string url, string fileName, IContextMode manualMode)
		{
			// No extra headers are sent for this overload.
			DownloadFile(url, fileName, null, manualMode);
		}

		/// <summary>
		/// Dowloads a file from the url into outfile
		/// Uses always userbased proxy settings.
		/// </summary>
		/// <param name="url"></param>
		/// <param name="fileName"></param>
		/// <param name="manualMode"></param>
		/// <param name="headers"></param>
		public static void DownloadFile(string url, string fileName, Hashtable headers, IContextMode manualMode)
		{
			logger.Debug("P:url:{0} ; P:fileName:{1} ; P:manualMode:{2} ;", url, fileName, manualMode);
			try
			{
				var directory = Path.GetDirectoryName(fileName);
				// Path.GetDirectoryName returns an empty string for a bare name and null for a root;
				// then there is no folder to create.
				if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}

				using (var request = LisaWebRequest.Create(url, manualMode))
				{
					if (headers != null)
					{
						foreach (var key in headers.Keys)
						{
							var entry = headers[key];
							// Null header values are skipped rather than sent as empty headers.
							if (entry != null)
							{
								request.AddHeader(key.ToString(), entry.ToString());
							}
						}
					}
					request.ExecuteRequest();
					request.WriteToFile(fileName);
				}
			}
			catch (Exception ex)
			{
				var message = string.Format("DownloadFile: Url: '{0}' Fehler: '{1}'", url, ex.Message);
				logger.Error(message);
				// Logs with the url and rethrows unchanged, so callers still see the original
				// exception.
				throw;
			}
		}
	}
}
