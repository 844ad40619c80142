// Stand-in for the string-hiding calls the program makes on Json.NET types (which lack them) and for the ZenFulcrum
// Embedded Browser asset's classes: each call hands back the text it is given; nothing is decoded.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public static class HiddenStringStandIn
{
    extension(RegexConverter)
    {
        public static string WriqteBlmockAssemble(string value, int seed) => value;
    }

    extension(ReferenceLoopHandling)
    {
        public static string ReaqdBlockMeswh(string value, int seed) => value;
    }
}

namespace ZenFulcrum.EmbeddedBrowser
{
    public static class Browser
    {
        public static string fIsOnSelxf(string value, int seed) => value;
    }

    public static class WebResources
    {
        public static string WritreConnemctivityBall(string value, int seed) => value;
    }
}
