/// <summary>
/// The answer to a WebRequest: its content, or an error text (empty when it succeeded).
/// </summary>
public class WebResponse<T>
{
	public T content;

	public string error = string.Empty;

	public string Error
	{
		get
		{
			return error;
		}
	}
}
