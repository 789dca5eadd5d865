/*
 * Drives one animal model's Animator, collider and rigidbody. Configure must run first to choose
 * between the Fly and Walk states and to set the playback speed. Each animation method plays one
 * Animator state by name, and Walk can also start the footsteps loop on this object. Jump is the
 * only method with a callback, which runs a fixed time after the state starts.
 */
using System;
using System.Collections;
using Core.Audio;
using UnityEngine;

/// <summary>
/// The component on an animal's model prefab: its animation states on the Animator, its
/// collider and rigidbody. The pawn's walk plays the footsteps loop on the footsteps channel.
/// </summary>
public class PlayerModel : MonoBehaviour
{
    public const int FOOTSTEPS_CHANNEL = 5;
    public const float JUMP_LENGTH = 0.5f;

    private const string ANIM_WALK = "Walk";
    private const string ANIM_FLY = "Fly";
    private const string ANIM_IDLE = "Idle";
    private const string ANIM_IDLE_IN_GAME = "IdleInGame";
    private const string ANIM_JUMP = "Jump";
    private const string ANIM_FALLING = "Falling";
    private const string ANIM_ATTACK = "Attack";
    private const string SILHOUETTE_COLOUR = "_Color";

    [SerializeField]
    private Animator m_animator;

    /// <summary>
    /// This stays false until Configure is called, so before then Walk plays the Walk state even
    /// for a flyer.
    /// </summary>
    private bool m_isFlyer;

    public void Configure(bool isFlyer, float animSpeed)
    {
        m_isFlyer = isFlyer;
        // Animator.speed scales the playback of every state, so 2 plays twice as fast; the wait in
        // FinishJump is JUMP_LENGTH seconds whatever this speed is.
        GetAnimator().speed = animSpeed;
    }

    public void SetTrigger(bool isTrigger)
    {
        GetComponent<BoxCollider>().isTrigger = isTrigger;
    }

    public void SetKinematic(bool isKinematic, bool useGravity)
    {
        Rigidbody rigidBody = GetComponent<Rigidbody>();
        rigidBody.isKinematic = isKinematic;
        rigidBody.useGravity = useGravity;
    }

    public void SetSilhouette()
    {
        SkinnedMeshRenderer meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        // Renderer.materials gives this renderer its own instances of the materials, so only this
        // model turns black. Only the first SkinnedMeshRenderer found under the object is tinted.
        Material[] materials = meshRenderer.materials;
        for (int i = 0; i < materials.Length; i++)
        {
            materials[i].SetColor(SILHOUETTE_COLOUR, Color.black);
        }
    }

    public void Walk(bool playFootsteps)
    {
        GetAnimator().Play(m_isFlyer ? ANIM_FLY : ANIM_WALK);

        if (playFootsteps)
        {
            // The sound is started only when the caller asks for it. It is attached to this game
            // object on FOOTSTEPS_CHANNEL.
            AudioManager.Instance.Play(AudioClips.FOOTSTEPS, FOOTSTEPS_CHANNEL, 0u, true, true, null, gameObject);
        }
    }

    public void Idle()
    {
        GetAnimator().Play(ANIM_IDLE);
    }

    public void IdleInGame()
    {
        GetAnimator().Play(ANIM_IDLE_IN_GAME);
    }

    public void Falling()
    {
        GetAnimator().Play(ANIM_FALLING);
    }

    public void Attack()
    {
        GetAnimator().Play(ANIM_ATTACK);
    }

    public void Jump(Action onFinished)
    {
        GetAnimator().Play(ANIM_JUMP);
        // The callback is a coroutine on this behaviour, so Unity drops it if the object is
        // deactivated or destroyed within JUMP_LENGTH. Each call to Jump schedules its own
        // callback.
        StartCoroutine(FinishJump(onFinished));
    }

    private IEnumerator FinishJump(Action onFinished)
    {
        yield return new WaitForSeconds(JUMP_LENGTH);

        if (onFinished != null)
        {
            onFinished();
        }
    }

    private Animator GetAnimator()
    {
        // This falls back to the component on the same object when the serialized field is unset;
        // Unity's null test is also true for a destroyed Animator.
        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
        }
        return m_animator;
    }
}
