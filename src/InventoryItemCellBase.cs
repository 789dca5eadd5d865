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

    public void Config(InventoryItem item, bool watchVideoToEquip)
    {
        InventoryItemAccessor accessor = MonoSingleton<InventoryItemThemeManager>.Instance.GetItemInformation(item);
        m_image.sprite = accessor.displayImage;
        m_name.text = TextManager.Get(accessor.localisationKey);
    }
}
