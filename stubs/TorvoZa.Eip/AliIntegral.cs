// Stand-in for TorvoZa.Eip, the client of the outside points service that takes a member's points.
// That service can't be had here: the exchange does nothing.
namespace TorvoZa.Eip
{
    public static class AliIntegral
    {
        public static void AliIntegralExchange(string vip, string source)
        {
        }
    }
}
