/*
 * Orients a teleporter cell's portal: assigning model at once applies a rotation and a position
 * shift derived from the cell's direction and from whether the cell is a teleporter entry or exit.
 */
using UnityEngine;
using Spine.Unity;
using QuabeRex.Actions;

public class PortalView : MonoBehaviour
{
    private CellModel _model;
    public PortalView()
    {
    }

    public CellModel model
    {
        get { return _model; }
        set { _model = value; OnDirectionChange(); }
    }

    private void OnDirectionChange()
    {
        Vector2 direction = _model.direction;

        float x = 0;
        float offset = 0;
        float y = 0;

        float z = 0;
        // Entry and exit take opposite rotations for the same direction: an entry facing down gets
        // 0 degrees while an exit facing down gets 180, and a cell that is neither keeps z at 0.
        if (_model.isInTeleporter && direction == Vector2.down)
        {
            y = -offset;
            z = 0;
        }
        else if (_model.isInTeleporter && direction == Vector2.up)
        {
            y = offset;
            z = 180;
        }

        if (_model.isOutTeleporter && direction == Vector2.down)
        {
            y = offset;
            z = 180;
        }
        else if (_model.isOutTeleporter && direction == Vector2.up)
        {
            y = -offset;
            z = 0;
        }

        if (_model.isInTeleporter && direction == Vector2.left)
        {
            x = -offset;
            z = 90;
        }
        else if (_model.isInTeleporter && direction == Vector2.right)
        {
            x = offset;
            z = 270;
        }

        if (_model.isOutTeleporter && direction == Vector2.left)
        {
            x = offset;
            z = 270;
        }
        else if (_model.isOutTeleporter && direction == Vector2.right)
        {
            x = -offset;
            z = 90;
        }

        // The shift is added to the current local position, so each model assignment builds on
        // earlier ones.
        transform.localPosition = new Vector3(transform.localPosition.x + x, transform.localPosition.y + y, transform.localPosition.z);
        transform.localEulerAngles = new Vector3(0, 0, z);
    }
}
