/*
 * Each frame, Update maps the mouse into this object's local space and runs a small state machine.
 * A press inside the box starts a touch, and a release while touching ends it wherever the pointer
 * is. In between, a change of point reports a move, and holding still past longPressTime reports
 * one long press per touch. RegisterEventHandler replaces all four callbacks at once, and Call
 * skips null ones.
 */
using System;
using UnityEngine;

namespace QuabeRex
{
    /// <summary>
    /// Turns mouse presses on its 2D box into touch events for the board: began, moved, ended, and a
    /// long press after holding still. Points are in the box object's local space.
    /// </summary>
    public class TouchSimulator : MonoBehaviour
    {
        public float longPressTime = 0.5f;

        private Action<Vector2> _onBegan, _onMoved, _onEnded, _onLongPressed;
        private bool _touching, _longPressed;
        private float _downTime;
        private Vector2 _last;

        public void RegisterEventHandler(Action<Vector2> onBegan, Action<Vector2> onMoved, Action<Vector2> onEnded, Action<Vector2> onLongPressed)
        {
            _onBegan = onBegan;
            _onMoved = onMoved;
            _onEnded = onEnded;
            _onLongPressed = onLongPressed;
        }

        void Update()
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                // Without a main camera no input is read, and a touch in progress stays open.
                return;
            }
            Vector3 world = cam.ScreenToWorldPoint(Input.mousePosition);
            Vector3 local = transform.InverseTransformPoint(world);
            Vector2 point = new Vector2(local.x, local.y);
            // A press outside the box starts nothing, and the later branches all need _touching,
            // so no callback fires until a touch begins inside.
            if (Input.GetMouseButtonDown(0) && Contains(point))
            {
                _touching = true;
                _longPressed = false;
                _downTime = Time.time;
                _last = point;
                Call(_onBegan, point);
            }
            else if (_touching && Input.GetMouseButtonUp(0))
            {
                _touching = false;
                Call(_onEnded, point);
            }
            else if (_touching)
            {
                // Moves do not reset _downTime. After a drag longer than longPressTime, the first
                // frame the point holds still fires the long press.
                if (point != _last)
                {
                    _last = point;
                    Call(_onMoved, point);
                }
                else if (!_longPressed && Time.time - _downTime >= longPressTime)
                {
                    _longPressed = true;
                    Call(_onLongPressed, point);
                }
            }
        }

        private bool Contains(Vector2 point)
        {
            // Without a BoxCollider2D every point counts as inside. Example: size (2, 1) and
            // offset (0, 0) put (0.9, 0.4) inside and (1.1, 0) outside; points on the edge count
            // as inside.
            BoxCollider2D box = GetComponent<BoxCollider2D>();
            if (box == null)
            {
                return true;
            }
            Vector2 d = point - box.offset;
            return Mathf.Abs(d.x) <= box.size.x / 2 && Mathf.Abs(d.y) <= box.size.y / 2;
        }

        private static void Call(Action<Vector2> handler, Vector2 point)
        {
            if (handler != null)
            {
                handler(point);
            }
        }
    }
}
