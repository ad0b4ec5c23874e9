// Stand-in for the USB key and its SoftKey library, which can't be had here. Each key is a file in
// the folder that the environment variable SOFTKEY_DIR names (an empty file is a new key); the key's
// memory, passwords, algorithms and SM2 pair are that file's state. Only the members that
// src/SqlSyunew3.cs calls are here. A real key needs the key's own SoftKey source in place of this file.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using ECPoint = Org.BouncyCastle.Math.EC.ECPoint;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
namespace SQLSyunew3
{
    /// <summary>
    /// Statuses: 0 success, -1 no key there, -2 wrong read password, -3 wrong write password, -4
    /// address and length outside the key's memory, -5 wrong PIN, -6 no SM2 key pair or data that
    /// does not decrypt. Outputs keep their values when the status is not 0.
    /// </summary>
    public class SoftKey
    {
        /// <summary>
        /// One key's state as kept in its file. The initial values are a new key's, and ReSet goes
        /// back to them for all but the IDs, chip ID, versions and produce date.
        /// </summary>
        [Serializable]
        private class State
        {
            public int ID_1, ID_2;
            public short Version = 1, VersionEx = 1;
            public string ChipID, ProduceDate;
            public string[] ReadPassword = { "FFFFFFFF", "FFFFFFFF" };
            public string[] WritePassword = { "FFFFFFFF", "FFFFFFFF" };
            public byte[] Memory = new byte[2048];
            /// <summary>
            /// TEA keys as four words: (h, l, h, l) for the ordinary algorithm, then enhanced one and two.
            /// </summary>
            public uint[] CalKey = new uint[4], Cal_2Key = new uint[4], Cal_NewKey = new uint[4];
            public int R;
            public string PriKey, PubKeyX, PubKeyY, UserName = "", Pin = "123456";
            public bool HidOnly, UReadOnly;
            [NonSerialized]
            public string File;
        }

        static readonly ECDomainParameters Sm2 = new ECDomainParameters(GMNamedCurves.GetByName("sm2p256v1"));

        /// <summary>
        /// The plugged-in keys: the files in SOFTKEY_DIR as full paths, in ordinal order of name.
        /// </summary>
        private static string[] Keys()
        {
            string dir = Environment.GetEnvironmentVariable("SOFTKEY_DIR");
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return new string[0];
            }
            string[] keys = Array.ConvertAll(Directory.GetFiles(dir), Path.GetFullPath);
            Array.Sort(keys, StringComparer.Ordinal);
            return keys;
        }

        /// <summary>
        /// The key at InPath ("" is the first key), or null when there is none.
        /// </summary>
        private static State Load(string InPath)
        {
            string file = Array.Find(Keys(), k => InPath == "" || k == Path.GetFullPath(InPath));
            if (file == null)
            {
                return null;
            }
            State s;
            if (new FileInfo(file).Length == 0)
            {
                string name = Path.GetFileName(file);
                s = new State { ChipID = Hex.ToHexString(Md5(name)).ToUpperInvariant(), ProduceDate = DateTime.Now.ToString("yyyy-MM-dd"), File = file };
                SetIDs(s, name);
                Save(s);
                return s;
            }
            using (FileStream f = File.OpenRead(file))
            {
                s = (State)new BinaryFormatter().Deserialize(f);
            }
            s.File = file;
            return s;
        }

        private static void Save(State s)
        {
            using (FileStream f = File.Create(s.File))
            {
                new BinaryFormatter().Serialize(f, s);
            }
        }

        /// <summary>
        /// Loads the key, applies Set and writes it back.
        /// </summary>
        private static int Change(string InPath, Action<State> Set)
        {
            State s = Load(InPath);
            if (s == null)
            {
                return -1;
            }
            Set(s);
            Save(s);
            return 0;
        }

        /// <summary>
        /// Loads the key and sets Out to its Value.
        /// </summary>
        private static int Get<T>(ref T Out, string InPath, Func<State, T> Value)
        {
            State s = Load(InPath);
            if (s == null)
            {
                return -1;
            }
            Out = Value(s);
            return 0;
        }

        /// <summary>
        /// Loads the key and checks the read (or write) password and that Address and len lie in
        /// the key's memory.
        /// </summary>
        private static int Open(string InPath, bool Write, string HKey, string LKey, int Address, int len, out State s)
        {
            s = Load(InPath);
            if (s == null)
            {
                return -1;
            }
            string[] Password = Write ? s.WritePassword : s.ReadPassword;
            if (!string.Equals(HKey, Password[0], StringComparison.OrdinalIgnoreCase) || !string.Equals(LKey, Password[1], StringComparison.OrdinalIgnoreCase))
            {
                return Write ? -3 : -2;
            }
            return (Address < 0 || len < 0 || Address + len > s.Memory.Length) ? -4 : 0;
        }

        /// <summary>
        /// As Change, behind the write password and the memory range.
        /// </summary>
        private static int Write(string InPath, string W_HKey, string W_LKey, int Address, int len, Action<State> Set)
        {
            State s;
            int ret = Open(InPath, true, W_HKey, W_LKey, Address, len, out s);
            if (ret == 0)
            {
                Set(s);
                Save(s);
            }
            return ret;
        }

        private static byte[] Md5(string Text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.Default.GetBytes(Text));
            }
        }

        private static void SetIDs(State s, string Seed)
        {
            byte[] hash = Md5(Seed);
            s.ID_1 = BitConverter.ToInt32(hash, 0);
            s.ID_2 = BitConverter.ToInt32(hash, 4);
        }

        /// <summary>
        /// TEA, 32 rounds, on the two words of v under the four words of k.
        /// </summary>
        private static void Tea(uint[] v, uint[] k, bool Decrypt)
        {
            const uint Delta = 0x9E3779B9;
            uint sum = Decrypt ? unchecked(Delta * 32) : 0;
            for (int i = 0; i < 32; i++)
            {
                if (Decrypt)
                {
                    v[1] -= ((v[0] << 4) + k[2]) ^ (v[0] + sum) ^ ((v[0] >> 5) + k[3]);
                    v[0] -= ((v[1] << 4) + k[0]) ^ (v[1] + sum) ^ ((v[1] >> 5) + k[1]);
                    sum -= Delta;
                }
                else
                {
                    sum += Delta;
                    v[0] += ((v[1] << 4) + k[0]) ^ (v[1] + sum) ^ ((v[1] >> 5) + k[1]);
                    v[1] += ((v[0] << 4) + k[2]) ^ (v[0] + sum) ^ ((v[0] >> 5) + k[3]);
                }
            }
        }

        /// <summary>
        /// TEA block by block on Data padded with 0 to a multiple of 8 bytes.
        /// </summary>
        private static byte[] Crypt(byte[] Data, uint[] Key, bool Decrypt)
        {
            byte[] Out = new byte[(Data.Length + 7) / 8 * 8];
            Data.CopyTo(Out, 0);
            for (int i = 0; i < Out.Length; i += 8)
            {
                uint[] v = { BitConverter.ToUInt32(Out, i), BitConverter.ToUInt32(Out, i + 4) };
                Tea(v, Key, Decrypt);
                BitConverter.GetBytes(v[0]).CopyTo(Out, i);
                BitConverter.GetBytes(v[1]).CopyTo(Out, i + 4);
            }
            return Out;
        }

        /// <summary>
        /// A 16-byte key given as 32 hex digits, as four little-endian words.
        /// </summary>
        private static uint[] Words(string Key)
        {
            byte[] b = Hex.Decode(Key);
            return new uint[] { BitConverter.ToUInt32(b, 0), BitConverter.ToUInt32(b, 4), BitConverter.ToUInt32(b, 8), BitConverter.ToUInt32(b, 12) };
        }

        private static string EncHex(string InString, uint[] Key)
        {
            return Hex.ToHexString(Crypt(Encoding.Default.GetBytes(InString), Key, false)).ToUpperInvariant();
        }

        private static string Hex64(BigInteger Value)
        {
            return Value.ToString(16).ToUpperInvariant().PadLeft(64, '0');
        }

        public static int lstrlenA(string InString)
        {
            return Encoding.Default.GetByteCount(InString);
        }

        public int FindPort(int start, ref string OutPath)
        {
            string[] keys = Keys();
            if (start < 0 || start >= keys.Length)
            {
                return -1;
            }
            OutPath = keys[start];
            return 0;
        }

        public int FindPort_2(int start, int in_data, int verf_data, ref string OutPath)
        {
            return Find(start, in_data, verf_data, false, ref OutPath);
        }

        public int FindPort_3(int start, int in_data, int verf_data, ref string OutPath)
        {
            return Find(start, in_data, verf_data, true, ref OutPath);
        }

        /// <summary>
        /// As FindPort, counting only the keys whose sWriteEx (or sWrite_2Ex) of in_data gives
        /// verf_data.
        /// </summary>
        private int Find(int start, int in_data, int verf_data, bool Second, ref string OutPath)
        {
            foreach (string key in Keys())
            {
                int out_data = 0;
                int ret = Second ? sWrite_2Ex(in_data, ref out_data, key) : sWriteEx(in_data, ref out_data, key);
                if (ret == 0 && out_data == verf_data && start-- == 0)
                {
                    OutPath = key;
                    return 0;
                }
            }
            return -1;
        }

        public int GetID(ref int ID_1, ref int ID_2, string InPath)
        {
            State s = Load(InPath);
            if (s == null)
            {
                return -1;
            }
            ID_1 = s.ID_1;
            ID_2 = s.ID_2;
            return 0;
        }

        public int NT_GetIDVersion(ref short Version, string InPath)
        {
            return Get(ref Version, InPath, s => s.Version);
        }

        public int NT_GetVersionEx(ref short Version, string InPath)
        {
            return Get(ref Version, InPath, s => s.VersionEx);
        }

        public int GetChipID(ref string OutChipID, string InPath)
        {
            return Get(ref OutChipID, InPath, s => s.ChipID);
        }

        public int GetProduceDate(ref string OutDate, string InPath)
        {
            return Get(ref OutDate, InPath, s => s.ProduceDate);
        }

        public int SetID(string Seed, string InPath)
        {
            return Change(InPath, s => SetIDs(s, Seed));
        }

        public int YReadEx(byte[] OutData, short Address, short len, string HKey, string LKey, string InPath)
        {
            State s;
            int ret = Open(InPath, false, HKey, LKey, Address, len, out s);
            if (ret == 0)
            {
                Array.Copy(s.Memory, Address, OutData, 0, len);
            }
            return ret;
        }

        public int YWriteEx(byte[] InData, short Address, short len, string HKey, string LKey, string InPath)
        {
            return Write(InPath, HKey, LKey, Address, len, s => Array.Copy(InData, 0, s.Memory, Address, len));
        }

        public int YRead(ref byte OutData, short Address, string HKey, string LKey, string InPath)
        {
            byte[] one = new byte[1];
            int ret = YReadEx(one, Address, 1, HKey, LKey, InPath);
            if (ret == 0)
            {
                OutData = one[0];
            }
            return ret;
        }

        public int YWrite(byte InData, short Address, string HKey, string LKey, string InPath)
        {
            return YWriteEx(new byte[] { InData }, Address, 1, HKey, LKey, InPath);
        }

        public int YReadString(ref string OutString, short Address, short len, string HKey, string LKey, string InPath)
        {
            byte[] b = new byte[Math.Max((int)len, 0)];
            int ret = YReadEx(b, Address, len, HKey, LKey, InPath);
            if (ret == 0)
            {
                OutString = Encoding.Default.GetString(b);
            }
            return ret;
        }

        public int YWriteString(string InString, short Address, string HKey, string LKey, string InPath)
        {
            byte[] b = Encoding.Default.GetBytes(InString);
            return YWriteEx(b, Address, (short)b.Length, HKey, LKey, InPath);
        }

        public int SetReadPassword(string W_HKey, string W_LKey, string new_HKey, string new_LKey, string InPath)
        {
            return Write(InPath, W_HKey, W_LKey, 0, 0, s => s.ReadPassword = new string[] { new_HKey, new_LKey });
        }

        public int SetWritePassword(string W_HKey, string W_LKey, string new_HKey, string new_LKey, string InPath)
        {
            return Write(InPath, W_HKey, W_LKey, 0, 0, s => s.WritePassword = new string[] { new_HKey, new_LKey });
        }

        /// <summary>
        /// Keeps new_HKey and new_LKey (8 hex digits each) as the ordinary algorithm's key.
        /// </summary>
        public int SetCal(string W_HKey, string W_LKey, string new_HKey, string new_LKey, string InPath)
        {
            uint h = Convert.ToUInt32(new_HKey, 16);
            uint l = Convert.ToUInt32(new_LKey, 16);
            return Write(InPath, W_HKey, W_LKey, 0, 0, s => s.CalKey = new uint[] { h, l, h, l });
        }

        /// <summary>
        /// R becomes word Word (0 for F1, 1 for F2) of the TEA encryption of (InData, 0).
        /// </summary>
        private static int SetR(int InData, int Word, string InPath)
        {
            return Change(InPath, s =>
            {
                uint[] v = { (uint)InData, 0 };
                Tea(v, s.CalKey, false);
                s.R = (int)v[Word];
            });
        }

        public int sWrite(int InData, string InPath)
        {
            return SetR(InData, 0, InPath);
        }

        public int sWrite_2(int InData, string InPath)
        {
            return SetR(InData, 1, InPath);
        }

        public int sRead(ref int OutData, string InPath)
        {
            return Get(ref OutData, InPath, s => s.R);
        }

        public int sWriteEx(int InData, ref int OutData, string InPath)
        {
            int ret = sWrite(InData, InPath);
            return ret == 0 ? sRead(ref OutData, InPath) : ret;
        }

        public int sWrite_2Ex(int InData, ref int OutData, string InPath)
        {
            int ret = sWrite_2(InData, InPath);
            return ret == 0 ? sRead(ref OutData, InPath) : ret;
        }

        public int sWriteEx_New(int InData, ref int OutData, string InPath)
        {
            return sWriteEx(InData, ref OutData, InPath);
        }

        public int sWrite_2Ex_New(int InData, ref int OutData, string InPath)
        {
            return sWrite_2Ex(InData, ref OutData, InPath);
        }

        public int SetCal_2(string Key, string InPath)
        {
            uint[] k = Words(Key);
            return Change(InPath, s => s.Cal_2Key = k);
        }

        public int SetCal_New(string Key, string InPath)
        {
            uint[] k = Words(Key);
            return Change(InPath, s => s.Cal_NewKey = k);
        }

        public int Cal(byte[] InBuf, byte[] OutBuf, string InPath)
        {
            return Calc(InBuf, OutBuf, InPath, s => s.Cal_2Key);
        }

        public int Cal_New(byte[] InBuf, byte[] OutBuf, string InPath)
        {
            return Calc(InBuf, OutBuf, InPath, s => s.Cal_NewKey);
        }

        /// <summary>
        /// OutBuf's first 8 bytes become the TEA encryption of InBuf's first 8 under the key's Key.
        /// </summary>
        private static int Calc(byte[] InBuf, byte[] OutBuf, string InPath, Func<State, uint[]> Key)
        {
            byte[] result = null;
            int ret = Get(ref result, InPath, s => Crypt(InBuf, Key(s), false));
            if (ret == 0)
            {
                Array.Copy(result, OutBuf, 8);
            }
            return ret;
        }

        public int EncString(string InString, ref string OutString, string InPath)
        {
            return Get(ref OutString, InPath, s => EncHex(InString, s.Cal_2Key));
        }

        public int EncString_New(string InString, ref string OutString, string InPath)
        {
            return Get(ref OutString, InPath, s => EncHex(InString, s.Cal_NewKey));
        }

        /// <summary>
        /// In software what EncString does in a key whose enhanced key one is Key.
        /// </summary>
        public string StrEnc(string InString, string Key)
        {
            return EncHex(InString, Words(Key));
        }

        /// <summary>
        /// Undoes StrEnc and EncString, dropping the 0 padding.
        /// </summary>
        public string StrDec(string InString, string Key)
        {
            byte[] b = Crypt(Hex.Decode(InString), Words(Key), true);
            int len = b.Length;
            while (len > 0 && b[len - 1] == 0)
            {
                len--;
            }
            return Encoding.Default.GetString(b, 0, len);
        }

        /// <summary>
        /// Makes a new SM2 pair and hands it out without storing it.
        /// </summary>
        public int YT_GenKeyPair(ref string PriKey, ref string PubKeyX, ref string PubKeyY, string InPath)
        {
            if (Load(InPath) == null)
            {
                return -1;
            }
            ECKeyPairGenerator generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Sm2, new SecureRandom()));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
            ECPoint q = ((ECPublicKeyParameters)pair.Public).Q.Normalize();
            PriKey = Hex64(((ECPrivateKeyParameters)pair.Private).D);
            PubKeyX = Hex64(q.AffineXCoord.ToBigInteger());
            PubKeyY = Hex64(q.AffineYCoord.ToBigInteger());
            return 0;
        }

        public int Set_SM2_KeyPair(string PriKey, string PubKeyX, string PubKeyY, string sm2UserName, string InPath)
        {
            return Change(InPath, s =>
            {
                s.PriKey = PriKey;
                s.PubKeyX = PubKeyX;
                s.PubKeyY = PubKeyY;
                s.UserName = sm2UserName;
            });
        }

        public int Get_SM2_PubKey(ref string PubKeyX, ref string PubKeyY, ref string sm2UserName, string InPath)
        {
            State s = Load(InPath);
            if (s == null)
            {
                return -1;
            }
            if (s.PriKey == null)
            {
                return -6;
            }
            PubKeyX = s.PubKeyX;
            PubKeyY = s.PubKeyY;
            sm2UserName = s.UserName;
            return 0;
        }

        public int SM2_EncString(string InString, ref string OutString, string InPath)
        {
            State s = Load(InPath);
            if (s == null)
            {
                return -1;
            }
            if (s.PriKey == null)
            {
                return -6;
            }
            ECPoint q = Sm2.Curve.CreatePoint(new BigInteger(s.PubKeyX, 16), new BigInteger(s.PubKeyY, 16));
            SM2Engine engine = new SM2Engine();
            engine.Init(true, new ParametersWithRandom(new ECPublicKeyParameters(q, Sm2), new SecureRandom()));
            byte[] b = Encoding.Default.GetBytes(InString);
            OutString = Hex.ToHexString(engine.ProcessBlock(b, 0, b.Length)).ToUpperInvariant();
            return 0;
        }

        public int SM2_DecString(string InString, ref string OutString, string Pin, string InPath)
        {
            State s = Load(InPath);
            if (s == null)
            {
                return -1;
            }
            if (Pin != s.Pin)
            {
                return -5;
            }
            if (s.PriKey == null)
            {
                return -6;
            }
            try
            {
                SM2Engine engine = new SM2Engine();
                engine.Init(false, new ECPrivateKeyParameters(new BigInteger(s.PriKey, 16), Sm2));
                byte[] b = Hex.Decode(InString);
                OutString = Encoding.Default.GetString(engine.ProcessBlock(b, 0, b.Length));
            }
            catch (Exception)
            {
                return -6;
            }
            return 0;
        }

        public int YtSetPin(string OldPin, string NewPin, string InPath)
        {
            State s = Load(InPath);
            if (s == null)
            {
                return -1;
            }
            if (OldPin != s.Pin)
            {
                return -5;
            }
            s.Pin = NewPin;
            Save(s);
            return 0;
        }

        public int SetHidOnly(bool IsHidOnly, string InPath)
        {
            return Change(InPath, s => s.HidOnly = IsHidOnly);
        }

        public int SetUReadOnly(string InPath)
        {
            return Change(InPath, s => s.UReadOnly = true);
        }

        public int ReSet(string InPath)
        {
            State s = Load(InPath);
            if (s == null)
            {
                return -1;
            }
            Save(new State { ID_1 = s.ID_1, ID_2 = s.ID_2, ChipID = s.ChipID, ProduceDate = s.ProduceDate, File = s.File });
            return 0;
        }
    }
}
