using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using PurrClick.Core;

namespace PurrClick.App;

/// <summary>
/// Sends one test input to a target window with one candidate of InputCompatibilityModes, so the
/// user can see which way of delivering input the target program reacts to.
/// </summary>
internal static class InputCompatibilityTester
{
    /// <summary>
    /// The window messages for MouseButtonIndex 0 (left), 1 (right) and 2 (middle), with the
    /// wParam key state that says the button is down; MouseInputFlags holds SendInput's flags in
    /// the same order.
    /// </summary>
    private static readonly (uint Down, uint Up, nint KeyState)[] MouseMessages =
    [
        (0x0201, 0x0202, 0x0001),
        (0x0204, 0x0205, 0x0002),
        (0x0207, 0x0208, 0x0010)
    ];
    private static readonly (uint Down, uint Up)[] MouseInputFlags =
    [
        (0x0002, 0x0004),
        (0x0008, 0x0010),
        (0x0020, 0x0040)
    ];
    private const uint KeyDownMessage = 0x0100;
    private const uint KeyUpMessage = 0x0101;
    private const uint InputMouse = 0;
    private const uint InputKeyboard = 1;
    private const uint KeyEventExtendedKey = 0x0001;
    private const uint KeyEventKeyUp = 0x0002;
    private const uint KeyEventScanCode = 0x0008;

    /// <summary>
    /// The step gives the input: a mouse step clicks its button at its point of the client area,
    /// a keyboard step presses its key once.
    /// </summary>
    public static void Deliver(nint handle, string candidate, SavedAutomationStep step)
    {
        GetClientRect(handle, out var client);
        var point = new Point
        {
            X = (int)(client.Right * step.XRatio),
            Y = (int)(client.Bottom * step.YRatio)
        };
        var isKey = step.InputTypeIndex == 1;
        var virtualKey = isKey ? (ushort)KeyInterop.VirtualKeyFromKey(Enum.Parse<Key>(step.KeyboardKey, true)) : (ushort)0;
        var scanCode = (ushort)MapVirtualKey(virtualKey, 0);

        if (candidate is InputCompatibilityModes.PostMessage or InputCompatibilityModes.SendMessage)
        {
            // Key messages carry the repeat count and scan code; the up message also sets the
            // previous-state and transition bits, as a real key release does.
            var mouse = MouseMessages[step.MouseButtonIndex];
            var (down, up, downWParam, lParam) = isKey
                ? (KeyDownMessage, KeyUpMessage, virtualKey, 1 | (scanCode << 16))
                : (mouse.Down, mouse.Up, mouse.KeyState, (point.Y << 16) | (point.X & 0xFFFF));
            var upWParam = isKey ? downWParam : 0;
            var upLParam = isKey ? lParam | unchecked((nint)0xC0000000) : lParam;
            if (candidate == InputCompatibilityModes.SendMessage)
            {
                SendMessage(handle, down, downWParam, lParam);
                SendMessage(handle, up, upWParam, upLParam);
            }
            else if (!PostMessage(handle, down, downWParam, lParam) || !PostMessage(handle, up, upWParam, upLParam))
            {
                throw new Win32Exception();
            }

            return;
        }

        // SendInput goes to whichever window is in front, so the target is brought there first.
        SetForegroundWindow(handle);
        Input[] inputs;
        if (isKey)
        {
            var byScanCode = candidate == InputCompatibilityModes.SendInputScanCode;
            // The arrow keys share their scan codes with the keypad and need the extended flag.
            var flags = (byScanCode ? KeyEventScanCode : 0) | (virtualKey is >= 0x25 and <= 0x28 ? KeyEventExtendedKey : 0);
            var key = new KeyboardInput
            {
                VirtualKey = byScanCode ? (ushort)0 : virtualKey,
                ScanCode = byScanCode ? scanCode : (ushort)0,
                Flags = flags
            };
            inputs =
            [
                new Input { Type = InputKeyboard, Data = new InputData { Keyboard = key } },
                new Input { Type = InputKeyboard, Data = new InputData { Keyboard = key with { Flags = flags | KeyEventKeyUp } } }
            ];
        }
        else
        {
            ClientToScreen(handle, ref point);
            SetCursorPos(point.X, point.Y);
            var (down, up) = MouseInputFlags[step.MouseButtonIndex];
            inputs =
            [
                new Input { Type = InputMouse, Data = new InputData { Mouse = new MouseInput { Flags = down } } },
                new Input { Type = InputMouse, Data = new InputData { Mouse = new MouseInput { Flags = up } } }
            ];
        }

        if (SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<Input>()) != inputs.Length)
        {
            throw new Win32Exception();
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Point
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct Input
    {
        public uint Type;
        public InputData Data;
    }

    [StructLayout(LayoutKind.Explicit)]
    private struct InputData
    {
        [FieldOffset(0)] public MouseInput Mouse;
        [FieldOffset(0)] public KeyboardInput Keyboard;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MouseInput
    {
        public int X;
        public int Y;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public nint ExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct KeyboardInput
    {
        public ushort VirtualKey;
        public ushort ScanCode;
        public uint Flags;
        public uint Time;
        public nint ExtraInfo;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool PostMessage(nint handle, uint message, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    private static extern nint SendMessage(nint handle, uint message, nint wParam, nint lParam);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint count, Input[] inputs, int size);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint handle);

    [DllImport("user32.dll")]
    private static extern bool SetCursorPos(int x, int y);

    [DllImport("user32.dll")]
    private static extern bool GetClientRect(nint handle, out Rect rect);

    [DllImport("user32.dll")]
    private static extern bool ClientToScreen(nint handle, ref Point point);

    [DllImport("user32.dll")]
    private static extern uint MapVirtualKey(uint code, uint mapType);
}
