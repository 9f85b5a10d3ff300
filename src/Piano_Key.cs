/*
 * Animates one piano key and filters its hits. Hitted starts a press that tilts the key over 0.15
 * s, HitRemoved lets it return once the tilt is done, and a wrong hit turns the key red and
 * reports it to the device. All keys share one static device reference, so Initialize must run
 * before any key's Update reads the device's auto-press delay.
 */
using Shared;
using UnityEngine;

public class Piano_Key : BaseDeviceObject_Script
{
    #region Static Methods & Veriables

    private static BaseDevice _ActiveDevice;
    public static void Initialize(BaseDevice activeDevice)
    {
        _ActiveDevice = activeDevice;
    }

    #endregion

    //The time in seconds of the key press rotation
    private float rotation_Time_Duration = 0.15f;
    private Color color0;
    int rotation_Ratio;
    bool rotation_allowance = false;
    bool nextclick_allowance = true;
    bool rotation_IsEnded = true;
    private bool hitAllowed = true;
    private float rotation_Time_Start;
    private bool rotation_IsStarted = false;
    private float rotation_Passed;
    private bool rotation_back_allowance = false;

    private float time_wrongClick;
    private float t3;
    private float time_rightClick;

    // Use this for initialization
    void Start()
    {
        // Total press angle in degrees: names ending in # tilt 20, others 7.
        if (gameObject.name.EndsWith("#"))
        {
            rotation_Ratio = 20;
        }
        else
        {
            rotation_Ratio = 7;
        }
        color0 = GetComponent<Renderer>().material.color;
    }

    // Update is called once per frame
    void Update()
    {
        if (rotation_allowance == true)
        {
            if (rotation_IsStarted == false)
            {
                rotation_Time_Start = Time.time;
                rotation_IsStarted = true;
                rotation_IsEnded = false;
                rotation_Passed = 0;
                nextclick_allowance = false;
            }

            float timeSpanPassed = Time.time - rotation_Time_Start;

            if (timeSpanPassed > rotation_Time_Duration)
            {
                // After the press time, the key holds until HitRemoved allows the return. The
                // return undoes exactly the rotation applied so far and reopens the key to new
                // presses and wrong hits.
                if (rotation_back_allowance == true)
                {
                    transform.RotateAround(
                        new Vector3(1.5f, 0.7f, 0), new Vector3(3, 0, 0),
                        rotation_Passed * rotation_Ratio);

                    rotation_allowance = false;
                    rotation_back_allowance = false;

                    nextclick_allowance = true;
                    GetComponent<Renderer>().material.color = color0;
                    rotation_IsEnded = true;

                    hitAllowed = true;
                }
            }
            else
            {
                // Rotates by the increase in the elapsed fraction each frame. With ratio 7, at
                // 0.075 s of 0.15 s the key has turned -3.5 degrees in total.
                float currentPassed = timeSpanPassed / rotation_Time_Duration;

                transform.RotateAround(
                    new Vector3(1.5f, 0.7f, 0), new Vector3(3, 0, 0),
                      -((currentPassed - rotation_Passed) * rotation_Ratio));

                rotation_Passed = currentPassed;
            }

        }

        // While a press is running, wrong hits are allowed again once Next_AutoPress_Delay has
        // passed since both the last wrong hit and the last right hit.
        if (nextclick_allowance == false && Time.time > time_wrongClick + _ActiveDevice.Next_AutoPress_Delay
            && Time.time > time_rightClick + _ActiveDevice.Next_AutoPress_Delay)
        {
            hitAllowed = true;
        }
    }

    /// <summary>
    /// Returns whether the hit was taken. Correct hits always are; a wrong hit is taken only when
    /// hitAllowed, and further wrong hits are then refused until reset. A new hit cancels a pending
    /// return, and a press starts only if none is running.
    /// </summary>
    public override bool Hitted(bool isCorrect)
    {
        bool isAccepted = false;

        t3 = Time.time;
        rotation_back_allowance = false;

        if (nextclick_allowance == true)
        {
            nextclick_allowance = false;
            rotation_allowance = true;
            rotation_IsStarted = false;
        }

        if (isCorrect)
        {
            isAccepted = true;

            this.GetComponent<Renderer>().material.color = color0;

            time_rightClick = Time.time;

        }
        else
        {
            if (hitAllowed)
            {
                isAccepted = true;

                time_wrongClick = Time.time;

                this.GetComponent<Renderer>().material.color = Color.red;

                _ActiveDevice.Device_WrongKey_Pressed(this.gameObject.name);

                hitAllowed = false;
            }
        }

        return isAccepted;
    }

    /// <summary>
    /// Allows the return rotation, which Update performs only after the press time has passed.
    /// </summary>
    public override void HitRemoved()
    {
        rotation_back_allowance = true;
        this.GetComponent<Renderer>().material.color = color0;
    }
}
