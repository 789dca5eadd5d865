/*
 * Fills one recycled table row with a fixed number of inventory item cells, taken from
 * inventoryItems starting at firstIndex. The item cells and matching coloured placeholder images
 * are created on the first Init only and are reused on later calls. Each slot then shows either
 * its item, configured with the watch-video-to-equip setting, or its placeholder once the list has
 * run out.
 */
using System.Collections.Generic;
using Evrario;
using EvrarioObjects;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class CustomiseMonoCategoryCell : TableViewCell
{
    [SerializeField]
    private InventoryItemCellBase m_cellModel;
    [SerializeField]
    private Transform m_container;
    InventoryItemCellBase[] m_levelCells;
	[SerializeField]
	Color m_dummyColor;
    GameObject[] m_dummy;

    public void Init(int firstIndex, int nCells, List<InventoryItem> inventoryItems)
    {
        // Reuse on recycling relies on later calls passing the same nCells as the first call,
        // because the arrays keep their first size.
        if (m_levelCells == null)
        {
            m_levelCells = new InventoryItemCellBase[nCells];
            m_dummy = new GameObject[nCells];
            for (int i = 0; i < nCells; ++i)
            {
                m_levelCells[i] = Instantiate(m_cellModel, m_container);
                m_dummy[i] = new GameObject();
                m_dummy[i].AddComponent<Image>().color = m_dummyColor;
		        m_dummy[i].name = "DummyObject";
                m_dummy[i].transform.parent = m_container;
            }
        }

        GameSettings gameSettings = GameSettingsManager.Instance.GetGameSettings();
        GameSettings.XPSystemSettings xPToGiveSettings = gameSettings.xpSystemSettings;
        bool watchVideoToEquip = xPToGiveSettings.watchVideoToEquip;
        for (int i = 0; i < nCells; ++i)
        {
            int index = firstIndex + i;
            // Example: firstIndex 6, nCells 3 and 7 items show item 6 in slot 0 and placeholders
            // in slots 1 and 2.
            if (index < inventoryItems.Count)
            {
                m_levelCells[i].gameObject.SetActive(true);
                m_dummy[i].SetActive(false);
                m_levelCells[i].Config(inventoryItems[index],watchVideoToEquip);
            }
            else
            {
                m_levelCells[i].gameObject.SetActive(false);
                m_dummy[i].SetActive(true);
            }
        }
    }
}
