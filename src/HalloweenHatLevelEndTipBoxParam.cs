/*
 * Carries one System.Type value, which the constructor stores in the public backType field.
 */
using UnityEngine;

public class HalloweenHatLevelEndTipBoxParam
{
    public System.Type backType;
    public HalloweenHatLevelEndTipBoxParam(System.Type backType_)
    {
        backType = backType_;
    }
}
