/*
 * Registers every gameplay key in a shared key-to-bucket dictionary, pointing each one at this
 * instance, and reports the bucket's own name separately. Until AddKeys runs on a dictionary, that
 * dictionary holds none of these keys.
 */
using System.Collections.Generic;
using UnityEngine;

public class BucketGameplay : BucketBase
{
	private const string BUCKET_KEY = "BUCKET_GAMEPLAY";

	public const string TUTORIAL_PLAYED = "tutorial_played";

	public const string COUNTDOWN_STARTED_TIMESTAMP = "countdown_started_timestamp";

	public const string HELPER_LINE_TUTORIAL_COMPLETE = "helper_line_tutorial_complete";


    public const string TIME_SINCE_LAST_PRIZE = "time_since_last_prize";

    public const string BONUS_PRIZE_AVAILABLE = "bonus_prize_available";

    /// <summary>
    /// Unlike the other keys, this string is upper-case, so any lookup must use it exactly as
    /// written.
    /// </summary>
    public const string UNVIEWED_MODEL = "UNVIEWED_MODEL";

    public const string SCORE = "score";

    public const string BEST_SCORE = "best_score";

    public const string TIMES_BEATEN_HIGHSCORE = "times_beaten_highscore";

    public const string GAMES_PLAYED = "games_played";

    public const string COUNTDOWN_CURRENT_TIMER = "countdown_current_timer";

    public const string CAGED_ANIMAL_UNLOCK = "caged_animal_unlock";

    public const string CAN_SHOW_COLLECTION_TUTORIAL = "can_show_collection_tutorial";

	public const string SHOWED_COLLECTION = "showed_collection";

    public const string END_OF_FTUE_TIME = "end_of_ftue_time";

	/// <summary>
	/// Dictionary.Add throws ArgumentException on a duplicate key. So calling this twice on one
	/// dictionary, or another bucket registering the same string, fails at the first clash and
	/// leaves the later keys unregistered.
	/// </summary>
	public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
	{
		keyBucketDict.Add(TUTORIAL_PLAYED, this);
		keyBucketDict.Add(COUNTDOWN_STARTED_TIMESTAMP, this);
		keyBucketDict.Add(HELPER_LINE_TUTORIAL_COMPLETE, this);
		keyBucketDict.Add(TIME_SINCE_LAST_PRIZE, this);
		keyBucketDict.Add(BONUS_PRIZE_AVAILABLE, this);
		keyBucketDict.Add(UNVIEWED_MODEL, this);
		keyBucketDict.Add(SCORE, this);
		keyBucketDict.Add(BEST_SCORE, this);
		keyBucketDict.Add(TIMES_BEATEN_HIGHSCORE, this);
		keyBucketDict.Add(GAMES_PLAYED, this);
		keyBucketDict.Add(COUNTDOWN_CURRENT_TIMER, this);
		keyBucketDict.Add(CAGED_ANIMAL_UNLOCK, this);
		keyBucketDict.Add(CAN_SHOW_COLLECTION_TUTORIAL, this);
        keyBucketDict.Add(SHOWED_COLLECTION, this);
        keyBucketDict.Add(END_OF_FTUE_TIME, this);
    }

	/// <summary>
	/// This name is returned on its own and is never added to the dictionary.
	/// </summary>
	public override string GetBucketKey()
	{
		return BUCKET_KEY;
	}
}
