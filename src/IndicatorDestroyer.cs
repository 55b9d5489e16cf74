/*
 * Destroys its GameObject when the linked indicator data raises OnDeath.
 */
using UnityEngine;

public class IndicatorDestroyer :MonoBehaviour
{
    iIndicatorData Parent;

    public void Link(iIndicatorData indi)
    {
        // Relinking unhooks the previous data so only one source can destroy it.
        if (Parent != null)
        {
            Parent.OnDeath -= Destroy;
            Parent = null;
        }

        Parent = indi;

        Parent.OnDeath += Destroy;
    }

    void OnDisable()
    {
        if (Parent != null)
        {
            Parent.OnDeath -= Destroy;
        }
    }

    private void Destroy()
    {
        // Resolves to Unity's Object.Destroy overload, not this parameterless method.
        Destroy(gameObject);
    }
}
