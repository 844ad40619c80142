/*
 * Hides a category toggle that starts non-interactable. IsShow remembers this, so each later
 * re-enable switches the object straight back off.
 */
using UnityEngine;
using UnityEngine.UI;

public class CategoryBtn : MonoBehaviour
{

    public string TypeName;

    [HideInInspector]
    public bool IsShow = true;

    // Use this for initialization
    void Start()
    {
        var btn = GetComponent<Toggle>();
        if (!btn.interactable)
        {
            gameObject.SetActive(false);
            IsShow = false;
        }
    }

    void OnEnable()
    {
        if (!IsShow)
        {
            gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {

    }
}
