/*
 * Loads and saves level tracks. A Track holds a world index, offset, orientation and a list of
 * PieceData. On disk it is JSON in one of two layouts: the legacy version 0, with full 3D
 * transforms, or version 1, with a 2D position and one z rotation per piece. The converter classes
 * translate between these layouts and Track, replacing string ids with small integers when saving.
 * Loading reads trackVersion first and then parses the text again with the matching layout, while
 * saving always writes version 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Old JsonFormat used in beta-04
[System.Serializable]
public class JsonTrack
{
    public int trackVersion;

    public int World;
    public Vector3 Offset;
    public Vector3 Orientation;
    public B[] Blocks;

    /// <summary>
    /// One piece in the legacy layout: an integer id, integer neighbour ids with -1 for an empty
    /// slot, and the full position, rotation and scale.
    /// </summary>
    [System.Serializable]
    public struct B
    {
        public int ID;
        public int[] N;
        public string Source;
        public Vector3 P;
        public Quaternion R;
        public Vector3 S;
    }
}

//Data conversion to be backwards compatible with legacy saves.
public class TrackConverter
{
    /// <summary>
    /// Shared across calls and cleared by each save, so the numbering belongs to one conversion at
    /// a time.
    /// </summary>
    private static Dictionary<string, int> existingReplacements = new Dictionary<string, int>();
    private static int pieceCounter = 0;

    /// <summary>
    /// Each string id gets the next integer the first time it is seen, as a block or as a
    /// neighbour, so a neighbour can be numbered before its own block. e.g. block "a" with
    /// neighbours "b" and empty gives ID 0 and N [1, -1]; a later block "b" reuses 1.
    /// </summary>
    public static JsonTrack TrackToJsonTrack(Track original)
    {
        existingReplacements.Clear();
        pieceCounter = 0;

        JsonTrack jsonTrack = new JsonTrack();

        jsonTrack.trackVersion = 0;

        jsonTrack.World = original.WorldIndex;

        //Catchall for if the world number isn't set as it won't serialize 0 to file. So tracks will be world 1 by default
        if (jsonTrack.World == 0)
        {
            jsonTrack.World = 1;
        }

        jsonTrack.Offset = original.Offset;
        jsonTrack.Orientation = original.Orientation;
        jsonTrack.Blocks = new JsonTrack.B[original.Blocks.Count];

        for (int i = 0; i < original.Blocks.Count; i++)
        {
            int pieceID;
            pieceID = ConvertIdToInt(original.Blocks[i].ID);
            string[] pieceStringNeighbours = original.Blocks[i].Neighbors;

            int[] pieceNeighbours = new int[pieceStringNeighbours.Length];
            for (int j = 0; j < pieceStringNeighbours.Length; j++)
            {
                pieceNeighbours[j] = ConvertIdToInt(pieceStringNeighbours[j]);
            }

            jsonTrack.Blocks[i] = new JsonTrack.B()
            {
                ID = pieceID,
                N = pieceNeighbours,
                Source = original.Blocks[i].Source,
                P = original.Blocks[i].Position,
                R = original.Blocks[i].Rotation,
                S = original.Blocks[i].Scale
            };
        }

        return jsonTrack;
    }

    /// <summary>
    /// Ids come back as the decimal text of the stored integers, not the earlier GUIDs. Neighbour
    /// links stay consistent because both ends were numbered through the same mapping.
    /// </summary>
    public static Track JsonTrackToTrack(JsonTrack original)
    {
        Track track = new Track();
        track.WorldIndex = original.World;

        //Catchall for if the world number isn't set as it won't serialize 0 to file. So tracks will be world 1 by default
        if (track.WorldIndex == 0)
        {
            track.WorldIndex = 1;
        }

        track.Offset = original.Offset;
        track.Orientation = original.Orientation;
        track.Blocks = new List<PieceData>(original.Blocks.Length);

        for (int i = 0; i < original.Blocks.Length; i++)
        {
            string pieceId;
            pieceId = ConvertIntToId(original.Blocks[i].ID);

            //Find string array of pieceNeighbours
            int[] intPieceNeighbours = original.Blocks[i].N;

            string[] pieceNeighbours = new string[intPieceNeighbours.Length];
            for (int j = 0; j < intPieceNeighbours.Length; j++)
            {
                pieceNeighbours[j] = ConvertIntToId(intPieceNeighbours[j]);
            }

            track.Blocks.Add(new PieceData()
            {
                ID = pieceId,
                Neighbors = pieceNeighbours,
                Source = original.Blocks[i].Source,
                Position = original.Blocks[i].P,
                Rotation = original.Blocks[i].R,
                Scale = original.Blocks[i].S
            });
        }

        return track;
    }

    private static int ConvertIdToInt(string neighbor)
    {
        // Null and empty ids map to -1 and are not added to the dictionary.
        if (string.IsNullOrEmpty(neighbor))
        {
            return -1;
        }

        if (!existingReplacements.ContainsKey(neighbor))
        {
            existingReplacements.Add(neighbor, pieceCounter);
            pieceCounter++;
        }

        return existingReplacements[neighbor];
    }

    private static string ConvertIntToId(int value)
    {
        // Only -1 turns back into an empty id; every other value becomes its number as text.
        if (value == -1)
        {
            return string.Empty;
        }
        return value.ToString();
    }
}

//Trackdata for track Version to determine which track serialization to use
[System.Serializable]
public class JsonTrackVersion
{
    /// <summary>
    /// Parsed first from any track file to choose a layout. JsonUtility ignores the other fields,
    /// and a file without trackVersion reads as 0 and takes the legacy path.
    /// </summary>
    public int trackVersion;
}

//Data structure used to serialize tracks.
[System.Serializable]
public class JsonTrackNew
{
    public int trackVersion = 1;

    public int World;
    public Vector3 Offset;
    public Vector3 Orientation;
    public B[] Blocks;

    /// <summary>
    /// One piece in the compact layout: x and y position and rotation in degrees about z. The z
    /// position, the other rotation axes and the scale are not stored.
    /// </summary>
    [System.Serializable]
    public struct B
    {
        public int ID;
        public int[] N;
        public string Source;
        public Vector2 P;
        public float R;
    }
}

[System.Serializable]
public class TrackDataContainer
{
    /// <summary>
    /// Parallel arrays: TrackNames[i] names Tracks[i].
    /// </summary>
    public JsonTrackNew[] Tracks;
    public string[] TrackNames;

    /// <summary>
    /// Returns the first track whose name matches exactly. Gives null when there are no tracks,
    /// when the two arrays differ in length, or when no name matches.
    /// </summary>
    public JsonTrackNew GetTrackDataByName(string fileName)
    {
        if(Tracks == null)
        {
            return null;
        }
        if(Tracks.Length != TrackNames.Length)
        {
            return null;
        }

        for (int i = 0; i < Tracks.Length; i++)
        {
            if (TrackNames[i] == fileName)
            {
                return Tracks[i];
            }
        }

        return null;
    }
}

public class TrackConverterNew
{
    /// <summary>
    /// Same kind of per-save numbering state as the legacy converter, kept separately from it.
    /// </summary>
    private static Dictionary<string, int> existingReplacements = new Dictionary<string, int>();
    private static int pieceCounter = 0;

    public static JsonTrackNew TrackToJsonTrack(Track original)
    {
        existingReplacements.Clear();
        pieceCounter = 0;

        JsonTrackNew jsonTrack = new JsonTrackNew();

        jsonTrack.trackVersion = 1;

        jsonTrack.World = original.WorldIndex;

        if(jsonTrack.World == 0)
        {
            jsonTrack.World = 1;
        }

        jsonTrack.Offset = original.Offset;
        jsonTrack.Orientation = original.Orientation;
        jsonTrack.Blocks = new JsonTrackNew.B[original.Blocks.Count];

        for (int i = 0; i < original.Blocks.Count; i++)
        {
            int pieceID;
            pieceID = ConvertIdToInt(original.Blocks[i].ID);

            string[] pieceStringNeighbours = original.Blocks[i].Neighbors;

            int[] pieceNeighbours = new int[pieceStringNeighbours.Length];
            for(int j = 0; j < pieceStringNeighbours.Length; j++)
            {
                pieceNeighbours[j] = ConvertIdToInt(pieceStringNeighbours[j]);
            }

            // Only x and y are written; the z position is dropped here.
            Vector2 piecePosition = new Vector2(original.Blocks[i].Position.x, original.Blocks[i].Position.y);

            // eulerAngles.z lies between 0 and 360, so a rotation of -30 about z is stored as 330,
            // which rebuilds the same orientation on load.
            float pieceRotation = original.Blocks[i].Rotation.eulerAngles.z;

            jsonTrack.Blocks[i] = new JsonTrackNew.B()
            {
                ID = pieceID,
                N = pieceNeighbours,
                Source = original.Blocks[i].Source,
                P = piecePosition,
                R = pieceRotation
            };
        }

        return jsonTrack;
    }

    public static Track JsonTrackToTrack(JsonTrackNew original)
    {
        Track track = new Track();
        track.WorldIndex = original.World;

        //Catchall for if the world number isn't set as it won't serialize 0 to file. So tracks will be world 1 by default
        if (track.WorldIndex == 0)
        {
            track.WorldIndex = 1;
        }

        track.Offset = original.Offset;
        track.Orientation = original.Orientation;
        track.Blocks = new List<PieceData>(original.Blocks.Length);

        for (int i = 0; i < original.Blocks.Length; i++)
        {
            string pieceId;
            pieceId = ConvertIntToId(original.Blocks[i].ID);

            int[] intPieceNeighbours = original.Blocks[i].N;

            string[] pieceNeighbours = new string[intPieceNeighbours.Length];
            for(int j = 0; j < intPieceNeighbours.Length; j++)
            {
                pieceNeighbours[j] = ConvertIntToId(intPieceNeighbours[j]);
            }

            // After loading, z is 0, rotation is about z only and scale is one, whatever the piece
            // had before it was saved.
            Vector3 piecePosition = new Vector3(original.Blocks[i].P.x, original.Blocks[i].P.y);

            float pieceRotation = original.Blocks[i].R;
            Quaternion pieceQuaternionRotation = Quaternion.Euler(0, 0, pieceRotation);

            track.Blocks.Add(new PieceData()
            {
                ID = pieceId,
                Neighbors = pieceNeighbours,
                Source = original.Blocks[i].Source,
                Position = piecePosition,
                Rotation = pieceQuaternionRotation,
                Scale = Vector3.one
            });
        }

        return track;
    }

    private static int ConvertIdToInt(string neighbor)
    {
        if (string.IsNullOrEmpty(neighbor))
        {
            return -1;
        }
        
        if (!existingReplacements.ContainsKey(neighbor))
        {
            existingReplacements.Add(neighbor, pieceCounter);
            pieceCounter++;
        }

        return existingReplacements[neighbor];
    }

    private static string ConvertIntToId(int value)
    {
        if(value == -1)
        {
            return string.Empty;
        }
        return value.ToString();
    }
}

public class Track
{
    public int WorldIndex;
    public Vector3 Offset;
    public Vector3 Orientation;

    public List<PieceData> Blocks = new List<PieceData>();

    public const string resourceSubPath = "Track Data/Tracks/";
    public const string fileSubPath = "Tracks/";
    public const string fileExtension = ".json";

    /// <summary>
    /// Local tracks are read from fileName plus ".json" under the Tracks folder. Bundled tracks are
    /// loaded as a TextAsset under resourceSubPath, and null is returned when no such asset is
    /// found.
    /// </summary>
    public static string LoadJson(string fileName, TrackFileLocation location)
    {
        if (location == TrackFileLocation.LocalFolder)
            return IOUtil.LoadText(fileName + fileExtension, fileSubPath);
        else
        {
            string resourcePath = resourceSubPath + fileName;
            TextAsset trackAsset = TRResources.Load<TextAsset>(resourcePath);
            if (trackAsset == null)
            {
                return null;
            }
            return trackAsset.text;
        }
    }

    /// <summary>
    /// Coroutine that passes the loaded Track to callback instead of returning it, and passes null
    /// on failure. Bundled tracks load asynchronously, polling once per frame until done; local
    /// files are read in one step.
    /// </summary>
    public static IEnumerator LoadASyncRoutine(string fileName, TrackFileLocation location, System.Action<Track> callback)
    {
        string json = null;

        // Downloaded campaign data is tried only for local tracks named with the "Level_" prefix,
        // and only when player data exists and loadedCampaignLevelsVersion is not -1.
        bool isCampaignLevel = location == TrackFileLocation.LocalFolder && fileName.StartsWith("Level_");

        if(isCampaignLevel)
        {
            if(GameController.PlayerData != null)
            {
                if(GameController.PlayerData.loadedCampaignLevelsVersion != -1)
                {
                    try
                    {
                        string jsonData = IOUtil.LoadText("DownloadedCampaignLevels", "Campaign");
                        if (!string.IsNullOrEmpty(jsonData))
                        {
                            TrackDataContainer container = JsonUtility.FromJson<TrackDataContainer>(jsonData);
                            if(container != null)
                            {
                                JsonTrackNew dTrack = container.GetTrackDataByName(fileName);
                                if(dTrack != null)
                                {
                                    Track track = TrackConverterNew.JsonTrackToTrack(dTrack);
                                    if(track != null)
                                    {
                                        callback(track);
                                        yield break;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // An exception while reading the downloaded container is logged, and
                        // loading then falls back to the ordinary file below, as it does when the
                        // container has no entry for this name.
                        Debug.LogError("Something went wrong getting downloaded campaign levels");
                    }
                }
            }
        }
        
        if (location == TrackFileLocation.LocalFolder)
            json = IOUtil.LoadText(fileName + fileExtension, fileSubPath);
        else
        {
            string resourcePath = resourceSubPath + fileName;
            TRResourceRequest resourceRequest = TRResources.LoadAsync<TextAsset>(resourcePath);
            while (!resourceRequest.isDone)
                yield return null;
            TextAsset trackAsset = (TextAsset)resourceRequest.asset;
            if (trackAsset == null)
            {
                Debug.LogError("Failed to load track resource! Path: " + resourcePath);
                callback(null);
                yield break;
            }
            json = trackAsset.text;
        }

        // An empty or absent local file, or a bundled asset with empty text, reports null.
        if (string.IsNullOrEmpty(json))
        {
            callback(null);
            yield break;
        }

        Track loadedTrack = InternalLoadTrack(json);

        if(loadedTrack == null)
        {
            callback(null);
            yield break;
        }

        callback(loadedTrack);
    }

    /// <summary>
    /// Parses the text twice: first only for its version, then in full with that version's layout.
    /// An unknown version logs an error and gives null, and any exception during parsing also gives
    /// null, without logging.
    /// </summary>
    private static Track InternalLoadTrack(string json)
    {
        JsonTrackVersion baseTrackInfo;
        try
        {
            baseTrackInfo = JsonUtility.FromJson<JsonTrackVersion>(json);

            Track track = null;

            switch (baseTrackInfo.trackVersion)
            {
                case 0:
                    JsonTrack jTrack0 = JsonUtility.FromJson<JsonTrack>(json);
                    if (jTrack0 != null)
                    {
                        track = TrackConverter.JsonTrackToTrack(jTrack0);
                    }
                    break;
                case 1:
                    JsonTrackNew jTrack1 = JsonUtility.FromJson<JsonTrackNew>(json);
                    if (jTrack1 != null)
                    {
                        track = TrackConverterNew.JsonTrackToTrack(jTrack1);
                    }
                    break;
                default:
                    Debug.LogError("Unknown track version used! " + baseTrackInfo.trackVersion);
                    break;
            }

            return track;
        }
        catch
        {
            return null;
        }
    }

    public Track()
    {
    }

    internal static bool RenameFile(string originalFileName, string newFileName)
    {
        // Both names get the .json extension and are resolved inside the Tracks folder.
        return IOUtil.RenameFile(originalFileName + fileExtension, newFileName + fileExtension, Track.fileSubPath, true);
    }

    public static void SaveJson(string fileName, string json)
    {
        // Writes the text exactly as given, with no conversion.
        IOUtil.SaveText(json, fileName + fileExtension, fileSubPath, false);
    }

    public void SaveAs(string fileName)
    {
        // Always saves in the version 1 layout, so the z position, rotation about other axes and
        // scale are lost on the way to disk.
        JsonTrackNew jTrack = TrackConverterNew.TrackToJsonTrack(this);
        string serialized = JsonUtility.ToJson(jTrack);

        IOUtil.SaveText(serialized, fileName + fileExtension, fileSubPath, false);
    }

    public static List<string> GetAllLocalTrackNames()
    {
        List<string> output = new List<string>();
        // Lists the ".json" files in the Tracks folder, passing "ucl_downloaded" as an extra name
        // argument, and then drops every name that begins with "UCL_".
        string[] allTrackNames = IOUtil.GetFilesIn(fileSubPath, fileExtension, true, new string[] { "ucl_downloaded" });
        for(int i = 0; i < allTrackNames.Length; i++)
        {
            if (!StringExt.StringUtil.StartsWithFast(allTrackNames[i], "UCL_"))
            {
                output.Add(allTrackNames[i]);
            }
        }
        return output;
    }

    /// <summary>
    /// Reads only the World value, parsing with the legacy layout, which works because both layouts
    /// store World under the same name. Empty names and a null parse result give 1.
    /// </summary>
    public static int GetWorldIndexForLocalTrack(string trackName)
    {
        if (string.IsNullOrEmpty(trackName))
        {
            return 1;
        }

        string json = Track.LoadJson(trackName, TrackFileLocation.LocalFolder);
        if(string.IsNullOrEmpty(json))
        {
            //Check if world 1 ucl track exists
            if (trackName.StartsWith("UCL_"))
            {
                // A "UCL_" track that is not found falls back to the "ucl_downloaded" file. That
                // name does not start with "UCL_" under the case-sensitive StartsWith, so the
                // recursion goes at most one level deep.
                return GetWorldIndexForLocalTrack("ucl_downloaded");
            }
        }
        JsonTrack jsonTrack = JsonUtility.FromJson<JsonTrack>(json);

        if (jsonTrack == null)
        {
            //Json couldn't be loaded. default to world 1 
            return 1;
        }
        Track track = TrackConverter.JsonTrackToTrack(jsonTrack);
        if (track.WorldIndex == 0)
        {
            return 1;
        }
        return track.WorldIndex;
    }
}
