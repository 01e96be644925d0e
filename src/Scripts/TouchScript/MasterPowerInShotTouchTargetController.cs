/*
 * Relays TouchScript gestures on this object to a MasterPower. Activate enables the collider,
 * subscribes to tap, press, release, flick and pan state changes, and sets the target. Deactivate
 * reverses this. The collider's enabled flag also guards the subscriptions, so repeated Activate
 * calls only retarget. Tap, press, release and flick are forwarded when recognized, and pan is
 * forwarded on each change. The object needs a collider and all five gesture components.
 */
using TouchScript.Events;
using TouchScript.Gestures;
using UnityEngine;

public class MasterPowerInShotTouchTargetController : MonoBehaviour
{
    private Collider _collider;
    private TapGesture _tapGesture;
    private PressGesture _pressGesture;
    private ReleaseGesture _releaseGesture;
    private FlickGesture _flickGesture;
    private PanGesture _panGesture;
    private MasterPower _targetMasterPower;

    void Awake()
    {
        _collider = collider;
        _tapGesture = GetComponent<TapGesture>();
        _pressGesture = GetComponent<PressGesture>();
        _releaseGesture = GetComponent<ReleaseGesture>();
        _flickGesture = GetComponent<FlickGesture>();
        _panGesture = GetComponent<PanGesture>();

        // Starts inactive, so no gesture reaches a power until Activate supplies one.
        Deactivate();
    }

    public void Activate(MasterPower targetMasterPower)
    {
        // Subscribes only on the disabled-to-enabled transition, which prevents duplicate
        // handlers.
        if (!_collider.enabled)
        {
            _collider.enabled = true;
            _tapGesture.StateChanged += onTapGesture;
            _pressGesture.StateChanged += onPressGesture;
            _releaseGesture.StateChanged += onReleaseGesture;
            _flickGesture.StateChanged += onFlickGesture;
            _panGesture.StateChanged += onPanGesture;
        }
        _targetMasterPower = targetMasterPower;
    }

    public void Deactivate()
    {
        if (_collider.enabled)
        {
            _collider.enabled = false;
            _tapGesture.StateChanged -= onTapGesture;
            _pressGesture.StateChanged -= onPressGesture;
            _releaseGesture.StateChanged -= onReleaseGesture;
            _flickGesture.StateChanged -= onFlickGesture;
            _panGesture.StateChanged -= onPanGesture;
            // The target is cleared only when the controller was enabled.
            _targetMasterPower = null;
        }
    }

    private void onTapGesture(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Recognized)
        {
            TapGesture gesture = (TapGesture) sender;
            _targetMasterPower.OnTapGesture(gesture);
        }
    }

    private void onPressGesture(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Recognized)
        {
            PressGesture gesture = (PressGesture) sender;
            _targetMasterPower.OnPressGesture(gesture);
        }
    }

    private void onReleaseGesture(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Recognized)
        {
            ReleaseGesture gesture = (ReleaseGesture)sender;
            _targetMasterPower.OnReleaseGesture(gesture);
        }
    }

    private void onFlickGesture(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State == Gesture.GestureState.Recognized)
        {
            FlickGesture gesture = (FlickGesture)sender;
            _targetMasterPower.OnFlickGesture(gesture);
        }
    }

    private void onPanGesture(object sender, GestureStateChangeEventArgs args)
    {
        // Pan uses Changed rather than Recognized, so each movement update is forwarded.
        if (args.State == Gesture.GestureState.Changed)
        {
            PanGesture gesture = (PanGesture)sender;
            _targetMasterPower.OnPanGesture(gesture);
        }
    }
}
