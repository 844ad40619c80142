/*
 * A coroutine yield that waits until PdfDocument.Over becomes true.
 */
using UnityEngine;

public class WaitForDrawPage : CustomYieldInstruction
{
    public override bool keepWaiting
    {
        get
        {
            return !PdfDocument.Over;
        }
    }
}
