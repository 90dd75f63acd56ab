/*
 * Defines download item states as bit flags, so one value can hold several states at once and each
 * can be tested by masking.
 */
using System;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// Flag-ENUM des Typs DOWNLOAD_ITEM_STATE
	/// </summary>
	[Flags()]
	public enum DOWNLOAD_ITEM_STATE
	{	
		None					= 0,
		STATE_BLOCKED			= 1,
		STATE_AVAILABLE			= 2,
		STATE_MARKED_FOR_DOWNLOAD = 4, 
		STATE_DOWNLOADING			= 8,
		STATE_DOWNLOADED			= 16,
		STATE_INSTALLING			= 32,
		STATE_INSTALLED			= 64,
		STATE_INSTALL_ERROR		= 128,
		STATE_DOWNLOAD_ERROR		= 256,
		STATE_RESTART_REQUIRED	= 512,
		/// <summary>
		/// Union of all ten single-bit states, value 1023; masking with it keeps only defined state
		/// bits.
		/// </summary>
		STATE_ALL =  STATE_BLOCKED|STATE_AVAILABLE|
					STATE_MARKED_FOR_DOWNLOAD|
					STATE_DOWNLOADING|
					STATE_DOWNLOADED|
					STATE_INSTALLING|
					STATE_INSTALLED|
					STATE_INSTALL_ERROR|
					STATE_DOWNLOAD_ERROR|
					STATE_RESTART_REQUIRED
	}
}
