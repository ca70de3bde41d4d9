/// <summary>
/// Copies one key and value pair from a raw settings row.
/// </summary>
[System.Serializable]
public class DataSetting
{
    public string key;
    public string value;

    public DataSetting(RawDataSheet.RawDataSetting data)
    {
        key = data.key;
        value = data.value;
    }
}
