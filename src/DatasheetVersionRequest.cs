/// <summary>
/// Request payload asking for the datasheet version for an app version and language id.
/// </summary>
public class DatasheetVersionRequest : BaseRequest
{
	public string AppVersion = string.Empty;

	public string LanguageId = string.Empty;
}
