/*
 * Pairs a candidate Site with a score; CompareTo orders by Value ascending, so sorting puts the
 * lowest score first, and Ex0 to Ex3 hold untyped extra data.
 */
using System;

public class EvaluationNode<T> : IComparable<EvaluationNode<T>>
{
    public T Site;
    public float Value;
    public object Ex0, Ex1, Ex2, Ex3;

    public EvaluationNode(T t)
    {
        Site = t;
        Value = 0;
    }

    public int CompareTo(EvaluationNode<T> other)
    {
        return this.Value.CompareTo(other.Value);
    }
}
