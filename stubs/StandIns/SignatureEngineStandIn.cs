// Stand-in for the signature engine, which is a separate program; the chemometric screens call none
// of its members.
using Pegasus.Client.Core.Messaging;

namespace Pegasus.Client.StandIns
{
    public class SignatureEngineStandIn : ISignatureEngineClient
    {
    }
}
