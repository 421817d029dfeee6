/*
 * Keeps a static per-level counter. Once Init has hooked OnLevelStart, the counter is reset to
 * zero at each level start; repeated Init calls register the handler only once.
 */
using QuabeRex;


public class AddFiveStepHelper
{
    private static bool _inited = false;
    private static int _curLevelShownCount = 0;
    public static int CurLevelShownCount
    {
        get{ return _curLevelShownCount; }
        set{ _curLevelShownCount = value; }
    }
    public static void Init()
    {        
        if (_inited == false)
        {
            _inited = true;
            EventManager.RegisterEvent(TTEvent.OnLevelStart.ToString(), OnLevelStart);
        }
    }
    static void OnLevelStart()
    {
        _curLevelShownCount = 0;
    }
}
