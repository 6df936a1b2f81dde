/*
 * Feeds text to InformantProtocol in one or more byte reads and checks the messages its
 * CompleteMessage callback raises, how it recovers from malformed input, and that
 * InformantMsg.ToString writes text that parses back to the same text. The Parse helper collects
 * both parser callbacks into lists, so each test can count complete messages and reported
 * incomplete requests. The last two tests check the MD5 login hash and the RSA helper. ByteSlices
 * gives the two byte-array halves used to cut a UTF-8 character between reads.
 */
using System.Collections.Generic;
using System.Text;
using BriraTor.CGCommon;
using BriraTor.Crypto;
using BriraTor.InformantAPI;
using Xunit;

namespace BriraTor.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Gives each string to one parser as a separate read, so state carried across reads (half
        /// a message, half a character) is exercised; lost gathers the text passed to
        /// IncompleteRequest.
        /// </summary>
        static List<InformantMsg> Parse(out List<string> incomplete, params string[] reads)
        {
            var msgs = new List<InformantMsg>();
            var lost = new List<string>();
            var parser = new InformantProtocol { CompleteMessage = m => msgs.Add(m), IncompleteRequest = t => lost.Add(t) };
            foreach (var read in reads)
                parser.Parse(Encoding.UTF8.GetBytes(read));
            incomplete = lost;
            return msgs;
        }

        [Fact]
        public void ServerTextBecomesMessages()
        {
            List<string> lost;
            // The header sits in square brackets and is followed by a data list holding a
            // parenthesised key=value row and an angle-bracketed value list; ~ separates items at
            // every level.
            var msgs = Parse(out lost, "{[reply~ok~7]~[(Id=42~name=\"a\")~<1~\"x\">]}");
            Assert.Single(msgs);
            Assert.Equal("reply", msgs[0].MessageType);
            Assert.Equal("ok", msgs[0].MessageStatus);
            var row = (KeyValueList)msgs[0].Data[0];
            Assert.Equal(42, row["Id"].ToInt());
            Assert.Equal("a", row["name"].ToString());
            // Assigning through the indexer replaces the value stored under that key.
            row["name"] = new Literal("b");
            Assert.Equal("b", row["name"].ToString());
            Assert.Equal("x", ((ValueList)msgs[0].Data[1])[1].ToString());
        }

        [Fact]
        public void MessageSplitOverReadsAndTwoInOneRead()
        {
            List<string> lost;
            // The first message is cut inside its status and inside Göran; the third read carries
            // its end plus two whole messages, so three messages come out in order.
            var msgs = Parse(out lost, "{[reply~o", "k]~[\"Gö", "ran\"]}{[event~ok]~[]}{[reply~ok]~[1]}");
            Assert.Equal(3, msgs.Count);
            Assert.Equal("Göran", msgs[0].Data[0].ToString());
            Assert.Equal("event", msgs[1].MessageType);
            // The two bytes of one UTF-8 character cut between reads.
            var bytes = Encoding.UTF8.GetBytes("{[reply~ok]~[\"ö\"]}");
            var got = new List<InformantMsg>();
            var parser = new InformantProtocol { CompleteMessage = m => got.Add(m) };
            // The character ö starts at byte index 14, after the 13 bytes of {[reply~ok]~[ and the
            // opening quote, so the first 15 bytes end after its first byte.
            parser.Parse(bytes.Take(15));
            parser.Parse(bytes.Skip(15));
            Assert.Equal("ö", got[0].Data[0].ToString());
        }

        [Fact]
        public void EscapedLiteralsRoundTrip()
        {
            var msg = new InformantMsg { MessageType = "request", MessageStatus = "callStoredProc" };
            // Holds braces, quotes, square brackets and a backslash, so the text only round-trips
            // if ToString escapes them and the parser undoes it.
            msg.AddVarValue(new Literal("a{b}\"c\"[d]\\e"));
            msg.Data.Add(new Num(3.5m));
            var text = msg.ToString();
            List<string> lost;
            var back = Parse(out lost, text);
            Assert.Single(back);
            // Comparing the reparsed message's text with the first text checks writing and parsing
            // at once.
            Assert.Equal(text, back[0].ToString());
            Assert.Equal("request", back[0].MessageType);
        }

        [Fact]
        public void MalformedMessageIsSkippedAndAnIncompleteRequestReported()
        {
            List<string> lost;
            // The # makes the first message malformed; it is dropped and the next message in the
            // same read still parses.
            var msgs = Parse(out lost, "{[reply~ok]~[#]}{[reply~ok]~[2]}");
            Assert.Single(msgs);
            Assert.Equal(2, ((VarValue)msgs[0].Data[0]).ToInt());

            // When the dropped message is a request, IncompleteRequest is raised once for it, and
            // the reply after it still arrives.
            msgs = Parse(out lost, "{[request~keepAlive]~[#]}{[reply~ok]~[3]}");
            Assert.Single(lost);
            Assert.Single(msgs);

            // A brace where the header's '[' belongs, a stray ']', and lists that close with no list open.
            foreach (var bad in new[] { "{", "{[reply~ok]~[1]]", "{[reply~ok]~(a=1)}", "{[reply~ok]~<1>}" })
            {
                // Whatever state the bad prefix leaves behind, the good message appended must come
                // out last and print back unchanged; earlier messages, if any, are not checked.
                msgs = Parse(out lost, bad + "{[reply~ok]~[4]}");
                Assert.Equal("{[reply~ok]~[4]}", msgs[msgs.Count - 1].ToString());
            }
        }

        [Fact]
        public void LoginHashIsMd5OfPasswordAndChallenge()
        {
            // ISO-8859-1 turns each character of these inputs into one byte before hashing.
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", CGMD5Crypto.Encrypt("hel", "lo", Encoding.GetEncoding("ISO-8859-1")));
            // Changing only the challenge must change the hash.
            Assert.NotEqual(CGMD5Crypto.Encrypt("pw", "1", Encoding.GetEncoding("ISO-8859-1")), CGMD5Crypto.Encrypt("pw", "2", Encoding.GetEncoding("ISO-8859-1")));
        }

        [Fact]
        public void RsaEncryptsWithPublicKeyAndDecryptsWithSecret()
        {
            // p = 61, q = 53, n = 3233, e = 17, d = 2753: one character a block.
            var cipher = new RSACrypto("{3233,17}").Encrypt("A");
            // The character A is code 65, and 65^17 mod 3233 = 2790.
            Assert.Equal("2790", cipher);
            // Decrypting raises 2790 to the power 2753 mod 3233, which gives 65 back.
            Assert.Equal("A", new RSACrypto("{3233,17}", "{3233,2753}").Decrypt(cipher));
        }
    }

    static class ByteSlices
    {
        /// <summary>
        /// Copies the first n bytes into a new array.
        /// </summary>
        public static byte[] Take(this byte[] b, int n) { var r = new byte[n]; System.Array.Copy(b, r, n); return r; }
        /// <summary>
        /// Copies the bytes from index n to the end; the 19-byte message cut at 15 leaves 4 bytes:
        /// the second byte of ö, the quote, ] and }.
        /// </summary>
        public static byte[] Skip(this byte[] b, int n) { var r = new byte[b.Length - n]; System.Array.Copy(b, n, r, 0, r.Length); return r; }
    }
}
