/*
 * Contract for the server handshake: initialize with a client wrapper, optionally forced, get a
 * temporary token or test settings, check or read the server version, and expose init data and
 * token; raises ServerSettingsChanged.
 */
using System;
using BradaTro.Web.Services.Base;

namespace BradaTro.GARMETIX.Agent.Core
{
    public interface IHandshaker
    {
        void Initialize(IClientWrapper initialize, bool forceHandshake = false);

        FileSettings InitializeTemporaryToken(IClientWrapper client);

        Mailbox TestSettings(IClientWrapper client, Settings settings);

        Version CheckServerVersion(bool checkMinorVersionNum, bool strictMode);

        String GetServerVersion();

        event EventHandler<ServerSettingsChangedEventArgs> ServerSettingsChanged;

        FileArchiveAssistantInitData InitialisationData { get; }

        Tokenized Token { get; }
    }
}
