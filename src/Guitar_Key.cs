/*
 * Shakes a key object and two other objects in its row, and tints the key red on wrong hits. Awake
 * finds the two row partners, Start stores all three rest positions, and Update steps a counter i
 * that drives the shaking while a hit locks the key. Hitted locks the key. It unlocks when
 * HitRemoved is called, or once Next_AutoPress_Delay has passed since both the last wrong and the
 * last correct click. Initialize must set the shared device before the first hit.
 */
using Shared;
using UnityEngine;

public class Guitar_Key : BaseDeviceObject_Script
{
    private static BaseDevice _ActiveDevice;
    /// <summary>
    /// While false the key is locked: wrong hits are not reported again and the shake keeps
    /// looping.
    /// </summary>
    private bool next_click_allowance = true;
    /// <summary>
    /// Shake step, where 1 means idle; Hitted and HitRemoved restart it at 2.
    /// </summary>
    private int i = 1;
    private Color color0;
    private float time_wrong_click;
    private bool vibration_back_allowance = false;
    private float time_correct_click;
    private GameObject z;
    private GameObject w;
    private Vector3 position;
    private Vector3 position_z;
    private Vector3 position_w;

    public static void Initialize(BaseDevice activeDevice)
    {
        _ActiveDevice = activeDevice;
    }

    private void Awake()
    {
        // Rows group layers by (layer + 1) / 3 in integer division, so layers 2, 3 and 4 all share
        // row 1. z and w become the first two other objects found in the same row, and Start needs
        // both, each with a Rigidbody.
        int row_index = Mathf.CeilToInt((this.gameObject.layer + 1) / 3);
        foreach (GameObject g in FindObjectsOfType(typeof(GameObject)) as GameObject[])
        {
            if (Mathf.CeilToInt((g.layer + 1) / 3) == row_index)
            {
                if (g != this.gameObject && z == null)
                {
                    z = g;
                }
                else if (g != this.gameObject && z != null)
                {
                    w = g;
                    break;
                }
            }
        }
    }

    void Start()
    {
        color0 = this.GetComponent<Renderer>().material.color;

        position = GetComponent<Rigidbody>().position;
        position_z = z.GetComponent<Rigidbody>().position;
        position_w = w.GetComponent<Rigidbody>().position;
    }

    void Update()
    {
        // After HitRemoved, the next frame unlocks the key and restores its color.
        if (!next_click_allowance && vibration_back_allowance)
        {
            vibration_back_allowance = false;
            next_click_allowance = true;
            this.GetComponent<Renderer>().material.color = color0;
        }
        if (!next_click_allowance && (Time.time > (time_wrong_click + _ActiveDevice.Next_AutoPress_Delay) && (Time.time > time_correct_click + _ActiveDevice.Next_AutoPress_Delay)))
        {
            next_click_allowance = true;
        }
        // Each step works by i % 4: 3 or 0 moves all three objects along +z, 2 moves them along
        // -z, and 1 snaps them back to rest. The offset 0.003 / i^(1/4) shrinks as i grows; e.g. i
        // = 16 gives 0.0015.
        if (i < 35)
        {
            // At i = 1 with the key unlocked, nothing moves.
            if (!next_click_allowance || i != 1)
            {
                if (i % 4 == 3 || i % 4 == 0)
                {
                    this.gameObject.GetComponent<Rigidbody>().MovePosition(GetComponent<Rigidbody>().position + new Vector3(0f, 0f, 0.003f / Mathf.Sqrt(Mathf.Sqrt(i))));
                    z.GetComponent<Rigidbody>().MovePosition(z.GetComponent<Rigidbody>().position + new Vector3(0f, 0f, 0.003f / Mathf.Sqrt(Mathf.Sqrt(i))));
                    w.GetComponent<Rigidbody>().MovePosition(w.GetComponent<Rigidbody>().position + new Vector3(0f, 0f, 0.003f / Mathf.Sqrt(Mathf.Sqrt(i))));
                }
                else if (i % 4 == 2)
                {
                    this.gameObject.GetComponent<Rigidbody>().MovePosition(GetComponent<Rigidbody>().position + new Vector3(0f, 0f, -0.003f / Mathf.Sqrt(Mathf.Sqrt(i))));
                    z.GetComponent<Rigidbody>().MovePosition(z.GetComponent<Rigidbody>().position + new Vector3(0f, 0f, -0.003f / Mathf.Sqrt(Mathf.Sqrt(i))));
                    w.GetComponent<Rigidbody>().MovePosition(w.GetComponent<Rigidbody>().position + new Vector3(0f, 0f, -0.003f / Mathf.Sqrt(Mathf.Sqrt(i))));
                }
                else
                {
                    GetComponent<Rigidbody>().position = position;
                    z.GetComponent<Rigidbody>().position = position_z;
                    w.GetComponent<Rigidbody>().position = position_w;
                }
                i++;
            }
        }
        // While the key is locked, the shake loops back to 2 after passing 20; once unlocked, it
        // runs on to 35 and stops.
        if (i > 20 && !next_click_allowance)
        {
            i = 2;
        }
    }

    /// <summary>
    /// A correct hit always succeeds and restores the color, while a wrong one succeeds and is
    /// reported only while the key is unlocked. Either kind of hit, if the key is unlocked, locks
    /// it and restarts the shake.
    /// </summary>
    public override bool Hitted(bool isCorrect)
    {
        bool success = false;
        if (isCorrect)
        {
            success = true;
            this.GetComponent<Renderer>().material.color = color0;
            time_correct_click = Time.time;
        }
        else if (next_click_allowance)
        {
            success = true;
            this.GetComponent<Renderer>().material.color = Color.red;
            _ActiveDevice.Device_WrongKey_Pressed(gameObject.name);
            time_wrong_click = Time.time;
        }
        if (next_click_allowance)
        {
            // A release of an earlier hit no longer applies.
            next_click_allowance = false;
            vibration_back_allowance = false;
            i = 2;
        }
        return success;
    }

    /// <summary>
    /// Snaps all three objects to rest, restores the color and lets Update unlock the key on the
    /// next frame.
    /// </summary>
    public override void HitRemoved()
    {
        vibration_back_allowance = true;
        GetComponent<Rigidbody>().position = position;
        z.GetComponent<Rigidbody>().position = position_z;
        w.GetComponent<Rigidbody>().position = position_w;
        i = 2;
        this.GetComponent<Renderer>().material.color = color0;
    }
}
