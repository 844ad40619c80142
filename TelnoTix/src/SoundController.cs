/*
 * Plays fixed UI sound effects through one AudioSource, gated by a static on/off switch. Each
 * named Play method, and the enum-driven PlaySound, returns early when IsSound is false. Otherwise
 * it calls PlayOneShot with the matching clip, so overlapping effects play together instead of
 * cutting each other off. The static Instance holds the most recently enabled controller and is
 * null while none is enabled.
 */
using UnityEngine;

/// <summary>
/// 音频控制
/// </summary>
public class SoundController : MonoBehaviour
{
    public AudioClip Drop;
    public AudioClip MouseClick;
    public AudioClip PickUp;
    public AudioClip Scroll;
    public AudioClip Pause;

    public AudioClip Del;
    public AudioClip Link;
    public AudioClip PopUp;
    public AudioClip PutDownNoLink;
    public AudioClip SaveOver;
    public AudioClip SelectBox;
    public AudioClip SwitchList;
    public AudioClip SwitchTool;

    /// <summary>
    /// 播放器
    /// </summary>
    public AudioSource Controller;

    /// <summary>
    /// 是否开启声音
    /// </summary>
    public static bool IsSound = true;

    private static SoundController m_instance;

    /// <summary>
    /// 声音控制器实例
    /// </summary>
    public static SoundController Instance { get { return m_instance; } }

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        // Each enable overwrites the static reference, so with several enabled controllers
        // Instance is whichever was enabled last. Disabling any one of them clears it, even if
        // another is still enabled.
        m_instance = this;
    }

    private void OnDisable()
    {
        m_instance = null;
    }

    /// <summary>
    /// 拖拽积木的音效
    /// </summary>
    public void PlayDrop()
    {
        // IsSound is static and shared by every instance, so one switch mutes all of them; when it
        // is false no clip reaches the AudioSource.
        if (!IsSound)
            return;
        Controller.PlayOneShot(this.Drop);
    }

    /// <summary>
    /// 鼠标单击积木的音效
    /// </summary>
    public void PlayMouseClick()
    {
        if (!IsSound)
            return;
        this.Controller.PlayOneShot(this.MouseClick);
    }

    /// <summary>
    /// 拿起积木的音效
    /// </summary>
    public void PlayPickUp()
    {
        if (!IsSound)
            return;
        this.Controller.PlayOneShot(this.PickUp);
    }

    /// <summary>
    /// 播放删除积木音效
    /// </summary>
    public void PlayDel()
    {
        if (!IsSound)
        {
            return;
        }
        this.Controller.PlayOneShot(this.Del);
    }

    /// <summary>
    /// 播放积木链接音效
    /// </summary>
    public void PlayLink()
    {
        if (!IsSound)
        {
            return;
        }
        this.Controller.PlayOneShot(this.Link);
    }

    /// <summary>
    /// 播放弹窗音效
    /// </summary>
    public void PlayPopUp()
    {
        if (!IsSound)
        {
            return;
        }
        this.Controller.PlayOneShot(this.PopUp);
    }

    /// <summary>
    /// 播放摆放未链接积木音效
    /// </summary>
    public void PlayPutDownNoLink()
    {
        if (!IsSound)
        {
            return;
        }
        this.Controller.PlayOneShot(this.PutDownNoLink);
    }

    /// <summary>
    /// 播放保存成功音效
    /// </summary>
    public void PlaySaveOver()
    {
        if (!IsSound)
        {
            return;
        }
        this.Controller.PlayOneShot(this.SaveOver);
    }

    /// <summary>
    /// 播放框选音效
    /// </summary>
    public void PlaySelectBox()
    {
        if (!IsSound)
        {
            return;
        }
        this.Controller.PlayOneShot(this.SelectBox);
    }

    /// <summary>
    /// 播放弹出列表音效
    /// </summary>
    public void PlayPopSwitchList()
    {
        if (!IsSound)
        {
            return;
        }
        // The pop-up list sound uses the SwitchList clip.
        this.Controller.PlayOneShot(this.SwitchList);
    }

    /// <summary>
    /// 播放切换工具音效
    /// </summary>
    public void PlaySwitchTool()
    {
        if (!IsSound)
        {
            return;
        }
        this.Controller.PlayOneShot(SwitchTool);
    }

    /// <summary>
    /// Each enum name matches one clip field. PlaySound is the only way to play Scroll and Pause,
    /// since they have no dedicated method.
    /// </summary>
    public enum Sound { Drop, MouseClick, PickUp, Scroll, Pause, Del, Link, PopUp, PutDownNoLink, SaveOver, SelectBox, SwitchList, SwitchTool }

    public void PlaySound(Sound sound)
    {
        if (!IsSound)
        {
            return;
        }
        // Each case plays the clip with the same name. The default branch is reached only for
        // values outside the declared members, such as a cast integer, and plays nothing.
        switch (sound)
        {
            case Sound.Del:
                this.Controller.PlayOneShot(this.Del);
                break;

            case Sound.Drop:
                this.Controller.PlayOneShot(this.Drop);
                break;

            case Sound.Link:
                this.Controller.PlayOneShot(this.Link);
                break;

            case Sound.MouseClick:
                this.Controller.PlayOneShot(this.MouseClick);
                break;

            case Sound.Pause:
                this.Controller.PlayOneShot(this.Pause);
                break;

            case Sound.PickUp:
                this.Controller.PlayOneShot(this.PickUp);
                break;

            case Sound.PopUp:
                this.Controller.PlayOneShot(this.PopUp);
                break;

            case Sound.PutDownNoLink:
                this.Controller.PlayOneShot(this.PutDownNoLink);
                break;

            case Sound.SaveOver:
                this.Controller.PlayOneShot(this.SaveOver);
                break;

            case Sound.Scroll:
                this.Controller.PlayOneShot(this.Scroll);
                break;

            case Sound.SelectBox:
                this.Controller.PlayOneShot(this.SelectBox);
                break;

            case Sound.SwitchList:
                this.Controller.PlayOneShot(this.SwitchList);
                break;

            case Sound.SwitchTool:
                this.Controller.PlayOneShot(this.SwitchTool);
                break;

            default: break;
        }
    }
}
