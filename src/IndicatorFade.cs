/*
 * Fades a CanvasGroup out in game time while the linked data says Keyword should fade, and back in
 * otherwise.
 */
using UnityEngine;

public class IndicatorFade : MonoBehaviour
{
    iIndicatorData Parent;
    public CanvasGroup Group;
    public string Keyword;
    public float FadeInSpeed = 3;
    public float FadeOutSpeed = 1;

    public void Link(iIndicatorData indi)
    {
        Parent = indi;
        // Initial alpha is set instantly so a new link does not animate.
        if (Parent.ShouldFade(Keyword))
        {

            Group.alpha = 0;
        }
        else
        {

            Group.alpha = 1;
        }
    }

    void Update()
    {

        // Also fades out when unlinked; FadeOutSpeed 1 empties a full group in one second of game
        // time, FadeInSpeed 3 fills it in a third.
        if (Group.alpha > 0 && (Parent == null || Parent.ShouldFade(Keyword)))
        {
            Group.alpha = Group.alpha - TimeController.DeltaTime(TimeController.Game) * FadeOutSpeed;
        }
        else if (Group.alpha < 1)
        {
            if (Parent != null && !Parent.ShouldFade(Keyword))
            {
                Group.alpha = Group.alpha + TimeController.DeltaTime(TimeController.Game) * FadeInSpeed;
            }
        }



    }
}
