/*
 * Samples this object's position, rotation and level game time about every 0.15 real-time seconds
 * while recording. It then packs the samples, with the player's selected character and ride skin
 * identifiers, into the binary form that GhostPlayer.LoadRecording decodes, and can save them as a
 * file.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostRecorder : MonoBehaviour
{
    #region Members
    private bool isRecording = false;
    private List<RecordObject> recording = new List<RecordObject>(100);
    #endregion

    #region RecordingMethods
    /// <summary>
    /// The guard stops a second sampling coroutine from starting while one is already running.
    /// </summary>
    public void StartRecording()
    {
        if (isRecording)
        {
            return;
        }

        isRecording = true;
        StartCoroutine(RecordingRoutine());
    }

    /// <summary>
    /// The coroutine ends on its next wake-up, up to 0.15 seconds later.
    /// </summary>
    public void StopRecording()
    {
        isRecording = false;
    }

    public void ClearRecording()
    {
        recording.Clear();
    }

    public byte[] GetRecordingBytes()
    {
        var recordingContainer = new RecordingContainerBinary();

        for (int i = 0; i < recording.Count; i++)
        {
            Vector3 recPosition = recording[i].position;
            Quaternion recRot = recording[i].rotation;
            float recTimestamp = recording[i].timestamp;
            var recordingBinary = new RecordObjectBinary(recPosition, recRot, recTimestamp);

            recordingContainer.recording.Add(recordingBinary);
        }

        // Without player data, the identifiers keep the container's defaults.
        if (GameController.PlayerData != null)
        {
            recordingContainer.characterId = (string)GameController.PlayerData.CharacterSkinSelections.mainSelectedSkin.identifier;
            recordingContainer.rideId = (string)GameController.PlayerData.RideSkinSelections.mainSelectedSkin.identifier;
        }

        byte[] bytes = RecordingContainerBinary.ToByteArray(recordingContainer);
        return bytes;
    }

    public void SaveRecordingFile(byte[] data = null)
    {
        if (data == null)
        {
            data = GetRecordingBytes();
        }

        // Colons and dots in the game time are replaced with dashes so the string can be part of a
        // file name.
        string timestamp = TimeToStringUtil.SecondsToStringMMSSZZ(LevelManager.Instance.GameTime);
        timestamp = timestamp.Replace(":", "-");
        timestamp = timestamp.Replace(".", "-");

        int levelIndex = 0;
        if (GameController.PlayerData != null)
        {
            levelIndex = (int)GameController.PlayerData.selectedLevelIndex;
        }

        string saveFileWithTimestamp = string.Empty;
        // Daily challenge recordings are named by league alone, without the level or the time.
        if (Singleton<GameController>.Instance.GameMode == GameMode.DailyChallenge)
        {
            saveFileWithTimestamp = string.Format("DC_{0}", DailyChallengeController.Instance.League);
        }
        else
        {
            saveFileWithTimestamp = string.Format("Level_{0}_{1}", levelIndex, timestamp);
        }

        IOUtil.SaveBinary(data, saveFileWithTimestamp, "Recordings");
    }
    #endregion

    #region RecordingRoutine
    System.Collections.IEnumerator RecordingRoutine()
    {
        while (isRecording)
        {
            RecordObject record = new RecordObject();
            record.position = transform.position;
            record.rotation = transform.rotation;
            record.timestamp = LevelManager.Instance.GameTime;

            recording.Add(record);

            // The wait is in real time, so the sampling interval ignores Time.timeScale, while the
            // timestamps use game time.
            yield return new WaitForSecondsRealtime(0.15f);
        }
    }
    #endregion
}
