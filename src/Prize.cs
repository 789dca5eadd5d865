/*
 * A bonus gift box: when an object tagged Player enters its trigger, it saves that a bonus prize
 * is available and raises the bonus-collected game and analytics events. It then plays a collect
 * sound and destroys itself once its ascend animation ends.
 */
using Core.Utils;
using UI;
using Core.Audio;
using Core.Analytics;
using UnityEngine;

public class Prize : BaseBehaviour
{
    private const string ANIM_GIFTBOXHOVER = "GiftBoxHover";
    private const string ANIM_GIFTBOXASCEND = "GiftBoxAscend";
    private const string ANIM_GIFTBOXSPAWN = "GiftBoxSpawn";

    private const string PLAYER_TAG = "Player";

    [SerializeField]
    private UIAnimator m_anim;

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == PLAYER_TAG)
        {
            SaveDataManager.SetBool("bonus_prize_available", true);
            GameEvents.SendBonusCollectedEvent();
            Dispatcher.SendEvent("bonus_prize_collected");

            m_anim.PlayAnimation(ANIM_GIFTBOXASCEND, () =>
            {
                Destroy(gameObject);
            });

            AudioManager.Instance.PlayOneShot(AudioClips.BONUS_GIFT_COLLECTED);
        }
    }
}
