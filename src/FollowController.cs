/*
 * Moves an animal along behind an IFollowTarget, walking toward the target's next platform
 * whenever it falls farther behind than its configured distance. An animal can start caged. When
 * the player touches its trigger, it is freed, moves a short distance toward the player and raises
 * unlock events, after which Update lets it follow. StoreState and Revert keep a memento copy of
 * the follow state and position, so a continue can roll the animal back. GameEvents Continue
 * re-enables following and Reset destroys the object. Because the class implements IFollowTarget
 * itself, another animal can follow it.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Animations;

public class FollowController : Core.Utils.BaseBehaviour, IFollowTarget
{
    /// <summary>
    /// MemberwiseClone makes a shallow copy: a clone shares the target and platform references but
    /// holds its own flags and position.
    /// </summary>
    [Serializable]
    private class State
    {
        public IFollowTarget target;
        public Transform nextPlatform;
        public Vector3 position;
        public bool failedTooLong;
        public bool isCaged;
        public bool stopNext;
        public bool canFollow = true;

        public State Clone()
        {
            return this.MemberwiseClone() as State;
        }

    }

    private const float CAGED_ANIMAL_SCALE = 0.7f;
    private const float CAGED_ANIMAL_Y_POSITION = 0.1f;
    private const float CAGED_ANIMAL_Y_ROTATION = -90f;
    private const float SPEED = 5f;
    /// <summary>
    /// This is extra slack on top of m_distance: a standing animal starts walking only beyond
    /// distance plus leash, and a walking one keeps going until it is within m_distance.
    /// </summary>
    private const float LEASH_DISTANCE = 0.75f;

    [SerializeField]
    private Transform m_modelContainer;

    [SerializeField]
    private AnimationCurve m_spawnCurve;

    State m_state = new State();
    State m_memento;

    PlayerModel m_playerModel;

    float m_distance;
    bool m_isWalking;

    private PlayerModelAccessor m_accessor;



    protected override void Awake()
    {
        base.Awake();
        GameEvents.Continue += HandleContinue;
        GameEvents.Reset += HandleReset;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.Continue -= HandleContinue;
        GameEvents.Reset -= HandleReset;
    }

    private void HandleReset()
    {
        Destroy(gameObject);
    }

    private void HandleContinue()
    {
        m_state.canFollow = true;
    }

    public string GetName()
    {
        return Core.Localisation.TextManager.Get(m_accessor.localisationKey);
    }

    /// <summary>
    /// Every model is scaled to CAGED_ANIMAL_SCALE, caged or not. Caged animals are also raised,
    /// turned, made kinematic triggers and registered with TrailController. GetName and Update's
    /// walk and idle calls rely on fields set here.
    /// </summary>
    public void Config(IFollowTarget target, PlayerModelAccessor accessor, float distance, bool caged = false)
    {
        m_state.target = target;
        m_distance = distance;
        m_accessor = accessor;
        m_playerModel = Instantiate<PlayerModel>(accessor.playerModel, m_modelContainer, false);
        m_playerModel.transform.localScale = Vector3.one * CAGED_ANIMAL_SCALE;

        m_state.isCaged = caged;
        if (caged)
        {
            m_playerModel.transform.localPosition += Vector3.up * CAGED_ANIMAL_Y_POSITION;
            transform.localRotation = Quaternion.Euler(new Vector3(0f, CAGED_ANIMAL_Y_ROTATION, 0f));
            m_playerModel.SetTrigger(true);
            m_playerModel.SetKinematic(true, false);

            Core.Utils.MonoSingleton<TrailController>.Instance.CreateCaged(this);

        }

        SkinnedMeshRenderer renderer = m_playerModel.GetComponentInChildren<SkinnedMeshRenderer>();
        // Keeps only the renderer's first material and drops any extra slots.
        renderer.materials = new Material[] { renderer.materials[0] };
    }

    public void SetContainer(Transform container)
    {
        this.transform.SetParent(container);
    }

    public void SetTarget(IFollowTarget target)
    {
        m_state.target = target;
    }

    public void SetPreviousTarget(IFollowTarget target)
    {
        // Needs a prior StoreState; m_memento stays null until then.
        m_memento.target = target;
    }

    /// <summary>
    /// The world position is saved separately because movement never updates State.position.
    /// </summary>
    public void StoreState()
    {
        m_memento = m_state.Clone();
        m_memento.position = transform.position;
    }

    /// <summary>
    /// With no snapshot and a too-long failure on unlock, a snapshot is built at the target's
    /// position with the model hidden, so Update can later scale the animal back in beside its
    /// target.
    /// </summary>
    public void Revert()
    {
        if (m_memento == null && m_state.failedTooLong)
        {
            m_memento = m_state.Clone();
            m_memento.position = m_memento.target.GetPosition();
            m_modelContainer.gameObject.SetActive(false);
        }
        // Cloning again keeps later changes to m_state out of the memento, so Revert can be
        // repeated.
        m_state = m_memento.Clone();
        this.transform.position = m_state.position;
        m_state.failedTooLong = false;
    }

    void OnTriggerEnter(Collider other)
    {
        if (m_state.isCaged)
        {
            if (other.tag == "Player")
            {
                PlayerPawn player = Core.Utils.MonoSingleton<Gameplay>.Instance.GetPlayerPawn();
                // This is read at contact time, so after the unlock tween the freed animal heads
                // for the platform the player was targeting when touched.
                Transform currentPlatform = player.GetTargetPlatfrom();




                player.ShowLove(this);

                // This moves m_distance from the animal toward the player. For example, with the
                // animal at the origin, the player 3 units along x and m_distance 1, the target
                // point is (1,0,0).
                Vector3 location = this.transform.position + (player.transform.position - this.transform.position).normalized * m_distance;

                m_state.failedTooLong = Core.Utils.MonoSingleton<Gameplay>.Instance.WasTooLong();

                if (m_state.failedTooLong)
                {
                    Core.Utils.MonoSingleton<TrailController>.Instance.FakeWasFirst(this);
                }

                GameEvents.SendAnimalUnlockedEvent(this);

                TravelToLocation(location,
                delegate ()
                {
                    this.transform.LookAt(player.transform.position);
                    m_state.isCaged = false;

                    // If the run has already failed, the freed animal stands still until
                    // HandleContinue re-enables following.
                    m_state.canFollow = !Core.Utils.MonoSingleton<Gameplay>.Instance.HasFailed();
                    m_state.nextPlatform = currentPlatform;

                    GameEvents.SendAnimalUnlockAnimCompleteEvent(this);

                });
            }
        }
    }

    public void TravelToLocation(Vector3 location, Action callback = null)
    {
        StartCoroutine(DoTravelToLocation(location, callback));
    }

    /// <summary>
    /// The movement is linear over 0.15 s. On the last frame timer/time can exceed 1, but
    /// Vector3.Lerp clamps it, so the animal ends exactly at location before the callback runs.
    /// </summary>
    IEnumerator DoTravelToLocation(Vector3 location, Action callback = null)
    {
        float timer = 0f;
        const float time = 0.15f;
        Vector3 startPos = this.transform.position;

        while (timer < time)
        {
            timer += Time.deltaTime;
            this.transform.position = Vector3.Lerp(startPos, location, timer / time);
            yield return null;
        }

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// The animal grows from zero scale along m_spawnCurve, whose last key time sets the duration.
    /// The final line applies the end value because the loop can stop short of totalTime.
    /// </summary>
    IEnumerator ScaleUp()
    {
        Vector3 startScale = this.transform.localScale;
        m_playerModel.SetKinematic(true, false);
        this.transform.localScale = Vector3.zero;
        m_modelContainer.gameObject.SetActive(true);

        float timer = 0f;
        float totalTime = m_spawnCurve.keys[m_spawnCurve.length - 1].time;

        while (timer < totalTime)
        {
            this.transform.localScale = Vector3.one * m_spawnCurve.Evaluate(timer);
            timer += Time.deltaTime;
            yield return null;
        }

        this.transform.localScale = Vector3.one * m_spawnCurve.Evaluate(totalTime);
    }

    protected override void Update()
    {
        // With no target, delta is zero and the animal idles.
        Vector3 delta = m_state.target != null ? m_state.target.GetPosition() - this.transform.position : Vector3.zero;
        if (m_state.canFollow && !m_state.isCaged && delta.magnitude > m_distance)
        {
            // A hidden model reappears only once the target is beyond distance plus leash; within
            // that range Update returns early and the model stays hidden.
            if (m_modelContainer != null && !m_modelContainer.gameObject.activeInHierarchy)
            {
                if (delta.magnitude > (m_distance + LEASH_DISTANCE))
                {
                    bool tooSoon = Core.Utils.MonoSingleton<Gameplay>.Instance.HasFailed() && !Core.Utils.MonoSingleton<Gameplay>.Instance.WasTooLong();
                    if (!tooSoon)
                    {
                        StartCoroutine(ScaleUp());
                    }
                }
                else
                {
                    return;
                }
            }

            if (m_state.nextPlatform == null)
            {
                m_state.nextPlatform = m_state.target.GetTargetPlatfrom();
            }

            // A standing animal needs distance plus leash before it starts moving, while a walking
            // one continues until the else branch idles it at m_distance or closer. For example,
            // with m_distance 1 it starts beyond 1.75 and stops at 1.
            if (delta.magnitude < (m_distance + LEASH_DISTANCE) && m_isWalking == false)
            {
                return;
            }

            Vector3 oldPosition = this.transform.position;

            this.transform.position += transform.forward * Time.deltaTime * SPEED;

            // The two vectors toward the platform, before and after the step, point opposite ways
            // only when the step passed the platform; for example, (1,0,0)·(-0.2,0,0) = -0.2.
            bool isCrossingThreshold = Vector3.Dot((m_state.nextPlatform.position - oldPosition), (m_state.nextPlatform.position - transform.position)) < 0f;

            // After a failure that was not too long, following stops at the first crossing. After
            // a too-long failure, stopNext allows one more crossing, and the second crossing
            // returns before retargeting.
            if (isCrossingThreshold)
            {
                if (Core.Utils.MonoSingleton<Gameplay>.Instance.HasFailed())
                {
                    if (!Core.Utils.MonoSingleton<Gameplay>.Instance.WasTooLong() || m_state.stopNext)
                    {

                        m_state.canFollow = false;
                        m_state.stopNext = false;
                        if (Core.Utils.MonoSingleton<Gameplay>.Instance.WasTooLong())
                        {
                            return;
                        }
                    }
                    else
                    {
                        m_state.stopNext = true;
                    }

                }
                m_state.nextPlatform = m_state.target.GetTargetPlatfrom();
            }

            if (!m_isWalking)
            {
                m_playerModel.Walk(false);
                m_isWalking = true;
            }

            // Facing the platform makes the next frame's forward step head toward it.
            this.transform.LookAt(m_state.nextPlatform);


        }
        else
        {
            if (m_isWalking)
            {
                m_isWalking = false;
                m_playerModel.IdleInGame();
            }
        }

    }

    /// <summary>
    /// Exposes nextPlatform so that an animal following this one walks toward the same platform.
    /// </summary>
    public Transform GetTargetPlatfrom()
    {
        return m_state.nextPlatform;
    }

    public Vector3 GetPosition()
    {
        return this.transform.position;
    }
}
