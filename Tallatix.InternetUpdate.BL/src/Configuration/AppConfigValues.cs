/*
 * Supplies the program title through a shared singleton. Lisa reads ResourcesEx.ProgramTitle on
 * first use, falls back to Resources.TallatixInfoService if that read throws, and caches the
 * result. InfoServiceName simply forwards to the shared instance.
 */
using System;
using Tallatix.InternetUpdate.BL.Properties;

namespace Tallatix.InternetUpdate.BL.Configuration
{
	public class AppConfigValues
	{
		private static AppConfigValues _instance = new AppConfigValues();
		private string _lisa = null;

		public AppConfigValues()
		{
		}

		public static AppConfigValues Instance {
			get { return _instance; }
		}

		/// <summary>
		/// Lazily cached title. If reading ResourcesEx.ProgramTitle throws,
		/// Resources.TallatixInfoService is used instead.
		/// </summary>
		public string Lisa
		{
			get
			{
				// Once a value is cached, whether by this getter or by the setter, the resources
				// are not read again. Assigning null makes the next read load the title afresh.
				if (_lisa != null)
					return _lisa;

				try
				{
					_lisa = ResourcesEx.ProgramTitle;
				}
				catch (Exception)
				{
					_lisa = Resources.TallatixInfoService;
				}
				return _lisa;
			}
			set { _lisa = value; }
		}

		public static string InfoServiceName
		{
			get
			{
				return Instance.Lisa;
			}
		}
	}
}
