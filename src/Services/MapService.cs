/*
 * Reserves an instance handle for a map by looking up its field.
 */
using System.Collections.Concurrent;
using REDLib.Platform;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.Enums;
using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Party;
using REDLib.SQL;
using REDLib.World;
using REDLib.Local;

namespace WorldManagerServer.Services
{
    static class MapService {
        internal static bool StartInstance (string mapIndx, out int handle) {
            // An unknown field returns false with handle -1.
            handle = -1;

            Field field;
            if (!Program.Field.TryGetValue (mapIndx, out field))
                return false;

            // A field whose SubFrom or SubTo is "-" has no sub-instances. Every caller gets handle
            // 0 and success.
            if (field.SubFrom == "-" || field.SubTo == "-") {
                handle = 0;
                return true;
            }

            // Otherwise a handle is dequeued from the field's pool, and the call returns false
            // when the pool is empty.
            return field.SubHandles.TryDequeue (out handle);
        }
    }
}
