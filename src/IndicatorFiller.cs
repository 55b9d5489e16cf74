/*
 * Copies the linked indicator data's fill ratio to an Image's fillAmount through the FillChange
 * event.
 */
using UnityEngine;
using UnityEngine.UI;

public class IndicatorFiller : MonoBehaviour
{
    public Image Filler;
    iIndicatorData Parent;

    public void Link(iIndicatorData indi)
    {
        // Relinking unhooks the previous data so only one source drives the fill.
        if (Parent != null)
        {
            Parent.FillChange -= UpdateFill;
            Parent = null;
        }

        Parent = indi;

        Parent.FillChange += UpdateFill;
    }

    void OnDestroy()
    {
        // Unhooks so the data stops calling a destroyed component.
        if (Parent != null)
        {
            Parent.FillChange -= UpdateFill;
        }
    }

    public void UpdateFill(float r)
    {
        Filler.fillAmount = r;
    }
}
