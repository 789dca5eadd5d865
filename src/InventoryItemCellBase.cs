using Core.Localisation;
using Core.Utils;
using EvrarioObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A cell showing one inventory item: its image and name from the item's accessor.
/// </summary>
public class InventoryItemCellBase : MonoBehaviour
{
    [SerializeField]
    protected Image m_image;

    [SerializeField]
    protected Text m_name;

    protected InventoryItem m_item;
    protected bool m_watchVideoToEquip;

    public void Config(InventoryItem item, bool watchVideoToEquip)
    {
        m_item = item;
        m_watchVideoToEquip = watchVideoToEquip;

        InventoryItemAccessor accessor = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(item);
        m_image.sprite = accessor.displayImage;
        m_name.text = TextManager.Get(accessor.localisationKey);
    }
}
