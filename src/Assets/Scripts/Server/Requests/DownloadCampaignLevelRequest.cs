/*
 * Serializable payload that carries the app version and region id for downloading a campaign
 * level.
 */
using System;

namespace Assets.Scripts.Server.Requests
{
	[Serializable]
	public class DownloadCampaignLevelRequest
	{
		public string AppVersion;

		public string regionId;
	}
}
