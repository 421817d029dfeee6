using UnityEngine;

/// <summary>
/// Moves the board camera along the given points (board units) and ends when the camera stops.
/// </summary>
public class CameraMoveCmd : BaseCommand
{
    private Vector2[] _path;

    public CameraMoveCmd(Vector2[] path)
    {
        _path = path;
    }

    public override void Start()
    {
        base.Start();
        Engine.Instance.round.isCameraMoved = true;
        if (_path == null || _path.Length == 0 || GridCamera.current == null)
        {
            Done();
            return;
        }
        GridCamera.current.LookAtSequence(_path, new bool[_path.Length]);
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        if (!_isDone && !GridCamera.current.isMoving)
        {
            Done();
        }
    }

    public override string ToString()
    {
        return "CameraMoveCmd";
    }
}
