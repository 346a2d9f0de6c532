/*
 * Keeps one shared cache of Friend records keyed by character name, and moves friend data between
 * that cache, characters in play and the database through ODBC stored procedures. GetFriends loads
 * a character's list from the database into the cache and the character's own maps. Login binds
 * the character's own cache entry, notifies online friends and, while HasLoggedIn is false, pays
 * out stored and daily friend points. Logout saves the point total and tells online friends. Each
 * database helper opens and disposes its own command on the shared server connection.
 */
using REDLib;
using REDLib.Networking.Messages.Structures.Friend;
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.SQL;
using System;
using System.Data.Odbc;

namespace WorldManagerServer.Services
{
    internal static class FriendService
    {
      #region Variables

      /// <summary>
      /// One Friend object per name is shared by every character that lists that name, so the field
      /// updates Login makes show up in all of those lists.
      /// </summary>
      public static FastDictionary<string, Friend> Friends = new FastDictionary<string, Friend>();

      #endregion

      #region Functions

      /// <summary>
      /// Passes 100 as nMAXFRIEND and zero flags, and returns the procedure's nRet code unchanged
      /// for the caller to interpret.
      /// </summary>
      internal static int Add( int charNo, int friendNo )
      {
        using (var cmd = new StoredProcedure( "p_Friend_Set", Program.ServerInstance.ODBCConnection ))
        {
          cmd.AddParameter( "nMAXFRIEND", 100 );
          cmd.AddParameter( "nCharNo", charNo );
          cmd.AddParameter( "nFriendCharNo", friendNo );
          cmd.AddParameter( "nFlags", (byte)0 );
          cmd.AddOutput<int>( "nRet" );

          return cmd.Run().GetOutput<int>( "nRet" );
        }
      }

      /// <summary>
      /// LastLogin stays at its default here; Login sets it right after creating the entry.
      /// </summary>
      internal static Friend Create( WMCharacter character )
      {
        return new Friend
        {
          Name = character.Name,
          Class = character.Class,
          Level = character.Level,
          Character = character,
          MapIndx = character.MapIndx,
          CharNo = character.CharNo
        };
      }

      internal static void GetFriends( WMCharacter character )
      {
        // Duplicate ids from p_Friend_GetAll collapse here, so each friend is queried once below.
        var uniqueFriends = new FastList<int>();
        using (var cmd = new StoredProcedure("p_Friend_GetAll", Program.ServerInstance.ODBCConnection))
        {
          cmd.AddParameter("nCharNo", character.CharNo);
          using (var result = cmd.RunReader())
          {
            // No rows leaves character.Friends and both date maps untouched.
            if (!result.HasRows)
              return;

            while (result.Read())
            {
              int charNo = Convert.ToInt32(result.GetValue(0));
              if (!uniqueFriends.Contains(charNo))
                uniqueFriends.Add(charNo);
            }
          }
        }

        for (int i = uniqueFriends.GetUpperBound(); i >= 0; i--)
        {
          int friendCharNo = uniqueFriends[i];

          using (var cmd = new StoredProcedure("p_Friend_Get", Program.ServerInstance.ODBCConnection))
          {
            cmd.AddParameter("nCharNo", character.CharNo);
            cmd.AddParameter("nFriendNo", friendCharNo);
            using (var result = cmd.RunReader())
            {
              // An empty result skips this friend; the ones after it are still loaded.
              if (!result.HasRows)
                continue;

              while (result.Read())
              {
                // Rows are matched to the cache by name in column 2; a name already cached keeps
                // its existing record, and this row's class, level and map are not copied onto it.
                if (!Friends.ContainsKey(result.GetString(2)))
                {
                  Friend tmpFriend = new Friend
                  {
                    Name = result.GetString(2),
                    Class = (CharacterClass)result.GetByte(3),
                    Level = Convert.ToByte(result.GetInt32(4)),
                    MapIndx = result.GetString(5),
                    LastLogin = result.GetDateTime(6),
                    CharNo = friendCharNo
                  };
                  Friends.Add(tmpFriend.Name, tmpFriend);
                }

                Friend friend = Friends[result.GetString(2)];
                // Column 7 is stored as the time the friend was added and column 8 as the last
                // friend-point time; Login indexes both maps by each Friend.
                character.TimeAdded.Add(friend, result.GetDateTime(7));
                character.LastFriendPoint.Add(friend, result.GetDateTime(8));

                character.Friends.Add(friend);
              }
            }
          }
        }
      }

      internal static UInt16 GetFPDifference( WMCharacter character )
      {
        using (var cmd = new StoredProcedure("p_FriendPoint_Get", Program.ServerInstance.ODBCConnection))
        {
          cmd.AddParameter("nCharNo", character.CharNo);
          cmd.AddOutput<UInt16>("nFriendPoint");
          cmd.AddOutput<int>("nRet");

          // nFriendPoint is read as an int and converted; a negative value or one above 65535
          // makes Convert.ToUInt16 throw. The sum is saved at once, e.g. 30 held plus a diff of 5
          // writes 35.
          UInt16 diff = Convert.ToUInt16(cmd.Run().GetOutput<int>("nFriendPoint"));
          character.FriendPoints += diff;
          SetFriendPoints(character, character.FriendPoints);
          return diff;
        }
      }

      internal static void SetFriendPoints( WMCharacter character, UInt16 friendPoints )
      {
        // The in-memory total is set before the procedure runs, so it holds the new value even if
        // the call fails.
        character.FriendPoints = friendPoints;
        using (var cmd = new StoredProcedure("p_Char_SetFriendPoint", Program.ServerInstance.ODBCConnection))
        {
          cmd.AddParameter("nCharNo", character.CharNo);
          cmd.AddParameter("nFriendPoint", Convert.ToInt32(character.FriendPoints));
          cmd.AddOutput<int>("nRet");
          cmd.Run();
        }
      }

      internal static void IncreaseFriendPoint( int charNo, int friendCharNo, UInt16 incAmount )
      {
        using (var cmd = new StoredProcedure("p_FriendPoint_Inc", Program.ServerInstance.ODBCConnection))
        {
          cmd.AddParameter("nCharNo", charNo);
          cmd.AddParameter("nFriendCharNo", friendCharNo);
          cmd.AddParameter("nFriendPointInc", (int)incAmount);
          cmd.AddOutput<int>("nRet");
          cmd.Run();
        }
      }

      internal static void UpdateLastFriendPoint( int charNo, int friendCharNo )
      {
        using (var cmd = new StoredProcedure("p_Friend_UpdateLastFP", Program.ServerInstance.ODBCConnection))
        {
          cmd.AddParameter("nCharNo", charNo);
          cmd.AddParameter("nFriendCharNo", friendCharNo);
          cmd.AddOutput<int>("nRet");
          cmd.Run();
        }
      }

      internal static void Delete(int charNo, int friendCharNo)
      {
        using (var cmd = new StoredProcedure("p_Friend_Del", Program.ServerInstance.ODBCConnection))
        {
          cmd.AddParameter("nCharNo", charNo);
          cmd.AddParameter("nFriendCharNo", friendCharNo);
          cmd.AddOutput<int>("nRet");
          cmd.Run();
        }
      }

      internal static void Login( WMCharacter character )
      {
        // A record first built by GetFriends from database columns is overwritten below with the
        // live character's values.
        if (!Friends.ContainsKey(character.Name))
          Friends.Add(character.Name, Create(character));

        character.Friend = Friends[character.Name];
        character.Friend.Character = character;
        character.Friend.CharNo = character.CharNo;
        character.Friend.MapIndx = character.MapIndx;
        character.Friend.Class = character.Class;
        character.Friend.Level = character.Level;
        character.Friend.LastLogin = DateTime.Now;

        FastList<Friend> friends = character.Friends;
        FastList<Friend> onlineFriends = friends.Filter( f => f.IsOnline );

        // The full list goes out only when there is at least one friend.
        if ( friends.Count > 0 )
          new PROTO_NC_FRIEND_LIST_CMD( character ).Send( character, true );

        for ( int i = onlineFriends.GetUpperBound(); i >= 0; i-- )
        {
          Friend f = onlineFriends[i];
          // Login notices go out only while HasLoggedIn is false; the map message goes out on
          // every call.
          if ( !character.HasLoggedIn )
            new PROTO_NC_FRIEND_LOGIN_CMD( character.Friend ).Send( f.Character, true );

          new PROTO_NC_FRIEND_MAP_CMD( character.Friend ).Send( f.Character, true );
        }

        // Everything below runs only while HasLoggedIn is false.
        if ( character.HasLoggedIn )
          return;

        UInt16 friendPointDiff = GetFPDifference( character );
        if ( friendPointDiff > 0 )
          new PROTO_NC_FRIEND_GET_DIFF_FRIEND_POINT_CMD( friendPointDiff ).Send( character, true );

        for( int i = friends.GetUpperBound(); i >= 0; i-- )
        {
          Friend f = friends[i];
          DateTime lastFriendPoint = character.LastFriendPoint[f];
          DateTime timeAdded = character.TimeAdded[f];

          // Skips friends with no recorded point time and friends added within the last 24 hours;
          // one added 20 hours ago gives TotalDays of about 0.83 and is skipped.
          if ( lastFriendPoint == default(DateTime) || ( ( DateTime.Now - timeAdded ).TotalDays <= 1.0d ) )
            continue;

          // One point per calendar day.
          if ( DateTime.Now.Date != lastFriendPoint.Date )
          {
            // The point goes to the friend, not to this character. An offline friend is credited
            // in the database; an online one gets it in memory, and only the timestamp is written
            // now.
            character.LastFriendPoint[f] = DateTime.Now;

            if ( !f.IsOnline )
              IncreaseFriendPoint( f.CharNo, character.CharNo, 1 );
            else if ( f.Character != null )
            {
              f.Character.FriendPoints += 1;
              UpdateLastFriendPoint( f.CharNo, character.CharNo );
            }
          }
        }
      }

      internal static void Logout( WMCharacter character )
      {
        // Same procedure as SetFriendPoints, but it saves the in-memory total without changing it.
        using (var cmd = new StoredProcedure("p_Char_SetFriendPoint", Program.ServerInstance.ODBCConnection))
        {
          cmd.AddParameter("nCharNo", character.CharNo);
          cmd.AddParameter("nFriendPoint", (int)character.FriendPoints);
          cmd.AddOutput<int>("nRet");
          cmd.Run();
        }

        if ( Friends.TryGetValue( character.Name, out Friend friend ) && friend.IsOnline )
        {
          // The cache entry itself stays, so other characters' lists still point to it; only the
          // live character link is cleared before the logout notices are sent.
          friend.Character = null;

          FastList<Friend> onlineFriends = character.Friends.Filter( f => f.IsOnline );
          for ( Int32 i = onlineFriends.GetUpperBound(); i >= 0; i-- )
            new PROTO_NC_FRIEND_LOGOUT_CMD( friend ).Send( onlineFriends[i].Character, true );
        }
      }

      #endregion
    }
}
