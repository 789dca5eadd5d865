/*
 * Sets up the tutorial overlay by cloning the real button into m_buttonHolder at the same position
 * and size. The clone is linked to the overlay through SetFTUEObject, and the hand pointer is
 * placed on the button.
 */
using DG.Tweening;
using UnityEngine;

public class CustomiseFTUE : MonoBehaviour
{
    [SerializeField]
    public Transform m_buttonHolder;
    [SerializeField]
    public Transform m_hand;

    public void Init(GameObject buttonObject, GameObject ftueObject) 
    {
        // Copy button over to FTUE Object
        RectTransform buttonRect = buttonObject.GetComponent<RectTransform>();
        GameObject ftueButton = Instantiate(buttonObject, m_buttonHolder.transform, false);
        RectTransform ftueButtonRect = ftueButton.GetComponent<RectTransform>();
        ftueButtonRect.position = buttonRect.position;
        Vector2 buttonSize = buttonRect.rect.size;
        // Copying the rect size into sizeDelta gives the same size only when the clone's anchors
        // meet at a single point.
        ftueButtonRect.sizeDelta = buttonSize;
        CustomiseButton ftueCustomizeButton = ftueButton.GetComponent<CustomiseButton>();
        ftueCustomizeButton.SetFTUEObject(ftueObject);
        m_hand.position = buttonRect.position;
    }
}
