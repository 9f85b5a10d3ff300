/*
 * Holds a cover image reference; its Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuitarNew_GuideLine : MonoBehaviour
{
    public Image CD_Cover;

    void Start()
    {

    }

    void Update()
    {

    }
}
