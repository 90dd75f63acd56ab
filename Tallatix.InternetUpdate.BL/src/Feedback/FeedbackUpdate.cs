/*
 * Flat, string-based copy of an installation-service update for feedback reporting. Convert maps
 * each IUpdate member: GUIDs become the "D" form of 32 hex digits with hyphens, and enums become
 * their names via Enum.GetName. Enum.GetName yields null for values without a defined name.
 * Version and SetupCode are not filled by Convert, so they keep null unless assigned later.
 */
using System;
using Hmg.InstallationService.Common;

namespace Tallatix.InternetUpdate.BL.Feedback
{
	public class FeedbackUpdate
	{
		public string UpdateId { get; set; }
		public bool IsEmergency { get; set; }
		public bool RunAtServer { get; set; }
		public string UpdateRight { get; set; }
		public string UserInteraction { get; set; }
		public string File { get; set; }
		public string Name { get; set; }
		public string InstallParameter { get; set; }
		public string ProductId { get; set; }
		public string MessageBeforeLongRunningUpdate { get; set; }
		public string SetupType { get; set; }
		public string SetupCodeType { get; set; }
		public string Version { get; set; }
		public string SetupCode { get; set; }
		public string LdcSectionName { get; set; }
		public string MsiProductCode { get; set; }

		public static FeedbackUpdate Convert(IUpdate installationServiceIUpdate)
		{
			return new FeedbackUpdate
				{
					UpdateId = installationServiceIUpdate.UpdateId.ToString("D"),
					IsEmergency = installationServiceIUpdate.IsEmergency,
					RunAtServer = installationServiceIUpdate.RunAtServer,
					UpdateRight = Enum.GetName(typeof (UpdateRight), installationServiceIUpdate.UpdateRight),
					File = installationServiceIUpdate.File,
					Name = installationServiceIUpdate.Name,
					InstallParameter = installationServiceIUpdate.InstallParameter,
					ProductId = installationServiceIUpdate.ProductId,
					MessageBeforeLongRunningUpdate = installationServiceIUpdate.MessageBeforeLongRunningUpdate,
					SetupType = Enum.GetName(typeof (SetupType), installationServiceIUpdate.SetupType),
					SetupCodeType = Enum.GetName(typeof (SetupCodeType), installationServiceIUpdate.SetupCodeType),
					LdcSectionName = installationServiceIUpdate.LdcSectionName,
					UserInteraction = Enum.GetName(typeof (UserInteraction), installationServiceIUpdate.UserInteraction),
					MsiProductCode = installationServiceIUpdate.GetMsiProductCode().ToString("D")
				};
		}
	}
}
