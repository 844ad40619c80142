using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using System.Linq;

public class StepUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GuideStep Step;

    public BlockShow Blockshow;
    public int RtWidth = 256;
    public int RtHeight = 256;

    bool isRefresh = false;
    public bool IsRefresh
    {
        get
        {
            return isRefresh;
        }
        set
        {
            isRefresh = value;
        }
    }
	 public RenderTexture Rendertexture;

    public RawImage Img;

     float x = 35;

     float y = 35;

     public GameObject AddPartsBtn;
     public GameObject DelStepBtn;
     public GameObject InsertStepBtn;

    public void InitStep(GuideStep step)
    {
        if (Rendertexture == null)
        {
            Rendertexture = new RenderTexture(RtWidth, RtHeight, 32);
            Rendertexture.name= this.gameObject.name;
        }
        Step = step;
        //事件订阅
        Toggle stepToggle = gameObject.GetComponent<Toggle>();
        stepToggle.onValueChanged.AddListener(SelectStep);
    }

    void SelectStep(bool isOn)
    {
        if (isOn)
        {
#if !USE_FIBER

            Command.CmdShowBlockSet(Step.Parts.Keys.ToList());
#endif
            GuideUI.Instance.CurrentStep = Step;
        }
    }

    public void OnPointerDownDelegate(PointerEventData data)
    {
        //左键
        if (data.button == PointerEventData.InputButton.Left)
        {

        }
        //右键
        if (data.button == PointerEventData.InputButton.Right)
        {
            RendeStepImg();
        }
    }

    public void OnPointerUpDelegate(PointerEventData data)
    {
        //右键
        if (data.button == PointerEventData.InputButton.Right)
        {
        }
        //左键
        if (data.button == PointerEventData.InputButton.Left)
        {
        }
    }

    public void RendeStepImg()
    {
                Blockshow.x = x;
                Blockshow.y = y;
        Blockshow.InitPos();
#if !USE_FIBER

        Command.CmdCreateBlockSetPreview(Blockshow.Targer.gameObject, Step.Parts.Keys.ToList(), 0);
#endif
        RawImage img = Img.GetComponent<RawImage>();
        img.texture = Rendertexture;

        Camera renderCamera = Blockshow.GetComponent<Camera>();
        renderCamera.orthographicSize = 1f;

        renderCamera.targetTexture = Rendertexture;
    }


    public void AddSelectedParts()
    {
        if (GuideUI.Instance.Finished==false)
        {
            return;
        }


        string tempStep = string.Empty;
        GuideStep fromStep = null;
        foreach (var _part in Creator.Instance.SelectedBlocks.Values)
        {

            StepPart part = GuideUI.Instance.Parts[_part.InstanceID];

            //先找旧的Step
            if (part.StepID!=tempStep)
            {
                fromStep = GuideUI.Instance.Steps.Find(s => s.StepID == part.StepID);

                tempStep = part.StepID;
                GuideUI.Instance.AddRefreshIcon(tempStep);
            }

            if (tempStep == Step.StepID)
            {
                continue;
            }

            fromStep.Parts.Remove(_part.InstanceID);
             part.StepID = Step.StepID;

            Step.Parts.Add(part.InstanceId, part);

            GuideUI.Instance.AddRefreshIcon(Step.StepID);
        }

        GuideUI.Instance.StartRenderStepImg();

        SelectStep(true);

        gameObject.GetComponent<Toggle>().isOn = true;

        


    }

    public void AddPart(StepPart part)
    {

    }

    public void RemovePart(StepPart part)
    {

    }

    public void RemoveStep()
    {
        GuideUI.Instance.RemoveStep(this);
    }

    public void InsertStep()
    {
        GuideUI.Instance.InsertStep(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        AddPartsBtn.SetActive(true);
        DelStepBtn.SetActive(true);
        InsertStepBtn.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        AddPartsBtn.SetActive(false);
        DelStepBtn.SetActive(false);
        InsertStepBtn.SetActive(false);
    }
}
