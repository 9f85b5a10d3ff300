/*
 * Shows the instrument-selection menu: bundle devices are grouped by device id, and each group
 * gets a scaled clickable area over its instrument artwork. Clicking a group with one device, or a
 * device in the row shown for a multi-device group, stores a PlaySettings. The next Update sees
 * it, opens a Menu_Wait and loads the bundle, and only if that load is healthy does it start the
 * chosen scene. On first launch a fading arrow and hint limit the choice to the piano and block
 * the back action.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Shared;
using BLL;
using UnityEngine.UI;

#endregion

namespace Menu
{
    public class Menu_Devices : MenuDescriptor
    {
        /// <summary>
        /// Text of the message box drawn at the bottom of OnGUI; Start adds to it in shared-server
        /// mode, and device clicks replace it.
        /// </summary>
        string board = LanguageManager.Get_String(Language_Strings.Menu_Device_BoardDefault);
        Menu_Wait _Menu_Loading;

        /// <summary>
        /// Bundle devices grouped by device id; a key exists only once at least one device was
        /// added, so every list holds one or more items.
        /// </summary>
        private Dictionary<DeviceDevIds, List<DataItem_BundleDevice>> devices;
        private PlaySettings _SelectedScene;

        /// <summary>
        /// Set when a group with more than one device is clicked; while set, OnGUI draws one button
        /// per device of that group.
        /// </summary>
        private DeviceDevIds? show_repeted_instrument;
        private int[] calculated_ids;

        #region "How To Play"

        private Image arrow_image;
        private float _t_change_color = -1f;
        /// <summary>
        /// Read when the menu object is constructed, so the arrow fade is timed from construction
        /// rather than from Start.
        /// </summary>
        private float _start_time = Time.time;
        private float _fadeIn_duration = 2;
        bool HowToPlay;

        #endregion

        public Menu_Devices()
        {
        }

        public override void Start()
        {
            base.Start();

            devices = new Dictionary<DeviceDevIds, List<DataItem_BundleDevice>>();
            GameObject.Find("Background").GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Textures/Menu_BG_Device");

            _SelectedScene = null;
            _Menu_Loading = null;

            // Any of the five slots whose light sprite is off shows its dark sprite, so every slot
            // starts with one visible state.
            for (int i = 1; i <= 5; i++)
            {
                if (!GameObject.Find("device_light_" + i).GetComponent<Renderer>().enabled)
                {
                    GameObject.Find("device_dark_" + i).GetComponent<Renderer>().enabled = true;
                }
            }

            // The first device of each id creates its list and switches that slot from dark to
            // light; the slot object names rely on the numeric id matching 1 to 5.
            foreach (DataItem_BundleDevice item in Main.Bundle.Devices)
            {
                if (!devices.ContainsKey((DeviceDevIds)item.DeviceDevId))
                {
                    devices.Add((DeviceDevIds)item.DeviceDevId, new List<DataItem_BundleDevice>());
                    GameObject.Find("device_dark_" + item.DeviceDevId).GetComponent<Renderer>().enabled = false;
                    GameObject.Find("device_light_" + item.DeviceDevId).GetComponent<Renderer>().enabled = true;
                }

                devices[(DeviceDevIds)item.DeviceDevId].Add(item);
            }

            // Slot 5 has no bundle device here; in shared-server mode it is lit for the host-only
            // button drawn in OnGUI.
            if (Main.GamePlayMode == GamePlayModes.Multiplayer_Shared_Server)
            {
                GameObject.Find("device_dark_5").GetComponent<Renderer>().enabled = false;
                GameObject.Find("device_light_5").GetComponent<Renderer>().enabled = true;
            }

            if (Main.GamePlayMode == GamePlayModes.Multiplayer_Shared_Server)
            {
                board += LanguageManager.Get_String(Language_Strings.Menu_Device_BoardAdd);
            }


            #region "HotToPlay"

            // A missing First_Time key turns on the tutorial: the arrow starts fully transparent
            // and fades in during Update.
            if (!PlayerPrefs.HasKey(PlayerPrefs_Keys.First_Time.ToString()))
            {
                Main.Instance.HowTo_Elements_Arraow.SetActive(true);
                arrow_image = Main.Instance.HowTo_Elements_Arraow.GetComponent<Image>();
                arrow_image.rectTransform.position = new UnityEngine.Vector3(250 * Constants.Scale.x, 400 * Constants.Scale.y, 0);
                arrow_image.color = new Color(1f, 1f, 1f, 0f);
                HowToPlay = true;
            }
            else
            {
                HowToPlay = false;
            }

            #endregion
        }

        public override void Update()
        {
            // Once a loading menu exists, this menu stops updating, so only one Menu_Wait is
            // created per selection.
            if (_Menu_Loading != null)
                return;
            #region "How To Play"

            if (HowToPlay)
            {
                // Color.Lerp clamps t to 0..1, so alpha rises linearly over two seconds; for
                // example, one second after construction t is 0.5 and the arrow is half opaque.
                _t_change_color = (Time.time - _start_time) / _fadeIn_duration;
                arrow_image.color = Color.Lerp(new Color(1f, 1f, 1f, 0f), Color.white, _t_change_color);
            }

            #endregion

            if (_SelectedScene != null)
            {
                // Wait_Action_Update runs repeatedly, and this flag keeps Scene_Load from being
                // called on later updates after loading finishes.
                bool isSceneLoadingStarted = false;
                _Menu_Loading = new Menu_Wait();
                _Menu_Loading.Wait_Title = LanguageManager.Get_String(Language_Strings.Load_Title_Load);

                _Menu_Loading.Wait_Action_Start += new EventHandler(delegate(object s1, EventArgs e1)
                {
                    Main.Bundle.Loading_Start();
                });
                _Menu_Loading.Wait_Action_Update += new EventHandler(delegate(object s1, EventArgs e1)
                {
                    if (isSceneLoadingStarted == false && Main.Bundle.Loading_IsFinished() == true)
                    {
                        if (Main.Bundle.Loading_CheckHealthyLoad() == true)
                        {
                            isSceneLoadingStarted = true;
                            Main.Instance.Scene_Load(_SelectedScene);
                        }
                        else
                        {
                            // A failed load goes back to song selection, but Back_Action does
                            // nothing while the tutorial is active.
                            this.Back_Action();
                        }
                    }
                });

                Main.Instance.Load(_Menu_Loading);
            }
        }

        /// <summary>
        /// Converts design coordinates into screen coordinates through Constants.Scale, and maps
        /// each instrument to its scene and label. Both guitars share one scene and differ only by
        /// Type. Any other id returns an object with a null Type and default bounds and scene.
        /// </summary>
        private DeviceDevId_Data DeviceDevId_Data_Get(DeviceDevIds devDev)
        {
            DeviceDevId_Data data = new DeviceDevId_Data { Type = null };
            switch (devDev)
            {
                case (DeviceDevIds.Piano):
                    data.Button_Bound = new Rect(75 * Constants.Scale.x, 740 * Constants.Scale.y, 365 * Constants.Scale.x, 255 * Constants.Scale.y);
                    data.Name = LanguageManager.Get_String(Language_Strings.Menu_Device_Keyboard);
                    data.Name_NotConverted = LanguageManager.Get_String(Language_Strings.Menu_Device_Keyboard, false);
                    data.Scene = Scenes.Device_Piano;
                    break;
                case (DeviceDevIds.Drum):
                    data.Button_Bound = new Rect(755 * Constants.Scale.x, 620 * Constants.Scale.y, 475 * Constants.Scale.x, 360 * Constants.Scale.y);
                    data.Name = LanguageManager.Get_String(Language_Strings.Menu_Device_Drum);
                    data.Name_NotConverted = LanguageManager.Get_String(Language_Strings.Menu_Device_Drum, false);
                    data.Scene = Scenes.Device_Drum;
                    break;
                case (DeviceDevIds.Guitar_Acoustic):
                    data.Button_Bound = new Rect(480 * Constants.Scale.x, 620 * Constants.Scale.y, 170 * Constants.Scale.x, 360 * Constants.Scale.y);
                    data.Name = LanguageManager.Get_String(Language_Strings.Menu_Device_GuitarAcoustic);
                    data.Name_NotConverted = LanguageManager.Get_String(Language_Strings.Menu_Device_GuitarAcoustic, false);
                    data.Type = "Acoustic";
                    data.Scene = Scenes.Device_Guitar_New;
                    break;
                case (DeviceDevIds.Guitar_Electric):
                    data.Button_Bound = new Rect(1300 * Constants.Scale.x, 630 * Constants.Scale.y, 150 * Constants.Scale.x, 340 * Constants.Scale.y);
                    data.Name = LanguageManager.Get_String(Language_Strings.Menu_Device_GuitarElectric);
                    data.Name_NotConverted = LanguageManager.Get_String(Language_Strings.Menu_Device_GuitarElectric, false);
                    data.Type = "Electric";
                    data.Scene = Scenes.Device_Guitar_New;
                    break;
                default:
                    return data;
            }

            return data;
        }
        public override void OnGUI()
        {
            GUISkin skin = Main.Instance.Skin_Menu_1;

            // The font scales with the smaller axis factor; for example, scales 0.5 and 0.75 give
            // CeilToInt(12.5) = 13.
            skin.button.fontSize = Mathf.CeilToInt(25 * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
            foreach (DeviceDevIds devDev in Enum.GetValues(typeof(DeviceDevIds)))
            {
                if (devices.ContainsKey(devDev))
                {
                    DeviceDevId_Data data = DeviceDevId_Data_Get(devDev);
                    // The buttons have no text and sit over the background artwork; only ids
                    // present in the bundle get a button.
                    if (GUI.Button(data.Button_Bound, string.Empty, skin.button))
                    {
                        // During the tutorial, only the piano responds to clicks.
                        if (!HowToPlay || devDev == DeviceDevIds.Piano)//keyboard
                        {

                            // A count other than one here means several devices share this id, so
                            // the name goes into the board and the picker row opens instead of a
                            // scene being selected.
                            if (devices[devDev].Count != 1)
                            {
                                UnityEngine.Debug.Log(data.Name);
                                board = LanguageManager.Get_String(Language_Strings.Menu_Device_BoardSeveraInstrument, true, data.Name_NotConverted);
                                show_repeted_instrument = devDev;
                            }
                            else
                            {
                                board = data.Name;
                                // With a single device, the selection is final; the next Update
                                // starts loading it.
                                _SelectedScene = new PlaySettings { Device_Id = devices[devDev].First().Id, Device_Type = data.Type, Scene_To_Load = data.Scene };
                            }
                        }
                    }
                }
            }

            #region "How To Play"
            if (HowToPlay)
            {
                // The hint text uses the arrow's current color, so it fades in together with the
                // arrow.
                Main.Instance.Skin_HowToPlay.label.normal.textColor = arrow_image.color;
                Main.Instance.Skin_HowToPlay.label.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(40) * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
                GUI.Label(new Rect(0, Screen.height / 3, Screen.width, Screen.height / 2), LanguageManager.Get_String(Language_Strings.HowToPlay_5), Main.Instance.Skin_HowToPlay.label);
            }
            #endregion

            if (Main.GamePlayMode == GamePlayModes.Multiplayer_Shared_Server)
            {
                if (GUI.Button(new Rect(1540 * Constants.Scale.x, 765 * Constants.Scale.y, 210 * Constants.Scale.x, 230 * Constants.Scale.y), string.Empty, skin.button))
                {
                    _SelectedScene = new PlaySettings { Scene_To_Load = Scenes.Device_HostOnly };
                }
            }

            if (show_repeted_instrument != null)
            {
                DeviceDevId_Data data = DeviceDevId_Data_Get(show_repeted_instrument.Value);
                // One settings object serves every button in the row; a click fills in Device_Id
                // and hands the object to _SelectedScene.
                PlaySettings sc_model = new PlaySettings { Device_Type = data.Type, Scene_To_Load = data.Scene };
                int len = devices[show_repeted_instrument.Value].Count;
                // The row's 960-unit width is split evenly and ordered by Id; for example, three
                // devices give 320 units each, starting at x = 485, 805 and 1125 before scaling.
                float len_w = 960 * Constants.Scale.x / len;
                int counter = 0;
                foreach (DataItem_BundleDevice item in devices[show_repeted_instrument.Value].OrderBy(a1 => a1.Id))
                {
                    if (GUI.Button(new Rect(485 * Constants.Scale.x + counter * len_w, 500 * Constants.Scale.y, len_w, 135 * Constants.Scale.y), item.Text, skin.button))
                    {
                        sc_model.Device_Id = item.Id;
                        _SelectedScene = sc_model;
                    }
                    counter++;
                }
            }
            skin.box.fontSize = Mathf.CeilToInt(LanguageManager.Get_FontSize(25) * Mathf.Min(Constants.Scale.x, Constants.Scale.y));
            GUI.Box(new Rect(485 * Constants.Scale.x, 315 * Constants.Scale.y, 960 * Constants.Scale.x, 170 * Constants.Scale.y), board, skin.box);
        }

        public override void OnLeave()
        {
            base.OnLeave();

            // Every slot's dark and light sprites are hidden on leave. Any exception raised during
            // this cleanup is caught and discarded, so leaving the menu does not throw.
            try
            {
                for (int i = 1; i <= 5; i++)
                {
                    GameObject.Find("device_dark_" + i).GetComponent<Renderer>().enabled = false;
                    GameObject.Find("device_light_" + i).GetComponent<Renderer>().enabled = false;
                }

                // The arrow is reset to transparent and deactivated only if this menu activated it
                // in Start.
                if (HowToPlay)
                {
                    arrow_image.color = new Color(1f, 1f, 1f, 0f);
                    Main.Instance.HowTo_Elements_Arraow.SetActive(false);
                }
            }
            catch (Exception) { }
        }

        public override void Back_Action()
        {
            // While the tutorial is active, back navigation is ignored, so the user has to pick
            // the piano.
            if (!HowToPlay)
                Main.Instance.Load(new Menu_SelectSong());
        }

        /// <summary>
        /// Per-instrument layout and load data, built on each request by DeviceDevId_Data_Get; Type
        /// passes on to PlaySettings.Device_Type.
        /// </summary>
        class DeviceDevId_Data
        {
            public string Name { get; set; }
            public string Name_NotConverted { get; set; }
            public Scenes Scene { get; set; }
            public Rect Button_Bound { get; set; }
            public string Type { get; set; }
        }
    }
}
