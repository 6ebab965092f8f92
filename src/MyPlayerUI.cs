/*
 * The player's HUD, with life and run-ability bars and a row of power slots. A grabbed power takes
 * the first slot whose fill is 0. Using a power updates that slot's fill and percent label, and
 * throwing it clears the slot. ChangeSelection moves the single highlight to the next slot and
 * wraps at the end; GetHighlighted returns the power in the highlighted slot. A popup shows
 * messages, and its main-menu button stops the host.
 */
using Mirror;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MyPlayerUI : NetworkBehaviour
{
    public List<Slot> powerSlots;

    public Image lifeBar;

    public Image runAbilityBar;

    [HideInInspector] public TMP_Text lifeBarText;
    [HideInInspector] public TMP_Text runAbilityBarText;

    public float RunAbilityValue => runAbilityBar.fillAmount;

    public float LifeValue { get => lifeBar.fillAmount; set { lifeBar.fillAmount = value; } }

    AudioSource uiSound;
    public AudioClip onChangeSelection_clip;

    public void DecreaseRunAbilityValue(float dropRate, float deltaTime)
    {
        if (RunAbilityValue > 0)
        {
            // The subtraction writes straight into the Image and the Clamp result is not used.
            // Image.fillAmount keeps itself within 0..1, so 0.05 minus 0.1 leaves 0.
            Mathf.Clamp(runAbilityBar.fillAmount -= (dropRate * deltaTime), 0f, 1f);
        }
    }
    public void IncreaseRunAbilityValue(float recoveryRate, float deltaTime)
    {
        if (RunAbilityValue < 1)
        {
            // Likewise, the addition goes to the Image, which caps the fill at 1.
            Mathf.Clamp(runAbilityBar.fillAmount += (recoveryRate * deltaTime), 0f, 1f);
        }
    }

    public GameObject popUpPanel;

    public TMP_Text popUpMessage;

    public Button mainMenuButton;

    private void Awake()
    {
        lifeBarText = lifeBar.GetComponentInChildren<TMP_Text>();
        runAbilityBarText = runAbilityBar.GetComponentInChildren<TMP_Text>();
        uiSound = GetComponent<AudioSource>();
    }
    private void Start()
    {
        for (int i = 0; i < powerSlots.Count; i++)
        {
            // Every slot except the first loses its highlight, so the selection starts at slot 0.
            if (i != 0) powerSlots[i].RemoveHighlight();
        }

        // For a host, StopHost shuts down both the server and the local client.
        mainMenuButton.onClick.AddListener(NetworkManager.singleton.StopHost);
    }

    public void OnGrabPower(Power power)
    {
        Debug.Log(power.gameObject.name + "grabbed");
        // When no slot has a fill of 0, the power gets no slot and its slot link stays null.
        Slot freeSlot = GetFreePowerSlot();
        if (freeSlot != null)
        {
            power.SetAssociatedSlot(freeSlot);
            freeSlot.SetOwner(power);
            freeSlot.SetFillAmount(1f);
            freeSlot.SetLabel(power.PowerType.ToString());
        }
    }

    public void OnThrowPower(Power power)
    {
        if (power != null)
        {
            Debug.Log(power.gameObject.name + "thrown");
            // A fill of 0 marks the slot as free for GetFreePowerSlot.
            power.GetAssociatedSlot().SetFillAmount(0);
            power.GetAssociatedSlot().SetLabel("");
            power.GetAssociatedSlot().ClearOwner();
            power.SetAssociatedSlot(null);
        }
        else
        {
            Debug.Log("No Power to throw");
        }

    }

    public void OnUsePower(Power power, float currentFillAmount)
    {
        if (power != null)
        {
            power.GetAssociatedSlot().SetFillAmount(currentFillAmount);
            // The label shows a truncated percentage: a fill of 0.456 becomes 45, shown as
            // "45/100". At zero or below, the label is cleared.
            if (currentFillAmount > 0) power.GetAssociatedSlot().SetLabel((((int)(currentFillAmount * 100f)).ToString()) + "/100");
            else power.GetAssociatedSlot().SetLabel("");
        }
        else
        {
            Debug.Log("No Power to use");
        }
    }


   
    
    public Power GetHighlighted()
    {
        foreach (Slot slot in powerSlots)
        {
            // Returns the power in the first highlighted slot that has an owner. If the
            // highlighted slot is empty, the result is null.
            if (slot != null && slot.IsHighlighted && slot.HasOwner)
            {
                return slot.GetOwner();
            }
        }
        return null;
    }

    Slot GetFreePowerSlot()
    {
        Slot freeSlot = null;
        for (int i = 0; i < powerSlots.Count; i++)
        {
            Slot currenntSlot = powerSlots[i];
            // Whether a slot is free is judged by its fill alone, not by its owner.
            if (currenntSlot.FillAmount == 0)
            {
                freeSlot = currenntSlot;
                return freeSlot;
            }
        }
        return freeSlot;
    }

    public void ChangeSelection()
    {
        for (int i = 0; i < powerSlots.Count; i++)
        {
            if (powerSlots[i].IsHighlighted)
            {
                uiSound.clip = onChangeSelection_clip;
                uiSound.Play();
                powerSlots[i].RemoveHighlight();

                // The highlight wraps around: with three slots, a highlight on slot 2 moves to
                // slot 0.
                if (i == powerSlots.Count - 1)
                {
                    powerSlots[0].AddHighlight();
                    break;
                }
                // The break stops the loop from reaching the slot it just highlighted and moving
                // the highlight again.
                powerSlots[i + 1].AddHighlight();
                break;
            }
        }
    }

    public void ShowPopUp(string message,bool activatePopUpButtons)
    {
        popUpPanel.SetActive(true);
        popUpMessage.text = message;
        ActivatePopUpButtons(activatePopUpButtons);
    }

    /// <summary>
    /// The main-menu button's interactable state simply follows the flag.
    /// </summary>
    public void ActivatePopUpButtons(bool activate)
    {
        if (activate)
        {
            mainMenuButton.interactable = true;
        }

        if (!activate)
        {
            mainMenuButton.interactable = false;
        }
    }
}
