/*
 * A result code and text, stamped with the time the result is created.
 */
using System;

public class CommonResult
{
    public int Result;
    public string Describe;
    public DateTime Time;
    public int Value1;
    public int Value2;

    /// <summary>
    /// Value1 and Value2 are not set here and stay 0.
    /// </summary>
    public CommonResult(int r, string d)
    {
        this.Result = r;
        this.Describe = d;
        this.Time = DateTime.Now;
    }
}
