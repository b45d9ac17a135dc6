using UnityEngine;

public class ShipMovement : MonoBehaviour
{

    //Public refrences
    public Transform ship;
    public Transform[] thrusterLocations;

    //Properties
    public float moveForceX = 2.0f;
    public float moveForceY = 5.0f;
    public float speed = 4.0f;    
    public float turnTorque = 20f;
    public float turnRate = 360.0f;
    public float randomForceAmount = 4.0f;
    public float randomTorqueAmount = 1.0f;
    public float randomForceResetTime = 0.05f; //Time between new force randomization
    public bool resetRotation = true; //If true the ship will point to the right until given new input.

    //Public variables for control
    //Floats around -1 and 1, [-1(Left)...0(Nothing)...1(Right)]
    public float xAxis;
    public float yAxis;
    public float xAxisAim;
    public float yAxisAim;


    //Private variables
    Vector2 force = Vector2.zero;
    float torque = 0f;
    Vector3 lookPoint = Vector3.right;
    Vector2 randomForce;
    float randomTorque;
    float randomResetTimer = 0.0f; //Timer for giving new random force values
    Rigidbody2D body;


    void Start()
    {
        body = GetComponent<Rigidbody2D>();
    }

    void Update()
    {
        RandomizeJitterForces();
        CalculateLookPoint();
        CalculateForce();
        CalculateTorque();
    }

    /*
     *  Apply Forces
     */
    private void FixedUpdate()
    {
        body.AddTorque(torque);
        int thrusterCount = thrusterLocations.Length;
        for (int i = 0; i < thrusterLocations.Length; i++)
        {
            // Force is split evenly, so (2, 4) over two thrusters is (1, 2) each. Off-centre
            // thrusters add torque too.
            body.AddForceAtPosition(force / thrusterCount, thrusterLocations[i].position);
        }
    }
    /*
     * Set the X and Y axis for moving the ship
     */
    public void SetAxis(float x, float y)
    {
        // Rounding leaves only -1, 0 or 1: 0.4 gives 0, 0.6 gives 1, and 0.5 rounds to the even 0.
        xAxis = Mathf.Round(Mathf.Clamp(x, -1f, 1f));
        yAxis = Mathf.Round(Mathf.Clamp(y, -1f, 1f));
    }
    public void SetAxisAim(float x, float y)
    {
        if (Mathf.Abs(x) > 0.1f)
        {
            xAxisAim = Mathf.Clamp(x, -1f, 1f);
        } else
        {
            xAxisAim = 0;
        }
        

        if (Mathf.Abs(y) > 0.1f)
        {
            yAxisAim = Mathf.Clamp(y, -1f, 1f);
        }
        else
        {
            yAxisAim = 0;
        }
    }
    private void CalculateForce()
    {
        //Get current velocity
        float currentVelocityX = body.velocity.x;
        float currentVelocityY = body.velocity.y;

        //Calculate X and Y forces
        Vector2 newForce = Vector2.zero;
        // Acts like drag toward speed * xAxis. With moveForceX 2 and speed 4, the force is 2 at
        // rest and 0 at velocity 4.
        newForce.x = Mathf.Clamp(
                (-moveForceX / speed) * currentVelocityX + moveForceX * xAxis, //Arcade Thrust
                -moveForceX, //Arcade Min force
                moveForceX //Maximum Force
            );



        newForce.y = Mathf.Clamp(
                (-moveForceY / (speed)) * currentVelocityY + moveForceY * yAxis, // Arcade Thrust
                -moveForceY, //Arcade force
                moveForceY //Maximum Force
            );

        // This also drops the vertical drag, so with no up input nothing here slows vertical
        // motion.
        if (yAxis <= 0)
        {
            newForce.y = 0; //Upwards only thrust
        }


        //Apply new X and Y forces
        force = newForce + randomForce;
    }

    private void CalculateLookPoint()
    {
        //If we have input set look point to that
        if (xAxisAim != 0 || yAxisAim != 0)
        {
            lookPoint = new Vector3(xAxisAim, yAxisAim);
        }else if (resetRotation)
        {
            //Else if resetRotation is enable, set look point to the positive x axis
            lookPoint = Vector3.right * Mathf.Sign(lookPoint.x);
        }
    }

    private void CalculateTorque()
    {
        //Calculate angle to lookpoint.
        float angle = Vector2.SignedAngle(transform.right, new Vector2(lookPoint.x, lookPoint.y)) / 180f;

        //If were not at our max angular velocity apply torque
        if (Mathf.Sign(angle) * body.angularVelocity < turnRate)
        {
            torque = Mathf.Clamp(angle * turnTorque, -turnTorque, turnTorque) + randomTorque;
        }
        else
        {
            //Zero torque and add random torque
            torque = 0 + randomTorque;
        }
    }

    private void RandomizeJitterForces()
    {
        //Every frame time we update our random force
        //The amount is set in inspector
        if (Time.time > randomResetTimer)
        {
            // Each component lies in [-randomForceAmount, randomForceAmount].
            randomForce = new Vector2((Random.value - 0.5f) * 2 * randomForceAmount, (Random.value - 0.5f) * 2 * randomForceAmount);
            randomTorque = (Random.value - 0.5f) * 2 * randomTorqueAmount;
            randomResetTimer = Time.time + randomForceResetTime;
        }
    }

    private void Flip()
    {
        Vector3 theScale = ship.localScale;
        theScale.y *= -1;
        ship.localScale = theScale;

    }



}
