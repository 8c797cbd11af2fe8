/*
 * Holds editable minimum, maximum and initial orbit settings on a GameObject.
 */
using UnityEngine;

public class ExplodeCamera : MonoBehaviour
{
    public OrbitCameraInfo minimum = new OrbitCameraInfo();
    public OrbitCameraInfo maximum = new OrbitCameraInfo();
    public OrbitCameraInfo initial = new OrbitCameraInfo();
}
