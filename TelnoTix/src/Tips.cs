/*
 * Positions a tooltip panel beside the pointer on a UI canvas and fills it with text, either
 * through an I2 Localization term or as literal text. Start finds the canvas. While the static
 * IsMove flag is set, Update follows Input.mousePosition each frame and hides the tooltip when
 * touches end or move. SetTipsText sizes the panel to fit the text.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Tips : MonoBehaviour {
    Text text;
    [SerializeField] private Canvas canvas;
    RectTransform CanvasRect;

    /// <summary>
    /// A canvas assigned in the Inspector takes priority. Otherwise the scene decides: in
    /// Level_1_Menu it is the Canvas on the parent of Canvas_Main, and in any other scene it is the
    /// Canvas on BasePage.
    /// </summary>
    void Start() {
        if (canvas == null) {
            if (SceneManager.GetActiveScene().name == "Level_1_Menu") {
                canvas =
                    GameObject.Find("Canvas_Main").transform.parent.GetComponent<Canvas>();
            }
            else {
                canvas =
                    GameObject.Find("BasePage").transform.GetComponent<Canvas>();
            }
        }

        text = GetComponentInChildren<Text>();
        CanvasRect = canvas.transform as RectTransform;
    }

    /// <summary>
    /// Static, so every Tips instance shares it; while it is false, Update neither moves nor hides
    /// any tooltip.
    /// </summary>
    public static bool IsMove = true;

    private void Update() {
        if (IsMove) {
            // In touch mode the tooltip stays visible only while at least one finger is down.
            if (Global.TouchMode) {
                if (Input.touchCount == 0) {
                    gameObject.SetActive(false);
                }
            }

            if (Input.touchCount > 0) {
                if (Input.GetTouch(0).phase == TouchPhase.Ended ||
                    Input.GetTouch(0).phase == TouchPhase.Moved) {
                    gameObject.SetActive(false);
                }
            }

            Vector2 pos;
            // The canvas camera is used to convert the screen point into canvas-local space; when
            // no point is found, the tooltip keeps its last position.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                CanvasRect, Input.mousePosition, canvas.worldCamera, out pos)) {
                // A pointer x below 60 pixels anchors the left edge and shifts the panel 23 right,
                // and an x above 1000 anchors the right edge and shifts it 10 left. Otherwise the
                // centre is anchored and the panel moves 30 down; for example, x = 30 gives pivot
                // (0, 0.5) and pos.x + 23.
                if (Input.mousePosition.x < 60f) {
                    transform.GetComponent<RectTransform>().pivot =
                        new Vector2(0, 0.5f);
                    pos += new Vector2(23, 0);
                }
                else if (Input.mousePosition.x > 1000f) {
                    transform.GetComponent<RectTransform>().pivot =
                        new Vector2(1, 0.5f);
                    pos += new Vector2(-10, 0);
                }
                else {
                    transform.GetComponent<RectTransform>().pivot =
                        new Vector2(0.5f, 0.5f);
                    pos += new Vector2(0, -30);
                }

                transform.GetComponent<RectTransform>().anchoredPosition = pos;
            }
        }
    }

    public void SetTipsText(string text) {
        if (this.text == null) {
            this.text = GetComponentInChildren<Text>();
        }

        var localize = this.text.transform.GetComponent<I2.Loc.Localize>();
        // A string that names an existing localization term is shown through the Localize
        // component, so it follows the current language; any other string is shown as given.
        if (I2.Loc.LocalizationManager.GetTermData(text) != null) {
            localize.SetTerm(text);
        }
        else {
            this.text.text = text;
        }

        // The width is the text's preferred width plus 30 and the height is fixed at 30, so a
        // 120-wide string gives a 150 by 30 panel.
        transform.GetComponent<RectTransform>().sizeDelta =
            new Vector2(this.text.preferredWidth + 30, 30);
    }
}
