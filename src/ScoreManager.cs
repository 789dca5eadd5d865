using Core.Utils;

/// <summary>
/// The round's score and the best score, kept in BucketGameplay with the games played and the
/// times the best score was beaten. GameEvents.ScoreUpdated is raised on each change.
/// </summary>
public class ScoreManager : MonoSingleton<ScoreManager>
{
    public int Score
    {
        get
        {
            return SaveDataManager.GetInt(BucketGameplay.SCORE, 0);
        }
    }

    public int bestScore
    {
        get
        {
            return SaveDataManager.GetInt(BucketGameplay.BEST_SCORE, 0);
        }
    }

    public void AddScore(int points)
    {
        SaveDataManager.SetInt(BucketGameplay.SCORE, Score + points);
        GameEvents.SendScoreUpdatedEvent();
    }

    public void ResetScore()
    {
        SaveDataManager.SetInt(BucketGameplay.SCORE, 0);
        GameEvents.SendScoreUpdatedEvent();
    }

    // The round is over: counts the game (once for a round continued after a fall) and keeps the best score.
    public void EndRound(bool countGame)
    {
        if (countGame)
        {
            SaveDataManager.SetInt(BucketGameplay.GAMES_PLAYED, SaveDataManager.GetInt(BucketGameplay.GAMES_PLAYED, 0) + 1);
        }

        if (Score > bestScore)
        {
            if (bestScore > 0)
            {
                SaveDataManager.SetInt(BucketGameplay.TIMES_BEATEN_HIGHSCORE, SaveDataManager.GetInt(BucketGameplay.TIMES_BEATEN_HIGHSCORE, 0) + 1);
            }
            SaveDataManager.SetInt(BucketGameplay.BEST_SCORE, Score);
        }

        GameEvents.SendScoreUpdatedEvent();
    }
}
