/*
 * Assigns each player to one of three A/B groups that decides which tutorial FTUE plays, and keeps
 * the choice across launches under the "FTUE_AB" save key. Init builds the group table and at once
 * either loads the saved group name or draws a new weighted group and saves it. GetChosenFTUEID
 * maps the current group to an FTUE ID and falls back to FTUE_NULL_ID when no group is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Utils;
using Evrario.Utils;

public class FTUEABGameSettings : MonoSingleton<FTUEABGameSettings>
{
    public const string AB_TEST_CLIENT_NAME = "FTUE_ABTEST_ID";
    private const string GROUP_A_NAME = "A";
    private const string GROUP_B_NAME = "B";
	private const string GROUP_C_NAME = "C";

    List<Group> m_groups;
    Group m_currentGroup;

    protected override void Init()
    {
        m_groups = new List<Group>();
        // The weights 33, 33 and 34 sum to 100, so each group's chance is its weight out of that
        // total.
        m_groups.Add(new PlankGroup(GROUP_A_NAME, 33, FTUE.FTUE1_ID));
        m_groups.Add(new PlankGroup(GROUP_B_NAME, 33, FTUE.FTUE2_ID));
		m_groups.Add(new PlankGroup(GROUP_C_NAME, 34, FTUE.FTUEBOTH_ID));

        PickABGroup();
    }

    void PickABGroup()
    {
        if (HasAlreadyBeenGivenAGroup() == false)
        {
            int totalWeight = 0;
            for (int n = 0; n < m_groups.Count; ++n)
            {
                totalWeight += m_groups[n].m_weight;
            }

            // The integer Random.Range excludes its maximum, giving 0 to totalWeight-1; the
            // increment shifts this to 1 to totalWeight for comparison with running sums using <=.
            // For example, a draw of 66 becomes 67, which exceeds 33 and 66 and so lands in group
            // C at 100.
            int chosenWeightIndex = Random.Range(0, totalWeight);
            chosenWeightIndex++;

            totalWeight = 0;
            for (int n = 0; n < m_groups.Count; ++n)
            {
                totalWeight += m_groups[n].m_weight;
                if (chosenWeightIndex <= totalWeight)
                {
                    m_currentGroup = m_groups[n];
                    break;
                }
            }

            // Covers the case where no running sum reaches the draw: with all weights zero, the
            // draw is 0, becomes 1, and never fits.
            if (m_currentGroup == null)
            {
                m_currentGroup = m_groups[0];
            }
            SaveData();
        }
        else
        {
            LoadData();
        }
    }

    /// <summary>
    /// A saved name that matches no group leaves m_currentGroup null, so GetChosenFTUEID returns
    /// FTUE_NULL_ID and FTUE shows the start screen.
    /// </summary>
    void LoadData()
    {
        string loadedGroupName = SaveDataManager.GetString("FTUE_AB", string.Empty);
        bool isEmpty = string.IsNullOrEmpty(loadedGroupName);

        if (!isEmpty)
        {
            for (int n = 0; n < m_groups.Count; ++n)
            {
                if (m_groups[n].m_name == loadedGroupName)
                {
                    m_currentGroup = m_groups[n];
                }
            }
        }
    }

    void SaveData()
    {
        SaveDataManager.SetString("FTUE_AB", m_currentGroup.m_name);
    }

    bool HasAlreadyBeenGivenAGroup()
    {
        string loadedGroupName = SaveDataManager.GetString("FTUE_AB", string.Empty);
        bool isEmpty = string.IsNullOrEmpty(loadedGroupName);
        return !isEmpty;
    }
	
	public string GetCurrentGroupID()
	{
		return m_currentGroup.m_name;
	}
	
	/// <summary>
	/// Any group that is not a PlankGroup also yields FTUE_NULL_ID.
	/// </summary>
	public int GetChosenFTUEID()
	{
		PlankGroup pGroup = m_currentGroup as PlankGroup;
		if(pGroup != null)
		{
			return pGroup.FTUEID;
		}
		return FTUE.FTUE_NULL_ID;
	}

    private class Group
    {
        public string m_name;
        public int m_weight;
        public Group(string name, int weight)
        {
            m_name = name;
            m_weight = weight;
        }
    }

    private class PlankGroup : Group
    {
		public int FTUEID;
        public PlankGroup(string name, int weight, int ID ) : base(name, weight)
        {
			FTUEID = ID;
        }
    }

    

}
