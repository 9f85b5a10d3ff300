/*
 * Animates one pad object after a hit and colours it red for a wrong hit. Initialize stores the
 * device in a static field shared by all pads; Update reads its Next_AutoPress_Delay every frame,
 * so Initialize must run before any pad updates. Awake and Start resolve and record the pad's
 * visual object and its original transform and colour. Hitted locks the pad and starts a wobble
 * whose amplitude shrinks over time. Update unlocks the pad either on the frame after HitRemoved
 * or once the delay has passed since the last right and wrong hits.
 */
using UnityEngine;
using Shared;

/// <summary>
/// Per-pad animation and hit colouring. Drums wobble their scale; cymbals (set names starting with
/// "c") wobble their rotation.
/// </summary>
public class Drum_Key : BaseDeviceObject_Script
{
    /// <summary>
    /// When true, a hit may start a new wobble and a wrong hit is counted. It is false while the
    /// pad is locked.
    /// </summary>
    private bool next_click_allowance = true;


    /// <summary>
    /// Set by HitRemoved. The next Update then unlocks the pad through the release path.
    /// </summary>
    private bool rotation_back_allowance;
    private bool _isIt_drum;
    /// <summary>
    /// Delays the colour restore to the Update after a release unlock.
    /// </summary>
    private bool _one_update_passed;

    private Vector3 move = new Vector3(0, 0.005f, 0);
    private Color color0;

    private Vector3 _original_size;
    private Vector3 _original_Position;

    private GameObject _drum_compelete;
    private GameObject[] _drums;

    private Vector3 _original_rotation;

    private float _drum_expand_rate = 1.01f;
    private float _drum_compact_rate = 0.99f;

    private Color red = new Color(0.9f, 0, 0, 0.9f);

    private float time_RightClick;
    private float time_wrong_click;

    /// <summary>
    /// The cymbal amplitude is in degrees. PingPong(time, 0.1) - 0.05 ranges from -0.05 to 0.05, so
    /// at t = 0 the tilt is at most ±1.75 degrees.
    /// </summary>
    private float _cymball_Domain = 35f;

    /// <summary>
    /// The drum amplitude scales the y size. With ±0.03 from PingPong, the change at t = 0 is at
    /// most ±0.0075.
    /// </summary>
    private float _drum_Domain = 0.25f; 

    private float _cymball_MoveDuration;
    private float _drum_MoveDuration;

    /// <summary>
    /// The start time of the current wobble; t below is measured from it.
    /// </summary>
    private float _time_moved;
    private int i = 2;
    private float t;


    /// <summary>
    /// Static, so every pad shares the device passed to the most recent Initialize call.
    /// </summary>
    private static Shared.BaseDevice _ActiveDevice;

    public static void Initialize(Shared.BaseDevice activeDevice)
    {
        _ActiveDevice = activeDevice;
    }


    /// <summary>
    /// Set names beginning with "c" are the cymbal entries. An unknown scene name maps to an empty
    /// string and is treated as a drum.
    /// </summary>
    private void Awake()
    {
        if (_GetSetName(gameObject.name).StartsWith("c"))
        {
            _isIt_drum = false;
        }
        else
        {
            _isIt_drum = true;
        }

        _drum_compelete = GameObject.Find(_GetSetName(this.gameObject.name));


    }

    private string _GetSetName(string sceneName)
    {
        string output = string.Empty;

        switch (sceneName)
        {
            case "K1":
                output = "drum_right_down(c)";
                break;
            case "K2":
                output = "drum_right_up(c)";
                break;
            case "K4":
                output = "drum_left_down(c)";
                break;
            case "K3":
                output = "drum_left_up(c)";
                break;
            case "K5":
                output = "drum_kick(c)";
                break;
            case "K7":
                output = "cymball_left(c)";
                break;
            case "K6":
                output = "cymball_right(c)";
                break;
            case "K8":
                output = "cymball_kick(c)";
                break;
            default:
                break;
        }

        return output;
    }


    /// <summary>
    /// The rotation is read from this object, while the size and position are read from the found
    /// set object.
    /// </summary>
    void Start()
    {
        _original_rotation = transform.eulerAngles;
        _original_size = _drum_compelete.transform.localScale;
        _original_Position = _drum_compelete.transform.position;
        color0 = GetComponent<Renderer>().material.color;
    }

    void Update()
    {
        // Both durations track the device delay. For example, a delay of 0.2 gives 0.6 s for
        // cymbals and 0.4 s for drums.
        _cymball_MoveDuration = 3f * _ActiveDevice.Next_AutoPress_Delay;
        _drum_MoveDuration = 2f * _ActiveDevice.Next_AutoPress_Delay;

        if (_one_update_passed)
        {
           GetComponent<Renderer>().material.color = color0;
            _one_update_passed = false;
        }

       

        if (!next_click_allowance && rotation_back_allowance)
        {
            rotation_back_allowance = false;
            next_click_allowance = true;
            _one_update_passed = true;
        }

        // This is the timeout unlock: the pad unlocks once the delay has passed since both the
        // last wrong hit and the last right hit.
        if (!next_click_allowance && Time.time >= time_wrong_click + _ActiveDevice.Next_AutoPress_Delay && Time.time >= time_RightClick + _ActiveDevice.Next_AutoPress_Delay)
            next_click_allowance = true;

        t = Time.time - _time_moved;
        if (_isIt_drum)
        {
            if ((!next_click_allowance) || (Time.time < _time_moved + _drum_MoveDuration))
            {
                // The amplitude falls linearly to zero over the duration. While the pad is locked,
                // _time_moved restarts whenever t exceeds the delay, so t stays near the delay and
                // the factor stays at about 0.5 or more.
                float minus = _drum_Domain * (1 - t / _drum_MoveDuration) * (Mathf.PingPong(Time.time, 0.06f) - 0.03f);

                // Pads whose set name ends in "down(c)" wobble at half strength and also shift
                // down by minus/15.
                if (_drum_compelete.name.EndsWith("down(c)")) minus /= 2;


                _drum_compelete.transform.localScale = new Vector3(_original_size.x, _original_size.y + minus, _original_size.z);
                if (_drum_compelete.name.EndsWith("down(c)"))
                    _drum_compelete.transform.position = new Vector3(_original_Position.x, _original_Position.y - minus / 15, _original_Position.z);

                if ((Time.time > _time_moved + _ActiveDevice.Next_AutoPress_Delay) && (!next_click_allowance))
                {
                    _time_moved = Time.time;
                }

            }
            else
            {
                // Outside a wobble, the set object's original size and position are restored every
                // frame.
                _drum_compelete.transform.localScale = _original_size;
                _drum_compelete.transform.position = _original_Position;
            }

        }

        else if ((!next_click_allowance) || (Time.time < _time_moved + _cymball_MoveDuration)) //eğer cymball sa else if içi çalışacak
        {
            // The cymbal uses the same decay, with a duration of three delays, so while locked the
            // factor stays at about two thirds or more. Without a Rigidbody the call throws.
            float mm = _cymball_Domain * (1 - t / _cymball_MoveDuration) * (Mathf.PingPong(Time.time, 0.1f) - 0.05f);
            GetComponent<Rigidbody>().transform.eulerAngles = new Vector3(_original_rotation.x + mm,
                                                                 _original_rotation.y + mm,
                                                                 _original_rotation.z - mm);
            if ((Time.time > _time_moved + _ActiveDevice.Next_AutoPress_Delay) && (!next_click_allowance))
            {
                _time_moved = Time.time;
            }

        }

        else
        {
            transform.eulerAngles = _original_rotation;
        }


    }

    /// <summary>
    /// A correct hit always returns true. A wrong hit returns true, turns the pad red and notifies
    /// the device only while the pad is unlocked; otherwise it returns false and nothing changes.
    /// </summary>
    public override bool Hitted(bool isCorrect)
    {
        bool output = false;
        if (isCorrect )
        {
            output = true;
            GetComponent<Renderer>().material.color = color0;
            time_RightClick = Time.time;
        }
        else if (next_click_allowance)
        {
            output = true;
            time_wrong_click = Time.time;
            GetComponent<Renderer>().material.color = red;
            _ActiveDevice.Device_WrongKey_Pressed(gameObject.name);
        }

        // Any hit, right or wrong, restarts the animation if input was allowed; a release of an
        // earlier hit no longer applies.
        if (next_click_allowance)
        {
            next_click_allowance = false;
            rotation_back_allowance = false;
            _time_moved = Time.time;
        }
        return output;
    }

    /// <summary>
    /// The colour is restored here at once; the unlock waits for the next Update.
    /// </summary>
    public override void HitRemoved()
    {
        rotation_back_allowance = true;
        GetComponent<Renderer>().material.color = color0;
    }

}
