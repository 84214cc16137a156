/*
 * A static holder for one string constant, named as an exception-data key.
 */
using BradaTro.Web.Services.Base;

namespace BradaTro.GARMETIX.Agent.Core
{
    public static class Handshaking
    {
        public const string FALLBACK_EXCEPTION_DATA_KEY = "BradaTro.GARMETIX.Agent.Fallback";
    }
}
