/*
 * Checks the network flow using a second gamer in the same process. A signed-in game hosts a
 * session and greets a joining peer with a packet of checksums. It then merges a score record that
 * the peer sends into its online table, after which the set's checksums match the table's. The
 * peer session is disposed and the gamertag variable cleared in finally, whatever the outcome.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Aqualibrium.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void SignedInGameHostsASessionThatTradesChecksumsAndRecords()
        {
            Harness.NewDataHome();
            Environment.SetEnvironmentVariable("SIGNED_IN_GAMERTAG", "Tester");
            NetworkSession peer = null;
            try
            {
                using (GameMain game = Harness.StartToPressStart())
                {
                    // networkState is read by name and compared as text, so the test waits until
                    // the game holds a session for the peer to find.
                    Harness.RunUntil(game, () => Harness.Get<object>(game.networkManager, "networkState").ToString() == "InSession");

                    // A second player in this process joins the game's session.
                    AvailableNetworkSessionCollection found = NetworkSession.EndFind(NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, null, null, null));
                    // found[0] takes the first session found. If none is found, the indexing
                    // throws and the test fails.
                    peer = NetworkSession.EndJoin(NetworkSession.BeginJoin(found[0], null, null));
                    LocalNetworkGamer peerGamer = peer.LocalGamers[0];
                    // Waiting until data is queued keeps ReceiveData from being called with
                    // nothing to read.
                    Harness.RunUntil(game, () => peerGamer.IsDataAvailable);

                    // The game greets the newcomer with its table checksums.
                    PacketReader reader = new PacketReader();
                    NetworkGamer sender;
                    peerGamer.ReceiveData(reader, out sender);
                    // The greeting starts with message type 0 and then the two strings. The sender
                    // taken from this packet is where the reply goes.
                    Assert.Equal(0, reader.ReadInt32());
                    Assert.Equal("Velnolio", reader.ReadString());
                    Assert.Equal("Orcna", reader.ReadString());

                    // A record the peer sends is merged into the game's online table.
                    PacketWriter writer = new PacketWriter();
                    // Type 2 carries a record: the same two strings, the difficulty as an int, an
                    // int 0, the name, the score 4321, a tick count and the double 12.5. The order
                    // must match what the game reads.
                    writer.Write(2);
                    writer.Write("Velnolio");
                    writer.Write("Orcna");
                    writer.Write((int)GameMain.Difficulty.Easy);
                    writer.Write(0);
                    writer.Write("Peer");
                    writer.Write(4321);
                    writer.Write(DateTime.Now.Ticks);
                    writer.Write(12.5);
                    peerGamer.SendData(writer, SendDataOptions.Reliable, sender);

                    HighscoreTable table = game.highscoreManager.RetrieveHighscoreTableSet(game.LevelSets[0], GameMain.Difficulty.Easy).tables[0];
                    // The merge happens in the game's update loop, so the test runs the game until
                    // an entry named Peer with 4321 appears.
                    Harness.RunUntil(game, () => table.scoreOnlineHighscores.Exists(h => h.name == "Peer" && h.score == 4321));

                    // The set-wide checksums that peers compare follow the new record.
                    HighscoreTableSet set = game.highscoreManager.RetrieveHighscoreTableSet(game.LevelSets[0], GameMain.Difficulty.Easy);
                    // After the merge, both the score and the time checksums of the set must equal
                    // those of table 0.
                    Assert.Equal(table.scoreOnlineHighscoresChecksum, set.scoreOnlineHighscoresChecksum);
                    Assert.Equal(table.timeOnlineHighscoresChecksum, set.timeOnlineHighscoresChecksum);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("SIGNED_IN_GAMERTAG", null);
                if (peer != null)
                    peer.Dispose();
            }
        }
    }
}
