/*
 * Shows a multiplier label such as "x1.5" and destroys its own game object once Update has counted
 * m_lifeSpan seconds of existence.
 */
using UnityEngine;
using Core.Utils;
using UnityEngine.UI;

public class MultiplierText : BaseBehaviour
{
    private const string MULTIPLIER_STRING = "x";

    [SerializeField]
    private Text m_text;

    [SerializeField]
    private float m_lifeSpan;
    private float m_lifeTime;

    private Vector3 m_risingVelocity;

    protected override void Start()
    {
    }

    protected override void Update()
    {
        m_lifeTime += Time.deltaTime;
        if (m_lifeTime >= m_lifeSpan)
        {
            Destroy(gameObject);
        }
    }

    public void SetMultiplier(float multiplier)
    {
        // The "0.#" format keeps at most one decimal and drops a trailing zero, so 2 shows as "x2"
        // and 1.46 as "x1.5".
        m_text.text = MULTIPLIER_STRING + string.Format("{0:0.#}", multiplier);
    }
}
