/*
 * Holds pan, tilt and zoom speeds with their coordinate spaces. It can be built by copying another
 * speed, a position (position values taken as speeds) or a preset's position.
 */
namespace TORLEVO.Enterprise.OnvifClient
{
    public struct OnvifPtzSpeed
    {
        public float  PanSpeed     { get; set; }
        public float  TiltSpeed    { get; set; }
        public string PanTiltSpace { get; set; }
        public float  ZoomSpeed    { get; set; }
        public string ZoomSpace    { get; set; }

        public OnvifPtzSpeed(OnvifPtzSpeed speed) : this()
        {
            PanSpeed     = speed.PanSpeed;
            TiltSpeed    = speed.TiltSpeed;
            PanTiltSpace = speed.PanTiltSpace;
            ZoomSpeed    = speed.ZoomSpeed;
            ZoomSpace    = speed.ZoomSpace;
        }

        /// <summary>
        /// Takes each position value as the matching speed with no conversion, so pan position 0.5
        /// becomes pan speed 0.5.
        /// </summary>
        public OnvifPtzSpeed(OnvifPtzPosition position) : this()
        {
            PanSpeed     = position.PanPosition;
            TiltSpeed    = position.TiltPosition;
            PanTiltSpace = position.PanTiltSpace;
            ZoomSpeed    = position.ZoomPosition;
            ZoomSpace    = position.ZoomSpace;
        }

        public OnvifPtzSpeed(OnvifPtzPreset preset) : this(preset.Position)
        {
        }
    }
}
