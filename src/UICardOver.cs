/*
 * A base class for UI drop zones. MouseEnter and MouseExit set a flag, and while it is set, Update
 * calls the subclass's MouseOver once per frame.
 */
using UnityEngine;

public abstract class UICardOver : MonoBehaviour
{
    private bool isMouseOver;

    protected abstract void MouseOver();

    protected virtual void Update()
    {
        if (isMouseOver) MouseOver();
    }

    public virtual void MouseEnter()
    {
        isMouseOver = true;
    }

    public virtual void MouseExit()
    {
        isMouseOver = false;
    }
}
