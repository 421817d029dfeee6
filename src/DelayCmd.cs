/*
 * Does no work: Start sets the done flag directly, so the command ends without calling Done.
 */
using UnityEngine;

public class DelayCmd : BaseCommand {

    public DelayCmd() {
    }

    public override ElementColor GetColor(int idx) {
        return ElementColor.None;
    }

    public override int GetElimCount() {
        return 0;
    }

    public override void Start() {
        _isDone = true;
    }
}
