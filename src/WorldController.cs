using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world map: the level nodes of the three world scenes. A node is unlocked up to the last
/// level the player's level and scores allow (PlayerLevelScoreModel), plus levels unlocked here
/// (the tutorial unlocks level 2). Selecting a node goes to LevelSelectionViewController.
/// </summary>
public class WorldController : MonoBehaviour
{
    private static readonly string[] worldSceneContainers = { "Level_selection_world1", "Level_selection_world2", "Level_selection_world3" };

    public static WorldController Instance { get; private set; }

    public bool IsInitialised { get; private set; }

    private readonly List<WorldLevelNode> nodes = new List<WorldLevelNode>();
    private readonly List<int> extraUnlockedLevels = new List<int>();

    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    /// <summary>
    /// True once this controller exists and the world scenes have registered their containers.
    /// </summary>
    public static bool HasWorldLevelselectionsLoaded()
    {
        if (Instance == null)
            return false;

        for (int i = 0; i < worldSceneContainers.Length; i++)
        {
            if (SceneContainerObject.GetReference(worldSceneContainers[i]) == null)
                return false;
        }
        return true;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Collects the nodes of the loaded world scenes, sets their locks and records the saved level
    /// as selected, without opening anything.
    /// </summary>
    public void Init()
    {
        nodes.Clear();
        for (int i = 0; i < worldSceneContainers.Length; i++)
        {
            GameObject container = SceneContainerObject.GetReference(worldSceneContainers[i]);
            if (container != null)
                nodes.AddRange(container.GetComponentsInChildren<WorldLevelNode>(true));
        }
        nodes.AddRange(GetComponentsInChildren<WorldLevelNode>(true));

        UpdateLocks();
        IsInitialised = true;

        WorldLevelNode current = GetNode(PlayerData.selectedLevelIndex);
        if (current != null)
            Select(current, true, false);
    }

    public void UnlockLevel(int levelIdentifier)
    {
        if (!extraUnlockedLevels.Contains(levelIdentifier))
            extraUnlockedLevels.Add(levelIdentifier);

        WorldLevelNode node = GetNode(levelIdentifier);
        if (node != null)
            node.Locked = false;
    }

    /// <summary>
    /// Moves the selection to the level after the saved one when it is unlocked; otherwise the
    /// saved level stays selected.
    /// </summary>
    public void SelectNextNode(bool instant)
    {
        UpdateLocks();

        WorldLevelNode node = GetNode(PlayerData.selectedLevelIndex + 1);
        if (node == null || node.Locked)
            node = GetNode(PlayerData.selectedLevelIndex);

        if (node != null)
            Select(node, instant, false);
    }

    public void OnNodeClicked(WorldLevelNode node)
    {
        if (!IsInitialised)
            return;

        Select(node, false, true);
    }

    private void Select(WorldLevelNode node, bool instant, bool showPopup)
    {
        LevelSelectionViewController levelSelection = FindObjectOfType<LevelSelectionViewController>();
        if (levelSelection != null)
            levelSelection.OnLevelNodeSelected(node, instant, showPopup);
    }

    private void UpdateLocks()
    {
        int lastUnlockedLevel = PlayerData.LevelScores.GetLastUnlockedLevelBasedOnPlayerLevelAndScores();
        for (int i = 0; i < nodes.Count; i++)
        {
            WorldLevelNode node = nodes[i];
            node.Locked = node.Identifier > lastUnlockedLevel && !extraUnlockedLevels.Contains(node.Identifier);
        }
    }

    private WorldLevelNode GetNode(int levelIdentifier)
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i] != null && nodes[i].Identifier == levelIdentifier)
                return nodes[i];
        }
        return null;
    }
}
