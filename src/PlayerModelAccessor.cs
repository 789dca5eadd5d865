/*
 * Inventory asset for a playable character: its model prefab, whether it flies, and its sound
 * sets.
 */
using UnityEngine;
using Core.Audio;

[CreateAssetMenu(menuName = "Inventory/PlayerModel")]
public class PlayerModelAccessor : InventoryItemAccessor
{
    public PlayerModel playerModel;
    public bool isFlyer;
    public AudioClipReference[] nonVocalTurningSounds;
    public AudioClipReference[] turningSounds;
    public AudioClipReference[] fallingSounds;
}
