/*
 * Forwards a click on this object's collider to the assigned ExplodeButton, if one is set.
 */
using UnityEngine;

public class ColliderClicked : MonoBehaviour
{
    public ExplodeButton targetExplodeButton;

    public void OnMouseUpAsButton()
    {
        if (targetExplodeButton != null)
            targetExplodeButton.Clicked();
    }
}
