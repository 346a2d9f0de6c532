/*
 * Stops the whole server when the login server reports that this world failed to register; success
 * needs no action.
 */
using REDLib.Debugging;
using REDLib.Networking;
using WorldManagerServer.Services;

namespace WorldManagerServer.Logic
{
    internal static class LoginServerLogic
    {
        internal static void DidWorldRegister(bool success)
        {
            if (!success)
            {
                Log.Warn("World registration failed");
                Program.ServerInstance.Stop();
            }
        }
    }
}
