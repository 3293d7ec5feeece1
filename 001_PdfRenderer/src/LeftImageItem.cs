/*
 * Holds Inspector-set references to a list item's click handler, image, toggle, label and
 * transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeftImageItem : MonoBehaviour
{
    public ClickImageDown clickImageDown;
    public Image image;
    public Toggle toggle;
    public Text label;
    public RectTransform trans;
}
