/*
 * Holds the serialized rows of a leaderboard display; each row fills its rank, name and score
 * texts and tints them yellow for the current user or white otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class VisualRankingGroup
{
    [Serializable]
    public class Rank
    {
        [SerializeField]
        private Text rankText;

        [SerializeField]
        private Text nameText;

        [SerializeField]
        private Text scoreText;

        private GameController GameController => Singleton<GameController>.Instance;

        /// <summary>
        /// The score is formatted as a minutes-seconds time outside endless mode and as a plain
        /// number in endless mode; any missing text reference is skipped.
        /// </summary>
        public void SetRanking(string rank, string name, float score, bool isUser)
        {
            Color color = new Color(1f, 1f, 1f, 1f);
            if (isUser)
            {
                // The yellow tint marks the user's own row.
                color = new Color(1f, 0.925f, 0f, 1f);
            }
            if (rankText != null)
            {
                rankText.text = rank;
                rankText.color = color;
            }
            if (nameText != null)
            {
                nameText.text = name;
                nameText.color = color;
            }
            if (scoreText != null)
            {
                if (!GameController.IsEndlessMode())
                {
                    scoreText.text = TimeToStringUtil.SecondsToStringMMSSZZ(score);
                }
                else
                {
                    scoreText.text = score.ToString();
                }
                scoreText.color = color;
            }
        }

        /// <summary>
        /// The response's rank is zero-based, so it is shown plus one; a score of exactly zero
        /// shows a dash instead. Example: Rank 0 with score 12.5 shows 1, and any score of 0 shows
        /// a dash.
        /// </summary>
        public void SetRanking(ScoreRankResponse ranking)
        {
            Color color = new Color(1f, 1f, 1f, 1f);
            if (ranking.IsUser)
            {
                color = new Color(1f, 0.925f, 0f, 1f);
            }
            if (rankText != null)
            {
                if (ranking.Score == 0f)
                {
                    rankText.text = "-";
                }
                else
                {
                    rankText.text = (ranking.Rank + 1).ToString();
                }
                rankText.color = color;
            }
            if (nameText != null)
            {
                nameText.text = ranking.Name;
                nameText.color = color;
            }
            if (scoreText != null)
            {
                if (!GameController.IsEndlessMode())
                {
                    scoreText.text = TimeToStringUtil.SecondsToStringMMSSZZ(ranking.Score);
                }
                else
                {
                    scoreText.text = ranking.Score.ToString();
                }
                scoreText.color = color;
            }
        }
    }

    /// <summary>
    /// Rows of the group, assigned in the Inspector.
    /// </summary>
    public Rank[] ranksInGroup;
}
