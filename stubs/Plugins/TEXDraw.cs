// Stands in for the TEXDraw asset's component: it only holds the LaTeX text it would draw.
using UnityEngine;

public class TEXDraw : MonoBehaviour
{
    public string text;
}
