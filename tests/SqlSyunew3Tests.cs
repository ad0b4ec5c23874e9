using System;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using Xunit;
using static SQLSyunew3.SqlSyunew3;

// The functions share static buffers and LastError, and the keys' folder is one environment variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace SQLSyunew3.Tests
{
    /// <summary>
    /// Calls the SQL functions as SQL Server does, on two new stand-in keys in a folder of their own.
    /// </summary>
    public class SqlSyunew3Tests : IDisposable
    {
        const string FF = "FFFFFFFF";
        const string Key16 = "000102030405060708090A0B0C0D0E0F";
        readonly byte[] Block = Encoding.ASCII.GetBytes("ABCDEFGH");
        readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string K1, K2;

        public SqlSyunew3Tests()
        {
            Directory.CreateDirectory(Dir);
            K1 = Path.Combine(Dir, "key1");
            K2 = Path.Combine(Dir, "key2");
            File.WriteAllBytes(K1, new byte[0]);
            File.WriteAllBytes(K2, new byte[0]);
            Environment.SetEnvironmentVariable("SOFTKEY_DIR", Dir);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        static int Status()
        {
            return get_LastError().Value;
        }

        /// <summary>
        /// Fills the input block through SetEncBuf, runs the algorithm and reads the result back
        /// through GetEncBuf.
        /// </summary>
        static byte[] ThroughEncBuf(byte[] block, Func<SqlString, SqlInt32> cal)
        {
            for (int i = 0; i < 8; i++)
            {
                Assert.Equal(0, SetEncBuf(i, block[i]).Value);
            }
            Assert.Equal(0, cal("").Value);
            byte[] result = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                result[i] = GetEncBuf(i).Value;
            }
            return result;
        }

        [Fact]
        public void FindPortFindsEachKeyAlsoByItsAlgorithm()
        {
            Assert.Equal(K1, FindPort(0).Value);
            Assert.Equal(K2, FindPort(1).Value);
            Assert.Equal(0, SetCal(FF, FF, "12345678", "9ABCDEF0", K2).Value);
            int verf = sWriteEx(7, K2).Value;
            int verf_2 = sWrite_2Ex(7, K2).Value;
            Assert.Equal(K2, FindPort_2(0, 7, verf).Value);
            Assert.Equal(K2, FindPort_3(0, 7, verf_2).Value);
            Assert.True(FindPort_2(1, 7, verf).IsNull);
            Assert.Equal(-1, Status());
        }

        [Fact]
        public void IdentityIsEachKeysOwnAndSetIDChangesIt()
        {
            int id1 = GetID_1(K1).Value;
            Assert.NotEqual(id1, GetID_1(K2).Value);
            Assert.NotEqual(GetID_2(K1).Value, GetID_2(K2).Value);
            Assert.Equal(1, GetVersion("").Value);
            Assert.Equal(1, GetVersionEx("").Value);
            Assert.Matches("^[0-9A-F]{32}$", GetChipID(K1).Value);
            Assert.NotEqual(GetChipID(K1).Value, GetChipID(K2).Value);
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), GetProduceDate("").Value);
            Assert.Equal(0, SetID("seed", K1).Value);
            Assert.Equal(0, SetID("seed", K2).Value);
            Assert.NotEqual(id1, GetID_1(K1).Value);
            Assert.Equal(GetID_1(K1).Value, GetID_1(K2).Value);
            Assert.Equal(GetID_2(K1).Value, GetID_2(K2).Value);
        }

        [Fact]
        public void YWriteThenYReadGivesTheByteOnThatKeyAlone()
        {
            Assert.Equal(0, YWrite(171, 5, FF, "ffffffff", K1).Value);
            Assert.Equal(171, YRead(5, FF, FF, K1).Value);
            Assert.Equal(0, YRead(5, FF, FF, K2).Value);
        }

        [Fact]
        public void BlocksPassThroughTheSharedBuffer()
        {
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(0, SetBuf(i, (byte)(i + 1)).Value);
            }
            Assert.Equal(0, YWriteEx(100, 3, FF, FF, "").Value);
            Assert.Equal(0, YReadEx(99, 4, FF, FF, "").Value);
            Assert.Equal(new byte[] { 0, 1, 2, 3 }, new byte[] { GetBuf(0).Value, GetBuf(1).Value, GetBuf(2).Value, GetBuf(3).Value });
        }

        [Fact]
        public void BlocksPassAsVarbinary()
        {
            Assert.Equal(0, YWriteExByBin(Block, 200, 8, FF, FF, "").Value);
            Assert.Equal(Block, YReadExByBin(200, 8, FF, FF, "").Value);
        }

        [Fact]
        public void StringReadsBackWithItsByteLength()
        {
            string text = "héllo wörld";
            Assert.Equal(0, YWriteString(text, 300, FF, FF, "").Value);
            Assert.Equal(text, YReadString(300, (short)lstrlenA(text).Value, FF, FF, "").Value);
        }

        [Fact]
        public void NewPasswordsReplaceTheOldOnes()
        {
            Assert.Equal(0, SetReadPassword(FF, FF, "11111111", "22222222", "").Value);
            YRead(0, FF, FF, "");
            Assert.Equal(-2, Status());
            YRead(0, "11111111", "22222222", "");
            Assert.Equal(0, Status());
            Assert.Equal(0, SetWritePassword(FF, FF, "33333333", "44444444", "").Value);
            Assert.Equal(-3, YWrite(1, 0, FF, FF, "").Value);
            Assert.Equal(-3, SetReadPassword(FF, FF, FF, FF, "").Value);
            Assert.Equal(0, YWrite(1, 0, "33333333", "44444444", "").Value);
        }

        [Fact]
        public void OrdinaryAlgorithmGivesTheTeaWordsOfItsKey()
        {
            // TEA of the block (0, 0) under a new key's all-zero algorithm key.
            Assert.Equal(0x41EA3A0A, sWriteEx(0, "").Value);
            Assert.Equal(unchecked((int)0x94BAA940), sWrite_2Ex(0, "").Value);
            Assert.Equal(0, SetCal(FF, FF, "12345678", "9ABCDEF0", "").Value);
            Assert.Equal(0, sWrite(7, "").Value);
            int f1 = sRead("").Value;
            Assert.Equal(f1, sWriteEx(7, "").Value);
            Assert.Equal(f1, sWriteEx_New(7, "").Value);
            Assert.Equal(0, sWrite_2(7, "").Value);
            int f2 = sRead("").Value;
            Assert.NotEqual(f1, f2);
            Assert.Equal(f2, sWrite_2Ex(7, "").Value);
            Assert.Equal(f2, sWrite_2Ex_New(7, "").Value);
            Assert.NotEqual(f1, sWriteEx(7, K2).Value);
        }

        [Fact]
        public void EnhancedAlgorithmOneCalculatesThroughTheBufferAsBinaryAndOnStrings()
        {
            Assert.Equal(0, SetCal_2(Key16, "").Value);
            // SetEncBuf clears the status that a failed call left.
            Assert.Equal(-1, Cal(Path.Combine(Dir, "none")).Value);
            SetEncBuf(0, 1);
            Assert.Equal(0, Status());
            byte[] result = ThroughEncBuf(Block, Cal);
            Assert.NotEqual(Block, result);
            Assert.Equal(result, CalByBin(Block, "").Value);
            Assert.Equal(BitConverter.ToString(result).Replace("-", ""), EncString("ABCDEFGH", "").Value);
        }

        [Fact]
        public void EnhancedAlgorithmTwoKeepsAKeyOfItsOwn()
        {
            Assert.Equal(0, SetCal_New(Key16, "").Value);
            byte[] result = ThroughEncBuf(Block, Cal_New);
            Assert.Equal(result, Cal_NewByBin(Block, "").Value);
            Assert.Equal(BitConverter.ToString(result).Replace("-", ""), EncString_New("ABCDEFGH", "").Value);
            Assert.NotEqual(EncString("ABCDEFGH", "").Value, EncString_New("ABCDEFGH", "").Value);
        }

        [Fact]
        public void StrEncMatchesEncStringAndStrDecUndoesIt()
        {
            string text = "software 加密";
            Assert.Equal(0, SetCal_2(Key16, "").Value);
            string enc = StrEnc(text, Key16).Value;
            Assert.Equal(enc, EncString(text, "").Value);
            Assert.Equal(text, StrDec(enc, Key16).Value);
        }

        [Fact]
        public void GeneratedSm2PairIsStoredAndReadBack()
        {
            Assert.Equal(0, StarGenKeyPair("").Value);
            string pri = get_GenPriKey().Value, x = get_GenPubKeyX().Value, y = get_GenPubKeyY().Value;
            Assert.Matches("^[0-9A-F]{64}( [0-9A-F]{64}){2}$", pri + " " + x + " " + y);
            Assert.Equal(0, Set_SM2_KeyPair(pri, x, y, "user one", "").Value);
            Assert.Equal(x, GetPubKeyX("").Value);
            Assert.Equal(y, GetPubKeyY("").Value);
            Assert.Equal("user one", GetSm2UserName("").Value);
        }

        [Fact]
        public void Sm2DecryptsWithThePinOnly()
        {
            StarGenKeyPair("");
            Set_SM2_KeyPair(get_GenPriKey(), get_GenPubKeyX(), get_GenPubKeyY(), "", "");
            string enc = SM2_EncString("secret 密", "").Value;
            Assert.Equal("secret 密", SM2_DecString(enc, "123456", "").Value);
            Assert.Equal(0, YtSetPin("123456", "654321", "").Value);
            Assert.Equal("secret 密", SM2_DecString(enc, "654321", "").Value);
            Assert.Equal("", SM2_DecString(enc, "123456", "").Value);
            Assert.Equal(-5, Status());
            Assert.Equal(-5, YtSetPin("123456", "000000", "").Value);
            Assert.Equal("", SM2_DecString("00" + enc, "654321", "").Value);
            Assert.Equal(-6, Status());
        }

        [Fact]
        public void KeyWithoutSm2PairGivesMinusSix()
        {
            Assert.Equal("", GetPubKeyX(K2).Value);
            Assert.Equal(-6, Status());
            Assert.Equal("", SM2_EncString("secret", K2).Value);
            Assert.Equal(-6, Status());
        }

        [Fact]
        public void ReSetRestoresANewKeyButKeepsItsIdentity()
        {
            Assert.Equal(0, SetHidOnly(true, "").Value);
            Assert.Equal(0, SetUReadOnly("").Value);
            SetID("seed", "");
            int id = GetID_1("").Value;
            YWrite(9, 0, FF, FF, "");
            SetWritePassword(FF, FF, "12345678", "12345678", "");
            Assert.Equal(0, ReSet("").Value);
            Assert.Equal(0, YRead(0, FF, FF, "").Value);
            Assert.Equal(0, YWrite(1, 0, FF, FF, "").Value);
            Assert.Equal(id, GetID_1("").Value);
        }

        [Fact]
        public void IntToHexGivesTwosComplementHex()
        {
            Assert.Equal("FF", IntToHex(255).Value);
            Assert.Equal("FFFFFFFF", IntToHex(-1).Value);
        }

        [Fact]
        public void NoKeyGivesMinusOne()
        {
            Assert.True(FindPort(2).IsNull);
            Assert.Equal(-1, Status());
            Assert.Equal(0, GetID_1(Path.Combine(Dir, "none")).Value);
            Assert.Equal(-1, Status());
            Environment.SetEnvironmentVariable("SOFTKEY_DIR", null);
            Assert.Equal(-1, YWrite(1, 0, FF, FF, "").Value);
        }

        [Fact]
        public void MemoryOutsideTheKeyGivesMinusFour()
        {
            YRead(2048, FF, FF, "");
            Assert.Equal(-4, Status());
            Assert.Equal(-4, YWriteExByBin(Block, 2047, 2, FF, FF, "").Value);
            Assert.Equal(-4, YReadEx(-1, 1, FF, FF, "").Value);
        }

        [Fact]
        public void BufferPositionsOutsideTheBuffersAreRefused()
        {
            Assert.Equal(-199, SetBuf(512, 1).Value);
            Assert.Equal(-199, SetEncBuf(-1, 1).Value);
            Assert.Equal(0, GetBuf(-1).Value);
            Assert.Equal(-198, Status());
            Assert.Equal(0, GetEncBuf(8).Value);
            Assert.Equal(-198, Status());
        }
    }
}
