/// <summary>
/// Payload that uploads endless track file names together with an int array of random ids and the
/// app version.
/// </summary>
public class DailyChallengeUploadEndlessFileNamesRequest : BaseRequest
{
	public string[] EndlessTrackFilenames;

	public int[] RandomId;

    public string AppVersion = string.Empty;
}
