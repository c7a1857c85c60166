/*
 * Tests the text form of conference invitations, room naming and password rules, and the
 * disconnect notification. An invitation is built as InviteInformation, serialized to JSON and
 * encoded by EncodeInviteInfo. ParseInviteInfo must restore identical JSON, ignore surrounding
 * whitespace, and return null for truncated, altered or unrelated text. Room tests check that the
 * unique prefix plus short guid is hidden from display names and that the password is hashed after
 * trimming.
 */
using System.Collections;
using System.Collections.Generic;
using HolodeckClient.Conferencing;
using Newtonsoft.Json;
using SharedClasses.Utils;
using Xunit;

namespace HolodeckClient.Tests
{
    public class ConferencingTests
    {
        /// <summary>
        /// New ShortGuids make each call encode different text. The out parameter hands back the
        /// original for comparison.
        /// </summary>
        private static string EncodedInvitation(out InviteInformation info)
        {
            info = new InviteInformation
            {
                HostID = "host-1",
                InviteCode = ShortGuid.NewGuid(),
                WebserverIP = "127.0.0.1",
                PhotonHostingType = 1,
                ConferencingIP = "127.0.0.1",
                ConferencingPort = 5055,
                ConferencingAppId = "app-id",
                ConferencingRegionCode = 12,
                WebserverPort = 8443,
                Token = "token-abc",
                RoomName = "_/_" + ShortGuid.NewGuid().Value + "Design Review",
                RoomPassword = "2bb1b87d13acad6621975845e70f331de99e587ba9d7a8235e210fccde5a0411",
                AppID = "com.example.app",
                MinHolodeckVersion = "1.2.3.4"
            };
            // The JSON string, not the object, is what gets encoded.
            return LSConferencingManager.EncodeInviteInfo(JsonConvert.SerializeObject(info));
        }

        [Fact]
        public void Invitation_RoundTripsWhole()
        {
            InviteInformation written;
            string encoded = EncodedInvitation(out written);

            // the pasted text may carry surrounding whitespace; it must also be safe in a link
            InviteInformation read = LSConferencingManager.ParseInviteInfo("  " + encoded + "\r\n");

            // Letters, digits, '_' and '-' only: no '+', '/', '=' or whitespace can appear in the
            // encoded form.
            Assert.Matches("^[A-Za-z0-9_-]+$", encoded);
            Assert.NotNull(read);
            // Comparing the serialized forms checks every serialized field without relying on
            // InviteInformation's Equals.
            Assert.Equal(JsonConvert.SerializeObject(written), JsonConvert.SerializeObject(read));
            Assert.Equal("token-abc", read.Token);
            Assert.Equal(5055, read.ConferencingPort);
            // The room name carries the unique prefix and ConvertRoomname strips it: "_/_" + guid
            // + "Design Review" gives "Design Review".
            Assert.Equal("Design Review", RoomDescription.ConvertRoomname(read.RoomName));
        }

        [Fact]
        public void DamagedInvitation_GivesNull()
        {
            InviteInformation written;
            string encoded = EncodedInvitation(out written);

            // Dropping the last 5 characters must give null, not a partial invitation or an
            // exception.
            Assert.Null(LSConferencingManager.ParseInviteInfo(encoded.Substring(0, encoded.Length - 5)));
            // Character 30 is replaced with '!', which is outside the encoded alphabet, so the
            // encoded text must be longer than 30 characters.
            Assert.Null(LSConferencingManager.ParseInviteInfo(encoded.Substring(0, 30) + "!" + encoded.Substring(31)));
            Assert.Null(LSConferencingManager.ParseInviteInfo("not an invitation"));
        }

        [Fact]
        public void UniqueRoomName_IsShownWithoutGuid_AndPasswordIsHashedTrimmed()
        {
            // CreateRoom's rule: ROOM_GUID_INDICATOR + ShortGuid + name, password SHA-256 of the trimmed text
            string unique = LSConferencingManager.ROOM_GUID_INDICATOR + ShortGuid.NewGuid().Value + "Design Review";
            // CustomProperties is given an empty Hashtable because setting Password writes the
            // hash into it under the PASSWORD key.
            var room = new RoomDescription { Name = unique, CustomProperties = new Hashtable() };
            // Leading and trailing spaces are trimmed before hashing.
            room.Password = "  secret ";

            // Name hides the prefix and guid while UniqueName keeps them. A name with no indicator
            // passes through ConvertRoomname unchanged.
            Assert.Equal("Design Review", room.Name);
            Assert.Equal("Design Review", RoomDescription.ConvertRoomname(unique));
            Assert.Equal("Design Review", RoomDescription.ConvertRoomname("Design Review"));
            Assert.Equal(unique, room.UniqueName);
            // The same digest is used as RoomPassword in the invitation helper above.
            Assert.Equal("2bb1b87d13acad6621975845e70f331de99e587ba9d7a8235e210fccde5a0411", room.HashedPassword);
            Assert.Equal("2bb1b87d13acad6621975845e70f331de99e587ba9d7a8235e210fccde5a0411", room.CustomProperties[((int)RoomProperties.PASSWORD).ToString()]);

            // A blank password means an open room.
            room.Password = "   ";
            // A password that trims to empty gives an empty string, not the hash of empty text.
            Assert.Equal("", room.HashedPassword);
        }

        [Fact]
        public void Disconnect_ReportsDisconnectingNotConnected()
        {
            var states = new List<LSPhotonConnectionState>();
            // Records every state sent through the static event. It is unsubscribed in finally so
            // later tests do not keep feeding this list.
            LSConferencingManager.PhotonConnectionChanged listener = s => states.Add(s);
            LSConferencingManager.connectionChangedListener += listener;
            try
            {
                LSConferencingManager.Disconnect();
            }
            finally
            {
                LSConferencingManager.connectionChangedListener -= listener;
            }

            // Only the first reported state is checked, and no connection was set up beforehand.
            Assert.Equal(LSPhotonConnectionState.DISCONNECTING, states[0]);
        }
    }
}
