/*
 * Base MonoBehaviour offering virtual hooks for control objects, position updates, line visibility
 * and teardown; subclasses override them, and these base versions only log the call or do nothing.
 */
using UnityEngine;

public class GuideGraphics : MonoBehaviour
{
    public virtual void AddControlObjects()
    {
        Debug.Log("AddControlObjects");
    }

    public virtual void UpdatePosition()
    {
        Debug.Log("UpdatePosition");
    }

    public virtual void UpdateControlPosition(int p)
    {
        
    }

    public virtual void ShowLine()
    {
        Debug.Log("ShowLine");
    }

    public virtual void HideLine()
    {
        Debug.Log("HideLine");
    }

    public virtual void DestroyGuideGraphics()
    {

    }
}
