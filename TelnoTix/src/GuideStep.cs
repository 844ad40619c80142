/*
 * Holds one guide step: an index, a GUID-string identifier assigned only when Init runs, and its
 * step parts keyed by integer.
 */
using System.Collections.Generic;

public class GuideStep
{
    public int Index;
    public string StepID = string.Empty;
    public Dictionary<int, StepPart> Parts = new Dictionary<int, StepPart>();

    public GuideStep()
    {

    }

    public void Init()
    {
        StepID = System.Guid.NewGuid().ToString();
    }
}
