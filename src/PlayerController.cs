using UnityEngine;

/// <summary>
/// Joins a player's input to this ship: sticks to movement and aim, the right trigger to the gun
/// and the left trigger to the ship's special. Input acts only while controls are enabled.
/// </summary>
public class PlayerController : MonoBehaviour
{
    // The persistent player object, set by Respawn before Init.
    public GameObject currentPlayer;
    // The gun child, held to the ship by a joint.
    public GameObject gun;
    public bool controlsEnabled = true;

    private bool movementControlsEnabled = true;
    private PlayerInput input;
    private ShipMovement movement;
    private Weapon weapon;
    private ISpecialComponent special;
    // The last left-stick axes, handed to the special.
    private float xAxis;
    private float yAxis;

    public void Init()
    {
        input = currentPlayer.GetComponent<PlayerInput>();
        movement = GetComponent<ShipMovement>();
        weapon = gun.GetComponent<Weapon>();
        special = GetComponent<ISpecialComponent>();

        input.OnLeftStickChanged += Move;
        input.OnRightStickChanged += Aim;
        input.OnRightTriggerPressed += Shoot;
        input.OnRightTriggerReleased += StopShooting;
        input.OnLeftTriggerPressed += UseSpecial;

        GetComponent<ColorOverlayController>().ChangeColor(currentPlayer.GetComponent<Player>().playerColor);
    }

    void Move(float x, float y)
    {
        xAxis = x;
        yAxis = y;
        if (controlsEnabled && movementControlsEnabled)
        {
            movement.SetAxis(x, y);
        }
        else
        {
            movement.SetAxis(0, 0);
        }
    }

    void Aim(float x, float y)
    {
        if (controlsEnabled)
        {
            movement.SetAxisAim(x, y);
        }
    }

    void Shoot()
    {
        if (controlsEnabled)
        {
            weapon.Shoot();
        }
    }

    // Letting go always stops the weapon, so a looping one falls silent even with controls off.
    void StopShooting()
    {
        weapon.StopShooting();
    }

    void UseSpecial()
    {
        if (controlsEnabled && special != null)
        {
            special.Use(xAxis, yAxis);
        }
    }

    public void EnableControls()
    {
        controlsEnabled = true;
    }

    public void DisableControls()
    {
        controlsEnabled = false;
        movement.SetAxis(0, 0);
    }

    public void EnableMovementControls()
    {
        movementControlsEnabled = true;
    }

    public void DisableMovementControls()
    {
        movementControlsEnabled = false;
        movement.SetAxis(0, 0);
    }

    public void StopRumble()
    {
        if (input != null && input.assignedGamepad != null)
        {
            input.assignedGamepad.SetMotorSpeeds(0, 0);
        }
    }

    /// <summary>
    /// The dead ship stops answering its player, so the next ship's Init starts clean.
    /// </summary>
    public void Die(bool resetting)
    {
        DisableControls();
        StopRumble();
        input.OnLeftStickChanged -= Move;
        input.OnRightStickChanged -= Aim;
        input.OnRightTriggerPressed -= Shoot;
        input.OnRightTriggerReleased -= StopShooting;
        input.OnLeftTriggerPressed -= UseSpecial;
    }
}
