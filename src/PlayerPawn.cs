/*
 * Drives the on-screen player character: it swaps in the equipped inventory model, turns toward
 * the next platform, plays walk, idle, jump and attack animations, and hands its rigidbody to
 * physics when thrown or falling. Update records each frame's displacement, which ThrowForward and
 * Falling scale into impulse force and spin. RotateToFacePlatform starts a short-delay coroutine
 * that plays a turning sound, optionally jumps, and then lets Update lerp the rotation until it
 * snaps to face the platform. Reset, raised through GameEvents, returns the model to its local
 * origin and kinematic state.
 */
using UnityEngine;
using System;
using System.Collections;
using Core.Utils;
using Core.Audio;
using System.Collections.Generic;
using PlankServerObjects;

public class PlayerPawn : BaseBehaviour, IFollowTarget
{
	#region "Constants"
	public const string INVENTORY_CATEGORY = "playermodel";
	public const float HEART_DURATION = 1.5f;
	public const float CROSSOVER_SPEED = 0.15f;
	/// <summary>
	/// Fraction of the model height covered by the ground ray. The ray starts at half the height
	/// above the pawn, so for a height of 2 it starts 1 above and reaches 1.4, ending 0.4 below the
	/// pawn.
	/// </summary>
	private const float LENGTH_OF_GROUND_RAYCAST = 0.7f;
	/// <summary>
	/// Only rolled when the previous turning sound was not vocal.
	/// </summary>
	private const float CHANCE_OF_VOCAL_TURNING_SOUND = 0.33f;
	/// <summary>
	/// Chance of silence whenever the vocal roll did not pick a sound.
	/// </summary>
	private const float CHANCE_OF_NO_TURNING_SOUND = 0.5f;
	#endregion
	#region "Editor Members"
	[SerializeField]
	private float m_throwPower;
	[SerializeField]
	private float m_throwPowerShort = 1f;
	[SerializeField]
	private float m_spinPower;
	[SerializeField]
	private Transform m_modelContainer;

	[Space(10), Header("Player Animation Settings")]
	[SerializeField]
	private AnimationCurve m_animCurve;
	[SerializeField]
	private float m_jumpTurnSpeed;
	[SerializeField]
	private float m_overallAnimSpeed = 1f;

	[SerializeField]
	private GameObject m_heartAnim;
    #endregion
    #region "Privates"
    /// <summary>
    /// Movement over the last frame. Throws and falls turn it into force and torque.
    /// </summary>
    private Vector3 m_deltaDisplacement;
	private Vector3 m_lastPosition;
	private Rigidbody m_rigidBody;
	private Transform m_targetPlatform;
	private Vector3 m_targetPoint;
	private Quaternion m_targetRotation;

	/// <summary>
	/// Cleared when a turn starts and set again only by OnJumpFinished. AllowInput reads it unless
	/// settings let input through regardless.
	/// </summary>
	private bool m_isPlayerPawnReady = false;
	private bool m_allowRotation;
	private bool m_isWalking;
	private float m_lerpTime;
	private bool m_falling;
	private Vector3 m_characterSize;
	/// <summary>
	/// Blocks two vocal turning sounds in a row, except when there are no platforms yet.
	/// </summary>
	private bool m_lastTurningSoundWasVocal;
	private PlayerModel m_playerModel;
	private PlayerModelAccessor m_accessor;
	private List<PlayerModelAccessor> m_unlockedAnimals;
    #endregion
    #region "MonoBehaviour"
    protected override void Awake()
	{
		base.Awake();
		GameEvents.Reset += Reset;
		GameEvents.SelectedItem += SetModel;
        UIEvents.XPRewardClosed += HandleXPRewardClosed;
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		GameEvents.Reset -= Reset;
		GameEvents.SelectedItem -= SetModel;
        UIEvents.XPRewardClosed -= HandleXPRewardClosed;
    }

	protected override void Start()
	{
		base.Start();
        
        SetModelToCurrent();
    }

	protected override void Update()
	{
		base.Update();

		// On the first frame m_lastPosition is still zero, so that frame's displacement is
		// measured from the world origin.
		m_deltaDisplacement = transform.position - m_lastPosition;
		m_lastPosition = transform.position;

		RotateToPlatform();
	}
	#endregion

    private void HandleXPRewardClosed()
    {
        SaveDataManager.SetBool("can_show_collection_tutorial", true);
        SetModelToCurrent();
    }

    private void SetModelToCurrent()
    {
        // The explicit cast throws if the equipped item in this category is not a
        // PlayerModelAccessor.
        m_accessor = (PlayerModelAccessor)MonoSingleton<InventoryItemThemeManager>.Instance.GetCurrentlyEquippeditemFromCatagory(INVENTORY_CATEGORY);
        SetModel(m_accessor, false);
    }

    /// <summary>
    /// Also called directly from GameEvents.SelectedItem. It does not update m_accessor, so the
    /// name and image getters keep reporting the equipped item.
    /// </summary>
    private void SetModel(PlayerModelAccessor item, bool locked)
	{
		Vector3 oldPosition = m_modelContainer.position;

		// Walking from the last child down to index 0 leaves oldPosition at child 0's position, or
		// at the container position when it has no children.
		for (int i = m_modelContainer.childCount - 1; i >= 0; i--) 
		{
			var child = m_modelContainer.GetChild(i);
			oldPosition = child.transform.position;
			Destroy(child.gameObject);
		}

		m_playerModel = Instantiate<PlayerModel>(item.playerModel, m_modelContainer, false);
		
		
		m_playerModel.Configure(item.isFlyer, m_overallAnimSpeed);
		// A model swapped in mid-fall takes the old model's world position instead of snapping
		// back to the container.
		if (m_falling)
		{
			m_playerModel.transform.position = oldPosition;
		}
		var modelObject = m_playerModel.gameObject;
		modelObject.tag = this.tag;
		// The prefab must carry both a Rigidbody and a BoxCollider; the collider size later scales
		// the ground raycast.
		m_rigidBody = modelObject.GetComponent<Rigidbody> ();
		m_rigidBody.isKinematic = true;
		var boxCollider = modelObject.GetComponent<BoxCollider> ();
		m_characterSize = boxCollider.size;

		if(locked)
		{
			m_playerModel.SetSilhouette();
		}
	}

	public Sprite GetEquippedCharacterImage()
	{
		return m_accessor.displayImage;
	}

	public string GetEquippedCharacterName()
	{
		return Core.Localisation.TextManager.Get(m_accessor.localisationKey);
	}

	private void RotateToPlatform()
	{
		if (m_allowRotation && m_targetPlatform != null) 
		{
			m_lerpTime += Time.deltaTime * m_jumpTurnSpeed;

			// The target point is flattened to the pawn's own height, so the turn happens only
			// around the vertical axis.
			m_targetPoint = new Vector3(m_targetPlatform.position.x, transform.position.y, m_targetPlatform.position.z) - transform.position;
			m_targetRotation = Quaternion.LookRotation (m_targetPoint, Vector3.up);

			// Each frame lerps from the already-turned rotation, so progress compounds; a curve
			// value of 1 lands exactly on the target.
			transform.rotation = Quaternion.Lerp (transform.rotation, m_targetRotation, m_animCurve.Evaluate (m_lerpTime));

			if (m_lerpTime >= 1f) {
				m_allowRotation = false;
				m_lerpTime = 0f;

				// Snaps to the exact facing in case the curve ended short of 1.
				OnRotateFinished ();
			}
		}
	}

    public void ThrowIntoTheAbyss(Vector3 midpoint) {
        Vector3 direction = (midpoint - transform.position).normalized;
        m_rigidBody.isKinematic = false;
        m_rigidBody.AddForce(direction * m_throwPowerShort, ForceMode.Impulse);

        Falling();
    }

	private void OnRotateFinished()
	{
		FacePlatform ();
	}

    private void OnJumpFinished()
    {
        // Finishing a jump is the step that makes the pawn ready for input again.
        m_isPlayerPawnReady = true;
        IdleInGame();
    }

    private void FacePlatform()
    {
        m_targetPoint = new Vector3(m_targetPlatform.position.x, transform.position.y, m_targetPlatform.position.z) - transform.position;
        m_targetRotation = Quaternion.LookRotation(m_targetPoint, Vector3.up);

        transform.rotation = m_targetRotation;
    }

    public void ThrowForward()
	{
		m_rigidBody.isKinematic = false;
        // Dividing by deltaTime turns displacement into a velocity. For example, 0.05 units moved
        // in a 0.02 s frame gives 2.5 units per second, which is then scaled by m_throwPower.
        m_rigidBody.AddForce(m_deltaDisplacement * m_throwPower / Time.deltaTime, ForceMode.Impulse);
		m_rigidBody.AddTorque(m_deltaDisplacement * m_spinPower / Time.deltaTime, ForceMode.Impulse);
	}

	public void RotateToFacePlatform(Transform target, bool jump = false)
    {
        // Footsteps stop right away, and input waits for readiness, which only a model jump's
        // completion restores.
        m_isPlayerPawnReady = false;
        AudioManager.Instance.Stop(PlayerModel.FOOTSTEPS_CHANNEL);
        StartCoroutine(JumpAfterDelay(target, jump));
    }

    public bool AllowInput()
    {
        PlankGameSettings setting = PlankGameSettingsManager.Instance.GetGameSettings();
        return m_isPlayerPawnReady || !setting.gameplaySettings.plankWaitsForPlayerToTurn;
    }

    private IEnumerator JumpAfterDelay(Transform target, bool jump = false)
	{
		yield return new WaitForSeconds(0.1f);

		PlayTurningSound();
		if (jump) 
		{
			m_playerModel.Jump(OnJumpFinished);
		}
		// From the next Update, RotateToPlatform starts turning toward this target.
		m_allowRotation = true;
		m_targetPlatform = target;
	}

    private void PlayTurningSound()
    {
        PlayerModelAccessor accessor = (PlayerModelAccessor)MonoSingleton<InventoryItemThemeManager>.Instance.GetCurrentlyEquippeditemFromCatagory(INVENTORY_CATEGORY);
        List<AudioClipReference> listToUse = new List<AudioClipReference>();
        AudioClipReference[] soundsToPlay = null;
        // With no platforms, a vocal sound is always chosen.
        if(MonoSingleton<Gameplay>.Instance.GetNumPlatforms() == 0)
        {
            soundsToPlay = accessor.turningSounds;
            m_lastTurningSoundWasVocal = true;
        }
        else
        {
            // After a non-vocal sound the odds are 0.33 vocal, about 0.335 silence and 0.335
            // non-vocal. After a vocal sound they are 0.5 silence and 0.5 non-vocal.
            if(!m_lastTurningSoundWasVocal)
            {
                float chance = UnityEngine.Random.value;
                if(chance < CHANCE_OF_VOCAL_TURNING_SOUND)
                {
                    soundsToPlay = accessor.turningSounds;
                    m_lastTurningSoundWasVocal = true;
                }
            }
            
            if (soundsToPlay == null)
            {
                // The flag is cleared on this branch even when silence is chosen.
                m_lastTurningSoundWasVocal = false;
                float chance = UnityEngine.Random.value;
                if (chance < CHANCE_OF_NO_TURNING_SOUND)
                {
                    return; //play no sound
                }
                else
                {
                    soundsToPlay = accessor.nonVocalTurningSounds;
                }
            }
        }

        // Null entries are skipped so the random pick only lands on real clips. An empty or
        // all-null set plays nothing.
        int numSounds = soundsToPlay.Length;
        for (int i = 0; i < numSounds; i++)
        {
            if(soundsToPlay[i] != null)
            {
                listToUse.Add(soundsToPlay[i]);
            }
        }
        if (listToUse.Count == 0)
        {
            return;
        }
        
        // The integer Range excludes its upper bound, so the index stays within the list.
        int randIndex = UnityEngine.Random.Range(0, listToUse.Count);
        AudioClipReference audioReference = listToUse[randIndex];
        AudioManager.Instance.PlayOneShot(audioReference);
    }

    public void Walk()
    {
        // Starts the walk animation only on the change from not walking, rather than on every
        // call.
        if (m_isWalking == false)
        {
            m_isWalking = true;
            m_playerModel.Walk(true);
        }
    }

    public bool IsFalling()
    {
        return m_falling;
    }

    public bool CheckForGroundBelowMe()
    {
        RaycastHit hitInfo;
        Vector3 pos = transform.position + Vector3.up * m_characterSize.y * 0.5f;
        // The ray follows the pawn's local down axis, so a tilted pawn casts at an angle.
        bool gotHit = Physics.Raycast(pos, transform.TransformDirection(Vector3.down), out hitInfo, m_characterSize.y * LENGTH_OF_GROUND_RAYCAST);
        if(!gotHit)
        {
            AudioManager.Instance.Stop(PlayerModel.FOOTSTEPS_CHANNEL);
        }
        return gotHit;
    }

    public void Idle()
    {
        m_isWalking = false;
        m_playerModel.Idle();
    }

    public void IdleInGame()
    {
        m_isWalking = false;
        m_playerModel.IdleInGame();
    }

    public void Falling()
    {
        AudioManager.Instance.Stop(PlayerModel.FOOTSTEPS_CHANNEL);

        m_rigidBody.isKinematic = false;
        m_isWalking = false;
        m_falling = true;
        m_playerModel.Falling();
        // Spin comes from the last frame's displacement, so a pawn that was not moving gets no
        // torque.
        m_rigidBody.AddTorque(m_deltaDisplacement * m_spinPower / Time.deltaTime, ForceMode.Impulse);        
    }

    public void ShowLove(FollowController followController)
    {
        // The heart is parented to the follow controller, so it moves with the camera rig rather
        // than the pawn.
        GameObject heart = Instantiate(m_heartAnim, followController.transform, false);
        heart.SetActive(true);

        StartCoroutine(DoShowLove(heart));
	}

	private IEnumerator DoShowLove(GameObject heart)
	{
		float heartTimer = 0f;
		heart.SetActive(true);
		Jump();
		// Waits HEART_DURATION seconds of frame time before removing the heart.
		while(heartTimer < HEART_DURATION)
		{
            heartTimer += Time.deltaTime;
            yield return null;
        }

        heart.SetActive(false);
        Destroy(heart);
    }

    public void Jump()
    {
        m_isWalking = false;
        m_playerModel.Jump(OnJumpFinished);
    }

	public void Attack()
	{
		m_isWalking = false;
        m_playerModel.Attack();
    }

	private void ResetVelocity()
	{
		m_rigidBody.velocity = Vector3.zero;
		// Puts the model back at the container's origin with no rotation.
		m_rigidBody.transform.localPosition = Vector3.zero;
		m_rigidBody.transform.localRotation = Quaternion.identity;
		m_rigidBody.isKinematic = true;
    }

    public void Reset()
	{
		ResetVelocity();
		IdleInGame();
		m_allowRotation = false;
		m_lerpTime = 0f;
		m_falling = false;
		m_rigidBody.isKinematic = true;
	}
	#region "Interfaces and Getters"
    public Transform GetTargetPlatfrom()
    {
        return m_targetPlatform;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
	#endregion
}
