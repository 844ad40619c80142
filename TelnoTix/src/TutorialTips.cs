/*
 * Points one of four arrow objects at a UI target, choosing the arrow from the direction code that
 * Tutorial.TutorialStep passes in.
 */
using UnityEngine;

public class TutorialTips : MonoBehaviour {

    public GameObject TopObj;
    public GameObject DownObj;
    public GameObject LeftObj;
    public GameObject RightObj;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }

    /// <summary>
    /// All four arrows are hidden first, so exactly one stays visible for codes 0 to 7 and none for
    /// any other code. The tips object moves to the target's RectTransform position, so the target
    /// must have a RectTransform. Codes 4 and 6 reuse Left, 5 reuses Right and 7 reuses Down.
    /// </summary>
    public void SetTips(GameObject target, int d) {
        TopObj.SetActive(false);
        DownObj.SetActive(false);
        LeftObj.SetActive(false);
        RightObj.SetActive(false);

        var rectTransform = target.GetComponent<RectTransform>();
        transform.position = rectTransform.position;

        if (d == 0) {
            TopObj.SetActive(true);
        }

        if (d == 1) {
            DownObj.SetActive(true);
        }

        if (d == 2) {
            LeftObj.SetActive(true);
        }

        if (d == 3) {
            RightObj.SetActive(true);
        }

        if (d == 4) {
            LeftObj.SetActive(true);
        }

        if (d == 5) {
            RightObj.SetActive(true);
        }
        if (d == 6) {
            LeftObj.SetActive(true);
        }
        if (d == 7) {
            DownObj.SetActive(true);
        }
    }
}
