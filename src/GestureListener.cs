using UnityEngine;
using BELTENIX;

/// <summary>
/// Interprets input and translates it to abstract input
/// </summary>
public class GestureListener : MonoBehaviour, IPausable
{
    /// <summary>
    /// Every touch phase is forwarded here. It must be assigned, since calls on it are not
    /// null-checked.
    /// </summary>
    public GestureHandler GestureHandler;

    public PauseFlags PauseFlags
    {
        get
        {
            return PauseFlags.Input;
        }
    }

    private void Awake()
    {
        PauseStack.Instance.AddPausable(this);
    }

    private void OnDestroy()
    {
        PauseStack.Instance.RemovePausable(this);
    }

    /// <summary>
    /// Subscribing in OnEnable ties the listener to pausing: OnPause disables the component, which
    /// unsubscribes it. With no TouchController yet, one is created that outlives scene loads.
    /// </summary>
    private void OnEnable()
    {
        if (TouchController.Instance == null)
            DontDestroyOnLoad(new GameObject("TouchController").AddComponent<TouchController>().gameObject);

        TouchController controller = TouchController.Instance;

        controller.OnTouchBegan += OnTouchBegan;
        controller.OnTouchMoved += OnTouchMoved;
        controller.OnTouchEnded += OnTouchEnded;
    }

    private void OnDisable()
    {
        TouchController controller = TouchController.Instance;

        // The controller may already be destroyed during scene teardown, when Instance is null.
        if (controller != null)
        {
            controller.OnTouchBegan -= OnTouchBegan;
            controller.OnTouchMoved -= OnTouchMoved;
            controller.OnTouchEnded -= OnTouchEnded;
        }
    }

    private void OnTouchBegan(TouchInfo touchInfo)
    {
        GestureHandler.OnTouchBegan(touchInfo);
    }

    private void OnTouchMoved(TouchInfo touchInfo)
    {
        GestureHandler.OnTouchMoved(touchInfo);
    }

    private void OnTouchEnded(TouchInfo touchInfo)
    {
        GestureHandler.OnTouchEnded(touchInfo);
    }

    public void OnPause()
    {
        enabled = false;
    }

    public void OnResume()
    {
        enabled = true;
    }
}
