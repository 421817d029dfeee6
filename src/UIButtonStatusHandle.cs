/*
 * Shows whichever of three views matches the button status and spins the loading view while the
 * status is loading.
 */
using UnityEngine;


public class UIButtonStatusHandle : MonoBehaviour
{
    public UIButtonStatus status;
    public GameObject enableView;
    public GameObject disenableView;
    public GameObject loadingView;
    /// <summary>
    /// Euler degrees per second, applied negated; the default turns the loading view one full turn
    /// per second about the z axis.
    /// </summary>
    public Vector3 loadingRotateSpeed = new Vector3(0, 0, 360);

    public void SetStatus(UIButtonStatus status_)
    {
        status = status_;
        UpdateView();
    }

    public void UpdateView()
    {
        // Unassigned views are skipped, so a button may provide only some of them.
        if (enableView != null)
        {
            enableView.SetActive(status == UIButtonStatus.enable);
        }
        if (disenableView != null)
        {
            disenableView.SetActive(status == UIButtonStatus.disenable);
        }
        if (loadingView != null)
        {
            loadingView.SetActive(status == UIButtonStatus.loading);
        }
    }

    void Awake()
    {
        UpdateView();
    }

    void Update()
    {
        if (status == UIButtonStatus.loading && loadingView != null)
        {
            loadingView.transform.Rotate(-Time.deltaTime * loadingRotateSpeed);
        }
    }
}
