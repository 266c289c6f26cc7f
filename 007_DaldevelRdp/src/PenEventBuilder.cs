/*
 * A reusable fluent builder for pen input. New resets every optional value and sets the base
 * flags. Each With call stores one value and ORs its Has flag into Flags, so Flags shows which
 * optional fields are set.
 */
using System;
using Daldevel.Rdp.Native;

namespace Daldevel.Rdp
{
    public class PenEventBuilder
    {
        public NativeRdp.PenEventType Flags { get; private set; }
        public int DeviceId { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public double? Pressure { get; private set; }
        public uint? Rotation { get; private set; }
        public int? TiltX { get; private set; }
        public int? TiltY { get; private set; }
        
        /// <summary>
        /// Flags are replaced, not merged. For example, New(flags, 1, 100, 200).WithPressure(0.5)
        /// leaves Flags equal to flags plus HasPressure, with Pressure 0.5.
        /// </summary>
        public PenEventBuilder New(NativeRdp.PenEventType flags, int deviceId, int x, int y)
        {
            Flags = flags;
            DeviceId = deviceId;
            X = x;
            Y = y;
            Pressure = null;
            Rotation = null;
            TiltX = null;
            TiltY = null;

            return this;
        }

        /// <summary>
        /// Calling this twice leaves a single flag bit set and keeps the latest value.
        /// </summary>
        public PenEventBuilder WithPressure(double pressure)
        {
            Flags |= NativeRdp.PenEventType.HasPressure;
            Pressure = pressure;
            return this;
        }
        
        public PenEventBuilder WithRotation(uint rotation)
        {
            Flags |= NativeRdp.PenEventType.HasRotation;
            Rotation = rotation;
            return this;
        }
        
        public PenEventBuilder WithTiltX(int tiltx)
        {
            Flags |= NativeRdp.PenEventType.HasTiltx;
            TiltX = tiltx;
            return this;
        }
        
        public PenEventBuilder WithTiltY(int tilty)
        {
            Flags |= NativeRdp.PenEventType.HasTilty;
            TiltY = tilty;
            return this;
        }
    }
}
