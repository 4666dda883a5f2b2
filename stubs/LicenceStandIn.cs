// Stand-in for the licence server, for runs and tests of the director on this machine. It is not
// part of the director, and it refuses every request: no key is ever accepted.
using System.Net;

namespace Stubs;

public class LicenceStandIn : StandInServer
{
    private const string Refusal = "{\"errors\":[{\"title\":\"Forbidden\",\"detail\":\"This licence server stand-in refuses every request.\",\"code\":\"FORBIDDEN\"}]}";

    public LicenceStandIn(int port) => Start(port);

    protected override string ContentType => "application/vnd.api+json";

    protected override (int, string) Handle(HttpListenerRequest request) => (403, Refusal);
}
