/*
 * Tracks mouse and touch pointers against one guitar string and exposes the result as PressState
 * and PointerPos. Start fixes a vertical band 40 units above and below the string's position.
 * Update then keeps a history for each pointer, marking it as pressing while it is in the band and
 * right of insideX_S, or when it crosses the whole band between two frames. Each frame ends with a
 * hit while any pointer presses, otherwise with one release if a press has ended. insideX_S must
 * be assigned before any pointer is tracked, since every check calls it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Devices
{
    public class GuitarNew_String : MonoBehaviour
    {
        /// <summary>
        /// Half the height of the band; e.g. a string at y 300 gives a band from 260 to 340.
        /// </summary>
        private const float Y_Edge = 40f;

        public Image String_Image;
        public Animator String_Animator_Vibration;
        /// <summary>
        /// Left limit of the touch area, read on each check so it can change; there is no right
        /// limit.
        /// </summary>
        public Func<float> insideX_S;

        /// <summary>
        /// Set once in Start, so the band does not follow the string if it moves later.
        /// </summary>
        private float insideY_S;
        private float insideY_E;

        public Vector2 PointerPos { get; set; }
        public int PressState { get; set; }

        /// <summary>
        /// Id is the touch fingerId or -1 for the mouse; State is 1 while pressing, -1 when a press
        /// has ended and its release is pending, and 0 otherwise.
        /// </summary>
        private class PointerData
        {
            public Vector2 Position;
            public int Id;
            public Touch Touch;
            public short State;
        }
        /// <summary>
        /// Persists across frames so each pointer's last position is there for the crossing tests.
        /// </summary>
        private Dictionary<int, PointerData> pointersData_History = new Dictionary<int, PointerData>();

        void Start()
        {
            insideY_S = base.gameObject.transform.position.y - Y_Edge;
            insideY_E = base.gameObject.transform.position.y + Y_Edge;
        }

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
            // Pointers gone this frame: a pressing one becomes -1 so its release is reported, and
            // any other is dropped. The query is copied first because the loop changes the
            // dictionary.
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
                // A new pointer is recorded only while still down, and it presses only if it
                // starts inside the band.
                if (!pointersData_History.TryGetValue(pointersData_NewItem.Id, out pointersData_HistoryItem))
                {
                    if ((pointersData_NewItem.Id < 0 && Input.GetMouseButton(0)) || (pointersData_NewItem.Id >= 0 && pointersData_NewItem.Touch.phase != TouchPhase.Canceled && pointersData_NewItem.Touch.phase != TouchPhase.Ended))
                    {
                        pointersData_HistoryItem = pointersData_NewItem;
                        pointersData_History.Add(pointersData_HistoryItem.Id, pointersData_HistoryItem);
                        if (pointersData_HistoryItem.Position.y >= insideY_S && pointersData_HistoryItem.Position.y <= insideY_E && pointersData_HistoryItem.Position.x >= insideX_S())
                        {
                            pointersData_HistoryItem.State = 1;
                        }
                    }
                }
                else
                {
                    if ((pointersData_NewItem.Id < 0 && Input.GetMouseButton(0)) || (pointersData_NewItem.Id >= 0 && pointersData_NewItem.Touch.phase != TouchPhase.Canceled && pointersData_NewItem.Touch.phase != TouchPhase.Ended))
                    {
                        if (pointersData_NewItem.Position.y >= insideY_S && pointersData_NewItem.Position.y <= insideY_E && pointersData_NewItem.Position.x >= insideX_S())
                        {
                            pointersData_HistoryItem.State = 1;
                        }
                        else if (pointersData_HistoryItem.Position.y > insideY_E && pointersData_NewItem.Position.y < insideY_S && pointersData_NewItem.Position.x >= insideX_S())
                        {
                            // A pointer above the band last frame and below it now, right of the
                            // left limit, crossed the string within one frame and counts as
                            // pressing. E.g. y from 360 to 240 with a band of 260 to 340.
                            pointersData_HistoryItem.State = 1;
                        }
                        else if (pointersData_HistoryItem.Position.y < insideY_S && pointersData_NewItem.Position.y > insideY_E && pointersData_NewItem.Position.x >= insideX_S())
                        {
                            // The same crossing, from below the band to above it.
                            pointersData_HistoryItem.State = 1;
                        }
                        else if (pointersData_HistoryItem.State == 1)
                        {
                            // Leaving the band ends a press, so it becomes -1 for a release
                            // report.
                            pointersData_HistoryItem.State = -1;
                        }
                        else
                        {
                            pointersData_HistoryItem.State = 0;
                        }
                        // Updated only after the tests, which compare against last frame's
                        // position.
                        pointersData_HistoryItem.Position = pointersData_NewItem.Position;
                    }
                    else
                    {
                        // Lifted or cancelled: a pressing pointer becomes -1, and any other is
                        // dropped.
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
            // While any pointer presses, pending releases wait, and the first pressing entry the
            // dictionary yields gives the position.
            PointerData pressed = pointersData_History.Values.FirstOrDefault(a => a.State == 1);
            if (pressed != null)
            {
                _Pointer_Hit(pressed.Position);
            }
            else
            {
                // One release is reported at the first ended pointer's position, then every -1
                // entry is removed.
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
        /// The first release after a hit turns PressState from 1 to -1, and any further release
        /// sets it to 0.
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
        }

        private void _Pointer_Hit(Vector2 position)
        {
            PressState = 1;
            PointerPos = position;
        }
    }
}
