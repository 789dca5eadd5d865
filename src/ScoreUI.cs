/*
 * Shows either the current score or the best score from the ScoreManager singleton in a Text
 * field. It refreshes on every GameEvents.ScoreUpdated event and once in Start, so the label is
 * filled before the first event arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.Utils;

public class ScoreUI : BaseBehaviour
{
    public enum Type
    {
        SCORE, BEST_SCORE
    }

    [SerializeField] Type m_scoreType = Type.SCORE;

    [SerializeField] Text m_scoreUI = null;

    protected override void Awake()
    {
        base.Awake();

        GameEvents.ScoreUpdated += HandleScoreUpdated;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Unsubscribing stops the static event from calling into a destroyed component.
        GameEvents.ScoreUpdated -= HandleScoreUpdated;
    }

    protected override void Start()
    {
        base.Start();

        HandleScoreUpdated();
    }

    void HandleScoreUpdated()
    {
        switch(m_scoreType)
        {
            case Type.SCORE:
                m_scoreUI.text = MonoSingleton<ScoreManager>.Instance.Score.ToString();
                break;
            case Type.BEST_SCORE:
                m_scoreUI.text = MonoSingleton<ScoreManager>.Instance.bestScore.ToString();
                break;
        }
    }
}
