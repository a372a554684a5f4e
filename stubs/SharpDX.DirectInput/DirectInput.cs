// Stand-in for the DirectInput device API, which is not served here: only the members the launcher
// calls. No steering wheel is attached on these machines, so it lists no game controller.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public enum DeviceClass
    {
        All,
        GameControl
    }

    public enum DeviceEnumerationFlags
    {
        AllDevices,
        AttachedOnly
    }

    public enum JoystickOffset
    {
        PointOfViewControllers0
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
    }

    public class DirectInput
    {
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            return new List<DeviceInstance>();
        }
    }

    public struct JoystickUpdate
    {
        public JoystickOffset Offset { get; set; }
        public int Value { get; set; }
    }

    public class JoystickProperties
    {
        public int BufferSize { get; set; }
    }

    public class Joystick
    {
        public JoystickProperties Properties { get; private set; }

        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
            Properties = new JoystickProperties();
        }

        public void Acquire()
        {
        }

        public void Poll()
        {
        }

        public JoystickUpdate[] GetBufferedData()
        {
            return new JoystickUpdate[0];
        }
    }
}
