/*
 * An empty MonoBehaviour that adds no fields or behavior to its object.
 */
using UnityEngine;

public class ErrorMessages : MonoBehaviour
{
    public ErrorMessages()
    {
    }
}
