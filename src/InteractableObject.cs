/*
 * Shows one variant from three size groups of interactable objects and initialises it. SetData
 * takes chosenSize and chosenObject from a placement dictionary, or picks them at random and
 * writes them back under "bs" and "bo", so the same data rebuilds the same variant. Start keeps
 * any values already set and randomises the rest. It then activates the chosen child, hides every
 * other one and calls Init on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InteractableObject : MonoBehaviour
{
    public InteractableObjectIndex[] _1x1;
    public InteractableObjectIndex[] _2x2;
    public InteractableObjectIndex[] _3x3;

    InteractableObjectIndex Chosen;
    /// <summary>
    /// 0 and -1 mark size and index as not yet chosen.
    /// </summary>
    int chosenSize = 0;
    int chosenObject = -1;

    void Start()
    {
        if (chosenSize == 0)
        {
            // The integer Random.Range excludes its maximum, giving sizes 1 to 3.
            chosenSize = UnityEngine.Random.Range(1, 4);
        }

        if (chosenObject == -1)
        {
            InteractableObjectIndex[] os;
            switch (chosenSize)
            {
                case 1:
                    os = _1x1;
                    break;
                case 2:
                    os = _2x2;
                    break;
                case 3:
                    os = _3x3;
                    break;
                default:
                    os = _1x1;
                    break;
            }

            chosenObject = UnityEngine.Random.Range(0, os.Length);

        }


        // Every variant in all three groups is toggled, so only the chosen one stays active.
        for (int i = 0; i < _1x1.Length; i++)
        {
            _1x1[i].gameObject.SetActive(chosenSize == 1 && chosenObject == i);
            if (chosenSize == 1 && chosenObject == i)
                Chosen = _1x1[chosenObject];
        }
        for (int i = 0; i < _2x2.Length; i++)
        {
            _2x2[i].gameObject.SetActive(chosenSize == 2 && chosenObject == i);
            if(chosenSize == 2 && chosenObject == i)
                Chosen = _2x2[chosenObject];
        }
        for (int i = 0; i < _3x3.Length; i++)
        {
            _3x3[i].gameObject.SetActive(chosenSize == 3 && chosenObject == i);
            if(chosenSize == 3 && chosenObject == i)
                Chosen = _3x3[chosenObject];
        }
        // Init runs after the children are toggled.
        Chosen.Init();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetData(IDictionary dict)
    {
        // A stored size takes priority over a random one, so reusing the same dictionary restores
        // the variant.
        if (dict.Contains("bs"))
        {
            chosenSize = int.Parse(dict["bs"].ToString());
        }
        else
        {
            chosenSize = UnityEngine.Random.Range(1, 4);
            dict.Add("bs", chosenSize);
        }

        if (dict.Contains("bo"))
        {
            chosenObject = int.Parse(dict["bo"].ToString());
        }
        else
        {
            InteractableObjectIndex[] os;
            switch (chosenSize)
            {
                case 1:
                    os = _1x1;
                    break;
                case 2:
                    os = _2x2;
                    break;
                case 3:
                    os = _3x3;
                    break;
                default:
                    os = _1x1;
                    break;
            }

            // Index into the group matching the size, e.g. size 2 with three 2x2 entries gives 0,
            // 1 or 2.
            chosenObject = UnityEngine.Random.Range(0, os.Length);

            dict.Add("bo", chosenObject);

        }


    }

    public static void PreProcessData(Matrix4x4 transform, IDictionary dict, LG_V3.LevelGenerator.LevelInstanceData Data)
    {
    }
}
