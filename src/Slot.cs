/*
 * Wraps one slot's UI: Awake finds the child Highlight, Fill and Label components once, later
 * calls forward to them, and owner records which Power, if any, the slot holds.
 */
using TMPro;
using UnityEngine;

public class Slot : MonoBehaviour
{
    Highlight highlight;
    Fill fill;
    Label label;
    Power owner; //the power this slot contains, if it containts a power this means one can trigger it

    private void Awake()
    {
        highlight = GetComponentInChildren<Highlight>();
        fill = GetComponentInChildren<Fill>();
        label = GetComponentInChildren<Label>();
    }
    #region Owner
    /// <summary>
    /// The slot counts as filled whenever owner is non-null, so SetOwner(null) empties it just as
    /// ClearOwner does.
    /// </summary>
    public bool HasOwner { get => owner != null; }
    public void SetOwner(Power newOwner)
    {
        owner = newOwner;
    }
    public Power GetOwner()
    {
        return owner;
    }
    public void ClearOwner()
    {
        owner = null;
    }
    #endregion
    #region Highlight
    public bool IsHighlighted => highlight.isHighlightImageActive();

    public void RemoveHighlight()
    {
        highlight.DeHighlight();
    }
    public void AddHighlight()
    {
        highlight.ReHighlight();
    }
    #endregion

    #region Fill
    public float FillAmount => fill.GetFillAmount();

    public void SetFillAmount(float newFillAmount)
    {
        fill.SetFillAmount(newFillAmount);
    }
    #endregion
    #region Label
    public void SetLabel(string newLabel)
    {
        // Looks up the TMP_Text on the Label child's own object on every call.
        label.GetComponent<TMP_Text>().text = newLabel;
    }
    #endregion
}
