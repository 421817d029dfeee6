using UnityEngine;

/// <summary>
/// Install attribution. This platform has no attribution service, so nothing is reported.
/// </summary>
public class AppsFlyerHelper : MonoBehaviour
{
}
