/*
 * Holds the name and token of a media profile together with the name and token of each
 * configuration attached to it. Name and Token can be set only inside this assembly.
 */
namespace TORLEVO.Enterprise.OnvifClient
{
    public struct OnvifMediaProfileTokens
    {
        private string ds;
        private string dt;

        public string Name   { get { return ds; } internal set { ds = value; } }
        public string Token  { get { return dt; } internal set { dt = value; } }

        /// <summary>
        /// Three shapes of name and token pair. Two of them add a third token (SourceToken,
        /// NodeToken); the fields below pick the shape for each configuration.
        /// </summary>
        public struct NameToken       { public string Name { get; internal set; } public string Token { get; internal set; }                          }
        public struct NameTokenSource { public string Name { get; internal set; } public string Token { get; internal set; } public string SourceToken { get; internal set; } }
        public struct NameTokenNode   { public string Name { get; internal set; } public string Token { get; internal set; } public string NodeToken   { get; internal set; } }

        public NameTokenSource VideoSourceConfiguration;
        public NameToken       AudioSourceConfiguration;
        public NameToken       VideoEncoderConfiguration;
        public NameToken       AudioEncoderConfiguration;
        public NameToken       VideoAnalyticsConfiguration;
        public NameTokenNode   PTZConfiguration;
        public NameToken       MetadataConfiguration;
    }
}
