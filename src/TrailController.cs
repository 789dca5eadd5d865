using System.Collections.Generic;
using Core.Utils;

/// <summary>
/// The trail of rescued animals behind the pawn. A caged animal waits until it is unlocked, then
/// follows the last member of the trail (the pawn when the trail is empty); FakeWasFirst puts it
/// straight behind the pawn instead. The trail's state is stored before each plank and reverted
/// when the round continues after a fail.
/// </summary>
public class TrailController : MonoSingleton<TrailController>
{
    private List<FollowController> m_caged = new List<FollowController>();
    private List<FollowController> m_trail = new List<FollowController>();

    protected override void Init()
    {
        GameEvents.AnimalUnlocked += HandleAnimalUnlocked;
        GameEvents.Reset += HandleReset;
        GameEvents.Continue += HandleContinue;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEvents.AnimalUnlocked -= HandleAnimalUnlocked;
        GameEvents.Reset -= HandleReset;
        GameEvents.Continue -= HandleContinue;
    }

    public void CreateCaged(FollowController animal)
    {
        m_caged.Add(animal);
    }

    public void FakeWasFirst(FollowController animal)
    {
        m_caged.Remove(animal);
        animal.SetTarget(MonoSingleton<Gameplay>.Instance.GetPlayerPawn());

        if (m_trail.Count > 0)
        {
            m_trail[0].SetPreviousTarget(animal);
        }
        m_trail.Insert(0, animal);
    }

    public void StoreState()
    {
        foreach (FollowController animal in m_trail)
        {
            animal.StoreState();
        }
    }

    private void HandleAnimalUnlocked(FollowController animal)
    {
        if (m_trail.Contains(animal))
        {
            return;
        }

        m_caged.Remove(animal);

        if (m_trail.Count > 0)
        {
            animal.SetTarget(m_trail[m_trail.Count - 1]);
        }
        else
        {
            animal.SetTarget(MonoSingleton<Gameplay>.Instance.GetPlayerPawn());
        }
        m_trail.Add(animal);
    }

    private void HandleContinue()
    {
        foreach (FollowController animal in m_trail)
        {
            animal.Revert();
        }
    }

    private void HandleReset()
    {
        m_caged.Clear();
        m_trail.Clear();
    }
}
