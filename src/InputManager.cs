/*
 * A singleton, found in the scene on demand, that stores one input package for each of up to six
 * players. Each frame it refreshes only the local slot, using the look vector from the Input
 * System callback and the legacy Left Shift state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;


public class InputManager : MonoBehaviour
{
    private InputPkg[] inputs;
    private const int PLAYERS_MAX = 6;
    private int localPID = 0;
    static InputManager instance;

    public static InputManager Instance
    {
        get
        {
            // If accessed before any Awake has run, the instance is found by searching the scene.
            if (instance == null)
            {
                instance = FindObjectOfType<InputManager>();
            }
            return instance;
        }
    }

  

    private void Awake()
    {
        instance = this;

        inputs = new InputPkg[PLAYERS_MAX];
        for (int i = 0; i < PLAYERS_MAX; i++)
        {
            inputs[i] = new InputPkg();
        }
    }


    void Start()
    {
    }

    Vector2 moveDirectionReadFromSystem;

    float jumpDirectionReadFromSystem;

    Vector2 lookDirectionReadFromSystem;

    void Update()
    {
        // Each frame the slot gets a new package, so callers holding an older one keep its old
        // values.
        inputs[localPID] = GetLocalInput();
    }
    private InputPkg GetLocalInput()
    {
        InputPkg localInput = new InputPkg();
        localInput.lookDirection = lookDirectionReadFromSystem;
        // Only the look and flashlight fields are filled; the other fields keep their default
        // values.
        localInput.flashLightPressed = Input.GetKey(KeyCode.LeftShift);
        return localInput;
    }

    public void OnLook(InputAction.CallbackContext context)
    {
        lookDirectionReadFromSystem = context.ReadValue<Vector2>();
    }

    public InputPkg GetInput(int pid)
    {
        // pid is not range-checked, so it must be 0 to 5.
        return inputs[pid];
    }
}

public class InputPkg
{
    public Vector2 moveDirection;
    public Vector2 lookDirection;
    public float jumpDirection;
    public bool flashLightPressed;
    public bool fastRunPressed;
}
