/*
 * Drives an on-screen marker for a ghost player. It shows the opponent's name and avatar, the
 * distance between ghost and local player, and an arrow toward the edge the marker is clamped to.
 * OnEnable reads the opponent for the current game mode and plays the fade-in. In normal mode, or
 * when a daily challenge has no opponent, it deactivates instead. Update does nothing until
 * SetGhostTarget supplies a ghost, which also points the GUIObjectFollower at it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class GhostIndicator : MonoBehaviour
{
    [SerializeField]
    private TSGUI.TSEffectsGroup fadeInEffect;
    
    [SerializeField]
    private TSGUI.TSEffectsGroup fadeOutEffect;

    [SerializeField]
    private Text distanceText;

    [SerializeField]
    private Text playernameText;

    [SerializeField]
    private Image avatarImage;

    [SerializeField]
    private GameObject noFacebookParentGameObject;
        
    [SerializeField]
    private GUIObjectFollower objectFollowerScript;

    /// <summary>
    /// Inspector-editable link from a clamp direction to the arrow objects shown for it.
    /// </summary>
    [Serializable]
    private class DirectionGameObjectPair
    {
        public Direction Direction;
        public List<GameObject> Gameobjects = new List<GameObject>();
    }

    [SerializeField]
    private List<DirectionGameObjectPair> arrows = new List<DirectionGameObjectPair>();

    private GhostPlayer ghost;

    /// <summary>
    /// Last distance written to the label, so the string is rebuilt only when the rounded value
    /// changes.
    /// </summary>
    private int previousDistance = -1;

    /// <summary>
    /// Starts at the enum's zero value, Left, not None.
    /// </summary>
    private Direction lastSetDirection;

    /// <summary>
    /// Shows the indicator.
    /// </summary>
    public void ShowIndicator()
    {
        if (fadeInEffect != null)
        {
            this.fadeInEffect.Play();
        }
    }

    /// <summary>
    /// Hides the indicator.
    /// </summary>
    public void HideIndicator()
    {
        if (fadeOutEffect != null)
        {
            this.fadeOutEffect.Play();
        }
    }

    private void OnEnable()
    {
        string playerName = string.Empty;
        Sprite playerImage = null;

        // Other modes leave the name empty and the image null, so SetPlayerNameAndImage falls back
        // to the localized generic ghost name.
        switch (Singleton<GameController>.Instance.GameMode)
        {
            case GameMode.Normal:
            {
                SetGhostTarget(null);
                // After this break, SetPlayerNameAndImage still runs on the now inactive object.
                gameObject.SetActive(false);
                break;
            }

            case GameMode.Multiplayer:
            {
                MatchLobbyInfoObj matchInfo = Singleton<MultiplayerController>.Instance.CurrentMatch;
                MultiplayerPlayer otherPlayer = matchInfo.GetOtherPlayer();
                
                if (!string.IsNullOrEmpty(otherPlayer.FacebookId) && otherPlayer.ProfilePicture != null)
                {
                    // The sprite covers the whole profile texture, with its pivot at the
                    // bottom-left corner (Vector2.zero).
                    Rect spriteRect = new Rect(0,0, otherPlayer.ProfilePicture.width, otherPlayer.ProfilePicture.height); 
                    playerImage = Sprite.Create(otherPlayer.ProfilePicture, spriteRect, Vector2.zero);
                }

                playerName = otherPlayer.PlayerName;
                this.ShowIndicator();

                break;
            }

            case GameMode.DailyChallenge:
            {
                DailyChallengePlayer otherPlayer = Singleton<DailyChallengeController>.Instance.CurrentOtherPlayer;

                if (otherPlayer == null)
                {
                    SetGhostTarget(null);
                    gameObject.SetActive(false);
                    break;
                }
                
                if (!string.IsNullOrEmpty(otherPlayer.FacebookId) && otherPlayer.ProfilePicture != null)
                {
                    Rect spriteRect = new Rect(0,0, otherPlayer.ProfilePicture.width, otherPlayer.ProfilePicture.height); 
                    playerImage = Sprite.Create(otherPlayer.ProfilePicture, spriteRect, Vector2.zero);
                }

                playerName = otherPlayer.PlayerName;
                    
                this.ShowIndicator();
                break;
            }
        }

        SetPlayerNameAndImage(playerName, playerImage);
    }

    /// <summary>
    /// Sets the ghost target.
    /// </summary>
    /// <param name="ghost">Ghost.</param>
    public void SetGhostTarget(GhostPlayer ghost)
    {
        this.ghost = ghost;

        // A null ghost makes Update return early, but it leaves the follower's Target as it was.
        if (ghost == null)
        {
            return;
        }
        
        if (objectFollowerScript == null)
        {
            return;
        }

        this.objectFollowerScript.Target = ghost.transform;
    }

    /// <summary>
    /// Sets the player name.
    /// </summary>
    /// <param name="playerName">Player name.</param>
    private void SetPlayerNameAndImage(string playerName, Sprite playerImage)
    {
        if (playernameText == null)
        {
            return;
        }

        // The placeholder is shown exactly when there is no avatar. Without a new image, the
        // previous avatar sprite is left in place.
        noFacebookParentGameObject.SetActive(playerImage == null);

        if (playerImage != null)
        {
            avatarImage.sprite = playerImage;
        }
             
        if (string.IsNullOrEmpty(playerName))
        {
            playerName = TSLocalization.GetTranslation("generic_ghost_name_txt");
        }

        playernameText.text = playerName;
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        if (ghost == null || objectFollowerScript == null)
        {
            return;
        }

        // Falls back to this object's own position when the level has no physical player.
        var playerPos = SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer != null
            ? SingleSceneSingleton<LevelManager>.Instance.PhysicalPlayer.transform.position
            : transform.position;

        // Positive while the ghost's furthest x is ahead of the player. A ghost at 152.6 and a
        // player at 140.2 give 12.4, which rounds to 12 and shows as "12m".
        var distance = Mathf.RoundToInt(ghost.FurthestDistance - playerPos.x);
        if (previousDistance != distance)
        {
            distanceText.text = distance + "m";
            previousDistance = distance;
        }
        
        if (objectFollowerScript != null)
        {
            var dir = objectFollowerScript.ClampDirection;
            
            // Arrow objects are changed only on a direction change, so the loops below do not run
            // every frame.
            if (lastSetDirection == dir)
                return;
            
            lastSetDirection = dir;
            
            if (distanceText != null)
            {
                // The distance label is visible only while the marker is clamped to an edge or
                // corner.
                distanceText.gameObject.SetActive(dir != Direction.None);
            }

            // Every arrow is hidden first, so switching direction or returning to None leaves no
            // stale arrow visible.
            for (int i = 0; i < arrows.Count; ++i)
            {
                DirectionGameObjectPair pair = arrows[i];
                if (pair == null)
                {
                    continue;
                }

                foreach (var gameObject in pair.Gameobjects)
                {
                    if (gameObject == null)
                    {
                        continue;
                    }

                    gameObject.SetActive(false);
                }
            }

            foreach (var pair in arrows)
            {
                if (pair == null)
                {
                    continue;
                }

                if (pair.Direction != dir)
                {
                    continue;
                }
                
                foreach (var gameObject in pair.Gameobjects)
                {
                    if (gameObject == null)
                    {
                        continue;
                    }

                    gameObject.SetActive(true);
                }
                
                // Only the first entry matching the direction is shown, even if later entries
                // share it.
                break;
            }
        }
    }
}
