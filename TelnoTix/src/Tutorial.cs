/*
 * Runs a step-by-step tutorial panel. Each TutorialStep supplies an illustration, a title and an
 * explanation, a UnityEvent run when the step is shown, and an optional UI element to point at.
 * SetStepOfIndex fills the panel, shows Next or Over depending on whether the step is last, and
 * hides Prev on the first step. It then invokes the step's event, places the arrow tips and moves
 * the panel beside the target. PrevStep and NextStep move currStepIndex within the list bounds,
 * StartTutorial shows step 0, and EndTutorial hides the tips and resets the index to 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class Tutorial : MonoBehaviour {

    public Button PrevBtn;
    public Button NextBtn;
    public Button OverBtn;
    public Text TitleText;
    public Text ExplanatoryText;
    public Image Illustration;
    public TutorialTips TutorialTipsObj;

    [Serializable]
    public class TutorialStep {
        public Sprite Illustration;
        public string TitleText;
        public string ExplanatoryText;
        public RectTransform TipPointTarget;
        /// <summary>
        /// Chooses both which arrow TutorialTips.SetTips shows and where the panel goes relative to
        /// the target; any value outside 0 to 7 leaves every arrow hidden and the panel where it
        /// was.
        /// </summary>
        public int ArrowDirection;
        public StepEvent Start =
            new StepEvent();

        private TutorialStep() {
        }

        public void InitTutorialTip(TutorialTips TutorialTipsObj,
            GameObject target) {
            //有提示点
            if (TipPointTarget) {
                if (!TutorialTipsObj.gameObject.activeSelf) {
                    TutorialTipsObj.gameObject.SetActive(true);
                }

                TutorialTipsObj.SetTips(TipPointTarget.gameObject,
                    ArrowDirection);

                // Both offsets scale with Screen.width, so the gap stays proportional across
                // resolutions; on a 1200-pixel-wide screen dis_x is about 100 and dis_y about 175.
                float dis_x = 0.083333336f * UnityEngine.Screen.width;
                float dis_y = 0.14583333f * UnityEngine.Screen.width;
                // Direction 0 puts the panel dis_x below the target and 1 puts it above.
                // Directions 2 and 4 both move it dis_y to the right and 3 moves it to the left.
                // Directions 5 and 6 both move it left and down, and 7 moves it left and up.
                if (ArrowDirection == 0) {
                    target.transform.position = TipPointTarget.position -
                                                new Vector3(0, dis_x, 0);
                }

                if (ArrowDirection == 1) {
                    target.transform.position = TipPointTarget.position +
                                                new Vector3(0, dis_x, 0);
                }

                if (ArrowDirection == 2) {
                    target.transform.position = TipPointTarget.position +
                                                new Vector3(dis_y, 0, 0);
                }

                if (ArrowDirection == 3) {
                    target.transform.position = TipPointTarget.position -
                                                new Vector3(dis_y, 0, 0);
                }

                if (ArrowDirection == 4) {
                    target.transform.position = TipPointTarget.position -
                                                new Vector3(-dis_y, 0, 0);
                }

                if (ArrowDirection == 5) {
                    target.transform.position = TipPointTarget.position -
                                                new Vector3(dis_y, dis_x, 0);
                }

                if (ArrowDirection == 6) {
                    target.transform.position = TipPointTarget.position -
                                                new Vector3(dis_y, dis_x, 0);
                }

                if (ArrowDirection == 7) {
                    target.transform.position = TipPointTarget.position +
                                                new Vector3(-dis_y, dis_x, 0);
                }
            }
            else {
                // Without a tip target, the arrows are hidden and the panel returns to the origin
                // of its parent.
                TutorialTipsObj.gameObject.SetActive(false);
                target.transform.localPosition = Vector3.zero;
            }
        }

        [Serializable]
        public class StepEvent : UnityEvent {
        }
    }


    public List<TutorialStep> TutorialSteps;
    private TutorialStep currTutorialStep;
    /// <summary>
    /// SetStepOfIndex never changes this index; only PrevStep, NextStep and EndTutorial do, so
    /// calling SetStepOfIndex directly leaves Prev and Next counting from the old value.
    /// </summary>
    private int currStepIndex = 0;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }

    /// <summary>
    /// An index outside the list throws ArgumentOutOfRangeException.
    /// </summary>
    public void SetStepOfIndex(int index) {
        currTutorialStep = TutorialSteps[index];
        TitleText.text = currTutorialStep.TitleText;
        Illustration.sprite = currTutorialStep.Illustration;
        Illustration.SetNativeSize();
        ExplanatoryText.text = currTutorialStep.ExplanatoryText;

        // On the last step Over replaces Next; with 3 steps, index 2 shows Over, and a one-step
        // list shows Over and hides Prev.
        if (index + 1 == TutorialSteps.Count) {
            NextBtn.gameObject.SetActive(false);
            OverBtn.gameObject.SetActive(true);
        }
        else {
            NextBtn.gameObject.SetActive(true);
            if (OverBtn.gameObject.activeSelf) {
                OverBtn.gameObject.SetActive(false);
            }
        }

        if (index == 0) {
            PrevBtn.gameObject.SetActive(false);
        }
        else {
            PrevBtn.gameObject.SetActive(true);
        }

        // The step's event runs before InitTutorialTip, so anything the event activates or moves
        // is already in place when the tip is positioned.
        currTutorialStep.Start.Invoke();
        currTutorialStep.InitTutorialTip(TutorialTipsObj, gameObject);
    }

    public void StartTutorial() {
        // The panel is filled before it is activated, and an empty list leaves it inactive.
        if (TutorialSteps.Count > 0) {
            SetStepOfIndex(0);
            gameObject.SetActive(true);
        }
    }

    public void PrevStep() {
        if (currStepIndex > 0) {
            currStepIndex--;
            SetStepOfIndex(currStepIndex);
        }
    }

    public void NextStep() {
        // Stops at the last step; for example, with 4 steps, index 3 stays at 3.
        if (currStepIndex + 1 < TutorialSteps.Count) {
            currStepIndex++;
            SetStepOfIndex(currStepIndex);
        }
    }

    public void EndTutorial() {
        currStepIndex = 0;
        TutorialTipsObj.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only switches the Toggle on, and objects without a Toggle are ignored.
    /// </summary>
    public void ShowBlockList(GameObject go) {
        var toggle = go.GetComponent<Toggle>();
        if (toggle) {
            toggle.isOn = true;
        }
    }
}
