/*
 * Tells whether a screen point, the current mouse position by default, falls inside this object's
 * rectangle.
 */
using UnityEngine;

public class Area : MonoBehaviour
{
    public bool isMouseInsideArea => this.isMouseInsideAreaWithOffset(Input.mousePosition);

    public bool isMouseInsideAreaWithOffset(Vector3 position)
    {
        return RectTransformUtility.RectangleContainsScreenPoint(this.transform as RectTransform, position, null);
    }
}
