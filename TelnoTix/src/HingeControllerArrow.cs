/*
 * Holds an arrow handle's parts and materials. ShowArrow shows the arrow, resets both arrow meshes
 * to the default material and hides the compass head. MouseEnter and MouseExit switch a given
 * object's mesh between the selected and default materials.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class HingeControllerArrow : MonoBehaviour
{
    public GameObject Arrow;
    public GameObject Arrow2;
    public GameObject CompassHead;
    public GameObject CompassTail;

    public Material DefaultMaterial;
    public Material SelectedMaterial;
    // Use this for initialization
    void Start()
    {

    }
    public void ShowArrow()
    {
        Arrow.SetActive(true);
        Arrow.GetComponent<MeshRenderer>().material = DefaultMaterial;
        Arrow2.GetComponent<MeshRenderer>().material = DefaultMaterial;
        CompassHead.SetActive(false);
    }

    public void MouseEnter(GameObject focusArrow)
    {
        MeshRenderer renderer = focusArrow.GetComponent<MeshRenderer>();
            renderer.material = SelectedMaterial;
    }

    public void MouseExit(GameObject focusArrow)
    {

        MeshRenderer renderer = focusArrow.GetComponent<MeshRenderer>();
        renderer.material = DefaultMaterial;

    }
}
