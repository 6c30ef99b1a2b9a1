/*
 * Holds a pan, tilt and zoom position with the coordinate space for pan and tilt and for zoom. It
 * can be built from a speed, another position or a preset, always by copying fields one for one.
 * Adjust returns a shifted copy and leaves the original unchanged.
 */
namespace TORLEVO.Enterprise.OnvifClient
{
    public struct OnvifPtzPosition
    {
        public float  PanPosition  { get; set; }
        public float  TiltPosition { get; set; }
        public string PanTiltSpace { get; set; }
        public float  ZoomPosition { get; set; }
        public string ZoomSpace    { get; set; }

        /// <summary>
        /// Copies the speed's values into the position fields as they are, with no scaling, and
        /// keeps both space strings.
        /// </summary>
        public OnvifPtzPosition(OnvifPtzSpeed speed) : this()
        {
            PanPosition  = speed.PanSpeed;
            TiltPosition = speed.TiltSpeed;
            PanTiltSpace = speed.PanTiltSpace;
            ZoomPosition = speed.ZoomSpeed;
            ZoomSpace    = speed.ZoomSpace;
        }

        public OnvifPtzPosition(OnvifPtzPosition position) : this()
        {
            PanPosition  = position.PanPosition;
            TiltPosition = position.TiltPosition;
            PanTiltSpace = position.PanTiltSpace;
            ZoomPosition = position.ZoomPosition;
            ZoomSpace    = position.ZoomSpace;
        }

        public OnvifPtzPosition(OnvifPtzPreset preset) : this(preset.Position)
        {
        }

        /// <summary>
        /// Adds the offsets to a copy; the space strings are kept. Example: pan 0.5 with panOffset
        /// -0.2 gives 0.3.
        /// </summary>
        public OnvifPtzPosition Adjust(float panOffset, float tiltOffset, float zoomOffset)
        {
            var result = new OnvifPtzPosition(this);

            result.PanPosition  += panOffset;
            result.TiltPosition += tiltOffset;
            result.ZoomPosition += zoomOffset;

            return result;
        }
    }
}
