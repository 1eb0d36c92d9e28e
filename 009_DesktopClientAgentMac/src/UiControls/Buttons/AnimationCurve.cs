/*
 * Names the timing curves: Linear, or easing in and out.
 */
using System.Runtime.Versioning;
using AppKit;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Agent.Mac.Extensions;

namespace DesktopClient.Agent.Mac.UiControls.Buttons;

public enum AnimationCurve
{
    Linear,
    EaseInEaseOut
}
