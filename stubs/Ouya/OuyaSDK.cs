// Stand-in for the OUYA pad SDK, for a machine that is not an OUYA: IsOUYA is false, the joysticks are the pads the
// start program plugs in (their sticks and buttons are Unity's input axes and buttons), and the listeners are registered
// but never called.
using System.Collections.Generic;

public static class OuyaSDK
{
    public enum KeyEnum
    {
        AXIS_LSTICK_X = 0, AXIS_LSTICK_Y = 1, AXIS_RSTICK_X = 11, AXIS_RSTICK_Y = 14,
        BUTTON_A = 96, BUTTON_X, BUTTON_Y, BUTTON_O, BUTTON_L1, BUTTON_R1, BUTTON_L2, BUTTON_R2, BUTTON_L3, BUTTON_R3,
        DPAD_UP, DPAD_DOWN, DPAD_LEFT, DPAD_RIGHT
    }

    public enum OuyaPlayer { None = 0, player1, player2, player3, player4, player5, player6, player7, player8 }

    public interface IMenuButtonUpListener { void OuyaMenuButtonUp(); }
    public interface IMenuAppearingListener { void OuyaMenuAppearing(); }
    public interface IPauseListener { void OuyaOnPause(); }
    public interface IResumeListener { void OuyaOnResume(); }

    static readonly List<object> listeners = new List<object>();

    public static string[] Joysticks = new string[0];
    public static readonly List<string> pads = new List<string>();

    static OuyaSDK() { UnityEngine.Engine.ResetHooks += pads.Clear; }

    public static bool IsOUYA() { return false; }
    public static void UpdateJoysticks() { Joysticks = pads.ToArray(); }
    public static IOuyaController GetSupportedController(OuyaPlayer player) { return null; }

    public static void registerMenuButtonUpListener(IMenuButtonUpListener l) { listeners.Add(l); }
    public static void unregisterMenuButtonUpListener(IMenuButtonUpListener l) { listeners.Remove(l); }
    public static void registerMenuAppearingListener(IMenuAppearingListener l) { listeners.Add(l); }
    public static void unregisterMenuAppearingListener(IMenuAppearingListener l) { listeners.Remove(l); }
    public static void registerPauseListener(IPauseListener l) { listeners.Add(l); }
    public static void unregisterPauseListener(IPauseListener l) { listeners.Remove(l); }
    public static void registerResumeListener(IResumeListener l) { listeners.Add(l); }
    public static void unregisterResumeListener(IResumeListener l) { listeners.Remove(l); }
}

public interface IOuyaController { }

public class XBox360Controller : IOuyaController { }

public static class OuyaExampleCommon
{
    public static OuyaSDK.OuyaPlayer Player;
    /// <summary>
    /// GetButton and GetAxis here ignore the key and the player and always give false and 0. The
    /// OUYA example helper reads the pad's state instead.
    /// </summary>
    public static bool GetButton(OuyaSDK.KeyEnum key, OuyaSDK.OuyaPlayer player) { return false; }
    public static bool GetButton(int button, OuyaSDK.OuyaPlayer player) { return false; }
    public static float GetAxis(OuyaSDK.KeyEnum key, OuyaSDK.OuyaPlayer player) { return 0f; }
}
