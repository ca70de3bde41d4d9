/// <summary>
/// Request payload for downloading the datasheet for an app version and language id.
/// </summary>
public class DatasheetDownloadRequest : BaseRequest
{
	public string AppVersion = string.Empty;

	public string LanguageId = string.Empty;
}
