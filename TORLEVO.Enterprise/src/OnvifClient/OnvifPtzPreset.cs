/*
 * Pairs a preset name and token with a PTZ position built through OnvifPtzPosition's copying
 * constructors. Adjust yields a shifted copy that no longer carries the original token.
 */
namespace TORLEVO.Enterprise.OnvifClient
{
    public struct OnvifPtzPreset
    {
        public string         Name     { get; set; }
        public string         Token    { get; set; }
        public OnvifPtzPosition Position { get; set; }

        public OnvifPtzPreset(OnvifPtzPreset that) : this()
        {
            Name     = that.Name;
            Token    = that.Token;
            Position = new OnvifPtzPosition(that.Position);
        }

        public OnvifPtzPreset(string name, string token, OnvifPtzSpeed speed) : this()
        {
            Name     = name;
            Token    = token;
            Position = new OnvifPtzPosition(speed);
        }

        public OnvifPtzPreset(string name, string token, OnvifPtzPosition position) : this()
        {
            Name     = name;
            Token    = token;            
            Position = new OnvifPtzPosition(position);
        }

        /// <summary>
        /// The initializer runs after the copy constructor. It overrides the copied token with an
        /// empty string and the copied position with the shifted one, while the name is kept.
        /// </summary>
        public OnvifPtzPreset Adjust(float panOffset, float tiltOffset, float zoomOffset)
        {
            return new OnvifPtzPreset(this)
            {
                Token = string.Empty, 
                Position = Position.Adjust(panOffset, tiltOffset, zoomOffset)
            };
        }
    }
}
