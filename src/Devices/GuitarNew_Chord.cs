/*
 * Tracks mouse and touch pointers over a chord button's screen region and fades its label text.
 * Each frame Update collects the pointers and keeps a history for each one, whose State is 1 while
 * pressing, -1 when a press has just ended and 0 otherwise. It then reports either a hit or a
 * release through PressState and PointerPos, and tints UI_Body to match. SetText and ResetText
 * capture the label's starting color on first use, so its alpha is the base that every later fade
 * scales. The label code and the pointer code share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Devices
{
    public class GuitarNew_Chord : MonoBehaviour
    {
        private const float X_Edge = 135f;

        /// <summary>
        /// text_Prev is the label last shown; intensity_Prev is the last fade intensity applied,
        /// with -1 meaning none yet for the current text.
        /// </summary>
        private string text_Prev = string.Empty;
        private float intensity_Prev = -1;

        /// <summary>
        /// Null until the first SetText or ResetText call; after that it holds the label's color at
        /// that moment, whose alpha every fade multiplies.
        /// </summary>
        private Color? ui_Text_color_Original;

        public Text UI_Text;
        public Image UI_Body;

        /// <summary>
        /// The region's left edge and top come from UI_TopLeft and its right edge from
        /// UI_BottomRight; it has no lower edge.
        /// </summary>
        public RectTransform UI_TopLeft;
        public RectTransform UI_BottomRight;

        /// <summary>
        /// True while a fade for the current text is under way; SetText stops recoloring once this
        /// turns false.
        /// </summary>
        private bool text_Intensity_Change = false;

        /// <summary>
        /// Keeps the body's current RGB and replaces only the alpha.
        /// </summary>
        public Color UI_Body_Color(float alpha)
        {
            return new Color(UI_Body.color.r, UI_Body.color.g, UI_Body.color.b, alpha);
        }

        /// <summary>
        /// Fades a new label in over successive calls: a changed text starts a fade, and each call
        /// sets alpha to intensity times the original alpha. The fade ends at intensity exactly 1,
        /// after which calls with the same text leave the color alone. E.g. "Am" with 0.2, 0.5,
        /// then 0.3: the 0.3 is below 0.5, so it becomes 1, the label shows at full alpha and the
        /// fade ends.
        /// </summary>
        public void SetText(string text, float intensity)
        {
            if (ui_Text_color_Original == null)
            {
                ui_Text_color_Original = UI_Text.color;
            }

            // text_Prev is only updated at the end, so this check and the one below both see the
            // change.
            if (text != text_Prev)
            {
                text_Intensity_Change = true;
                intensity_Prev = -1;
            }

            if (text_Intensity_Change == true)
            {
                // A drop in intensity snaps the label to full strength rather than dimming it
                // again.
                if (intensity < intensity_Prev)
                {
                    intensity = 1;
                }
                intensity_Prev = intensity;
                UI_Text.color = new Color(ui_Text_color_Original.Value.r, ui_Text_color_Original.Value.g, ui_Text_color_Original.Value.b, (intensity * ui_Text_color_Original.Value.a));
                // Only an exact 1 ends the fade; values just under 1 keep it going.
                if (intensity == 1)
                {
                    text_Intensity_Change = false;
                }
            }
            if (text != text_Prev)
            {
                UI_Text.text = text;
                text_Prev = text;
            }
        }

        /// <summary>
        /// Shows the text at the given intensity at once and cancels any fade, so a later SetText
        /// with the same text leaves the color unchanged.
        /// </summary>
        public void ResetText(string text, float intensity)
        {
            if (ui_Text_color_Original == null)
            {
                ui_Text_color_Original = UI_Text.color;
            }

            UI_Text.text = text;
            text_Prev = text;
            UI_Text.color = new Color(ui_Text_color_Original.Value.r, ui_Text_color_Original.Value.g, ui_Text_color_Original.Value.b, (intensity * ui_Text_color_Original.Value.a));
            intensity_Prev = intensity;
            text_Intensity_Change = false;
        }

        public Vector2 PointerPos { get; set; }
        public int PressState { get; set; }

        /// <summary>
        /// Id is the touch fingerId or -1 for the mouse, and Touch is filled only for touches.
        /// </summary>
        private class PointerData
        {
            public Vector2 Position;
            public int Id;
            public Touch Touch;
            public short State;
        }
        /// <summary>
        /// Pointers seen in earlier frames, keyed by Id; entries persist between Update calls so
        /// the swipe tests can compare with the previous position.
        /// </summary>
        private Dictionary<int, PointerData> pointersData_History = new Dictionary<int, PointerData>();

        /// <summary>
        /// These edges are read on every check, so the region follows the markers if they move.
        /// </summary>
        private float insideY_E()
        {
            return UI_TopLeft.position.y;
        }
        private float insideX_S()
        {
            return UI_TopLeft.position.x;
        }
        private float insideX_E()
        {
            return UI_BottomRight.position.x;
        }

        /// <summary>
        /// Runs once per frame and ends with at most one report: a hit while any pointer is
        /// pressing, otherwise a release when some press has ended.
        /// </summary>
        void Update()
        {
            List<PointerData> posToCheck = new List<PointerData>();
            for (int ti = 0; ti < Input.touchCount; ti++)
            {
                posToCheck.Add(new PointerData()
                {
                    Id = Input.touches[ti].fingerId,
                    Position = Input.touches[ti].position,
                    Touch = Input.touches[ti]
                });
            }
            // A mouse, on a device without touches, is the pointer -1 while its button is held.
            if (Input.touchCount == 0 && Input.GetMouseButton(0))
            {
                posToCheck.Add(new PointerData() { Id = -1, Position = Input.mousePosition });
            }
            // Pointers absent this frame: a pressing one becomes -1 so its release is still
            // reported, and any other, including one already at -1, is dropped. ToList copies the
            // matches so entries can be removed inside the loop.
            foreach (KeyValuePair<int, PointerData> pointersData_HistoryItem in (from a in pointersData_History where !posToCheck.Select(b => b.Id).Contains(a.Key) select a).ToList())
            {
                if (pointersData_HistoryItem.Value.State == 1)
                {
                    pointersData_HistoryItem.Value.State = -1;
                }
                else
                {
                    pointersData_History.Remove(pointersData_HistoryItem.Value.Id);
                }
            }
            foreach (PointerData pointersData_NewItem in posToCheck)
            {
                PointerData pointersData_HistoryItem;
                // A pointer not yet in history is recorded only while still down. It counts as
                // pressing only if it starts inside the region; otherwise it is kept with State 0.
                if (!pointersData_History.TryGetValue(pointersData_NewItem.Id, out pointersData_HistoryItem))
                {
                    if ((pointersData_NewItem.Id < 0 && Input.GetMouseButton(0)) || (pointersData_NewItem.Id >= 0 && pointersData_NewItem.Touch.phase != TouchPhase.Canceled && pointersData_NewItem.Touch.phase != TouchPhase.Ended))
                    {
                        pointersData_HistoryItem = pointersData_NewItem;
                        pointersData_History.Add(pointersData_HistoryItem.Id, pointersData_HistoryItem);
                        if (pointersData_HistoryItem.Position.x >= insideX_S() && pointersData_HistoryItem.Position.x <= insideX_E() && pointersData_HistoryItem.Position.y <= insideY_E())
                        {
                            pointersData_HistoryItem.State = 1;
                        }
                    }
                }
                else
                {
                    if ((pointersData_NewItem.Id < 0 && Input.GetMouseButton(0)) || (pointersData_NewItem.Id >= 0 && pointersData_NewItem.Touch.phase != TouchPhase.Canceled && pointersData_NewItem.Touch.phase != TouchPhase.Ended))
                    {
                        // Inside means left edge <= x <= right edge, with y at or below the top.
                        if (pointersData_NewItem.Position.x >= insideX_S() && pointersData_NewItem.Position.x <= insideX_E() && pointersData_NewItem.Position.y <= insideY_E())
                        {
                            pointersData_HistoryItem.State = 1;
                        }
                        else if (pointersData_HistoryItem.Position.x > insideX_E() && pointersData_NewItem.Position.x < insideX_S() && pointersData_NewItem.Position.y <= insideY_E())
                        {
                            // A move from right of the region last frame to left of it now, below
                            // the top, counts as a press even though no sampled point lay inside.
                            // E.g. with edges at 100 and 200, x going from 250 to 50 in one frame
                            // gives State 1.
                            pointersData_HistoryItem.State = 1;
                        }
                        else if (pointersData_HistoryItem.Position.x < insideX_S() && pointersData_NewItem.Position.x > insideX_E() && pointersData_NewItem.Position.y <= insideY_E())
                        {
                            // The same swipe rule, for a move from left to right.
                            pointersData_HistoryItem.State = 1;
                        }
                        else if (pointersData_HistoryItem.State == 1)
                        {
                            // Leaving the region ends the press, so 1 becomes -1 and its release
                            // is reported.
                            pointersData_HistoryItem.State = -1;
                        }
                        else
                        {
                            pointersData_HistoryItem.State = 0;
                        }
                        // Stored after the tests, because the swipe checks need last frame's
                        // position.
                        pointersData_HistoryItem.Position = pointersData_NewItem.Position;
                    }
                    else
                    {
                        // A touch that ended or was cancelled: a pressing one becomes -1,
                        // otherwise it is dropped.
                        if (pointersData_HistoryItem.State == 1)
                        {
                            pointersData_HistoryItem.State = -1;
                        }
                        else
                        {
                            pointersData_History.Remove(pointersData_HistoryItem.Id);
                        }
                    }
                }
            }
            // Pressing wins: while any pointer has State 1, releases stay pending, and the first
            // pressing entry the dictionary yields gives the position.
            PointerData pressed = pointersData_History.Values.FirstOrDefault(a => a.State == 1);
            if (pressed != null)
            {
                _Pointer_Hit(pressed.Position);
            }
            else
            {
                // With no press left, one release is reported at the first ended pointer's
                // position, and every -1 entry is then removed so it is reported only once.
                List<PointerData> removed = (from a in pointersData_History.Values where a.State == -1 select a).ToList();
                if (removed.Count > 0)
                {
                    _Pointer_RemovedHit(removed[0].Position);
                    foreach (PointerData pointerData in removed)
                    {
                        pointersData_History.Remove(pointerData.Id);
                    }
                }
            }
        }

        /// <summary>
        /// The first release after a hit turns PressState from 1 to -1, and a further release with
        /// no hit between sets it to 0. The body alpha drops to one third.
        /// </summary>
        private void _Pointer_RemovedHit(Vector2 position)
        {
            if (PressState == 1)
            {
                PressState = -1;
            }
            else
            {
                PressState = 0;
            }
            PointerPos = position;
            UI_Body.color = UI_Body_Color(0.33333334f);
        }

        /// <summary>
        /// Called on every frame that a pointer presses; it brightens the body to two thirds alpha.
        /// </summary>
        private void _Pointer_Hit(Vector2 position)
        {
            PressState = 1;
            PointerPos = position;
            UI_Body.color = UI_Body_Color(0.6666667f);
        }
    }
}
