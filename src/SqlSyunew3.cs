using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;
namespace SQLSyunew3
{
    /// <summary>
    /// Each function wraps one SoftKey call for SQL. Functions that return device data instead of a
    /// status leave the status in LastError, so callers read get_LastError afterwards to tell a
    /// real 0 or empty result from a failure.
    /// </summary>
    public class SqlSyunew3
    {
        /// <summary>
        /// These statics are shared by every caller in the app domain, not kept per session.
        /// Multi-call sequences (SetBuf then YWriteEx, YReadEx then GetBuf, SetEncBuf then Cal then
        /// GetEncBuf, StarGenKeyPair then get_Gen*) see whatever the latest call from anyone left
        /// behind.
        /// </summary>
        static SqlInt32 LastError = 0;
        static SoftKey YtSoftKey = new SoftKey();
        /// <summary>
        /// 512 bytes, which is why SetBuf and GetBuf accept only positions 0 to 511.
        /// </summary>
        static byte[] g_buf = new byte[512];
        /// <summary>
        /// 8-byte input block for Cal and Cal_New, filled one byte per call through SetEncBuf.
        /// </summary>
        static byte[] g_Encbuf = new byte[8];
        /// <summary>
        /// 8-byte result block of Cal and Cal_New, read back one byte per call through GetEncBuf.
        /// </summary>
        static byte[] g_Decbuf = new byte[8];

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 get_LastError()
        {
            // Holds the status of the latest wrapper call from any caller, not necessarily the
            // caller's own previous call.
            return LastError;
        }


        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString FindPort(SqlInt32 start)
        {
            string outIDArray = null;
            // start.Value throws SqlNullValueException on SQL NULL, so a NULL argument becomes a
            // query error and LastError keeps its old value. The same holds for every .Value in
            // this class.
            LastError = YtSoftKey.FindPort(start.Value, ref outIDArray);
            return new SqlString(outIDArray);
        }


        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString FindPort_2(SqlInt32 start, SqlInt32 in_data, SqlInt32 verf_data)
        {
            string outIDArray = null;
            LastError = YtSoftKey.FindPort_2(start.Value, in_data.Value, verf_data.Value, ref outIDArray);
            return new SqlString(outIDArray);
        }


        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString FindPort_3(SqlInt32 start, SqlInt32 in_data, SqlInt32 verf_data)
        {
            string outIDArray = null;
            LastError = YtSoftKey.FindPort_3(start.Value, in_data.Value, verf_data.Value, ref outIDArray);
            return new SqlString(outIDArray);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 GetID_1(SqlString KeyPath)
        {
            int Id0 = 0;
            int Id1 = 0;
            // GetID_1 and GetID_2 each call GetID and keep one half, so reading both IDs queries
            // the key twice.
            LastError = YtSoftKey.GetID(ref Id0, ref Id1, KeyPath.Value);
            return new SqlInt32(Id0);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 GetID_2(SqlString KeyPath)
        {
            int Id0 = 0;
            int Id1 = 0;
            LastError = YtSoftKey.GetID(ref Id0, ref Id1, KeyPath.Value);
            return new SqlInt32(Id1);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 GetVersion(SqlString KeyPath)
        {
            short pwVersion = 0;
            LastError = YtSoftKey.NT_GetIDVersion(ref pwVersion, KeyPath.Value);
            // The 16-bit version widens to SqlInt32 with its sign kept.
            return new SqlInt32(pwVersion);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 GetVersionEx(SqlString KeyPath)
        {
            short pwVersion = 0;
            LastError = YtSoftKey.NT_GetVersionEx(ref pwVersion, KeyPath.Value);
            return new SqlInt32(pwVersion);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 SetReadPassword(SqlString W_hkey, SqlString W_lkey, SqlString new_hkey, SqlString new_lkey, SqlString KeyPath)
        {
            LastError = YtSoftKey.SetReadPassword(W_hkey.Value, W_lkey.Value, new_hkey.Value, new_lkey.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 SetWritePassword(SqlString W_hkey, SqlString W_lkey, SqlString new_hkey, SqlString new_lkey, SqlString KeyPath)
        {
            LastError = YtSoftKey.SetWritePassword(W_hkey.Value, W_lkey.Value, new_hkey.Value, new_lkey.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 sWriteEx_New(SqlInt32 in_data, SqlString KeyPath)
        {
            int out_data = 0;
            LastError = YtSoftKey.sWriteEx_New(in_data.Value, ref out_data, KeyPath.Value);
            // out_data stays 0 if the call leaves it untouched, so a 0 result needs get_LastError
            // to be read correctly.
            return new SqlInt32(out_data);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 sWrite_2Ex_New(SqlInt32 in_data, SqlString KeyPath)
        {
            int out_data = 0;
            LastError = YtSoftKey.sWrite_2Ex_New(in_data.Value, ref out_data, KeyPath.Value);
            return new SqlInt32(out_data);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 sWriteEx(SqlInt32 InData, SqlString KeyPath)
        {
            int OutData = 0;
            LastError = YtSoftKey.sWriteEx(InData.Value, ref OutData, KeyPath.Value);
            return new SqlInt32(OutData);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 sWrite_2Ex(SqlInt32 InData, SqlString KeyPath)
        {
            int OutData = 0;
            LastError = YtSoftKey.sWrite_2Ex(InData.Value, ref OutData, KeyPath.Value);
            return new SqlInt32(OutData);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 sRead(SqlString KeyPath)
        {
            int OutData = 0;
            LastError = YtSoftKey.sRead(ref OutData, KeyPath.Value);
            return new SqlInt32(OutData);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 sWrite(SqlInt32 InData, SqlString KeyPath)
        {
            LastError = YtSoftKey.sWrite(InData.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 sWrite_2(SqlInt32 InData, SqlString KeyPath)
        {
            LastError = YtSoftKey.sWrite_2(InData.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 YReadEx(SqlInt16 Address //开始地址
                                            , SqlInt16 len //长度
                                           , SqlString HKey //高位key
                                            , SqlString LKey//低位key
                                            , SqlString KeyPath)//关键字 默认""
        {
            // The result lands in the shared g_buf and is read afterwards with GetBuf, one byte
            // per call.
            LastError = YtSoftKey.YReadEx(g_buf, Address.Value, len.Value, HKey.Value, LKey.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlBinary YReadExByBin(SqlInt16 Address //开始地址
                                            , SqlInt16 len//长度
                                           , SqlString HKey //高位key
                                            , SqlString LKey//低位key
                                            , SqlString KeyPath)//关键字 默认""
        {
            // Sized exactly len bytes; a negative len throws OverflowException here before the key
            // is touched. The buffer starts zero-filled and is returned even when the read fails.
            byte[] buffer = new byte[len.Value];
            LastError = YtSoftKey.YReadEx(buffer, Address.Value, len.Value, HKey.Value, LKey.Value, KeyPath.Value);
            return new SqlBinary(buffer);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlByte YRead(SqlInt16 Address//开始地址
                                            , SqlString HKey//高位key
                                            , SqlString LKey//低位key
                                            , SqlString KeyPath)//关键字 默认""
        {
            byte OneByte = 0;
            LastError = YtSoftKey.YRead(ref OneByte, Address.Value, HKey.Value, LKey.Value, KeyPath.Value);
            return new SqlByte(OneByte);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlByte GetBuf(SqlInt32 pos)//输出缓冲区512个字节从0到511必须考虑清楚
        {
            LastError = 0;
            // If pos is NULL, both comparisons give SqlBoolean.Null and the condition counts as
            // false, so pos.Value below throws instead of returning -198.
            if ((pos > 511) || (pos < 0))
            {
                // -198 marks an out-of-range read position, -199 an out-of-range write position.
                LastError = -198;
                return new SqlByte(0);
            }

            return g_buf[pos.Value];
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 YWriteEx(SqlInt16 Address //开始地址
                                        , SqlInt16 len//长度
                                       , SqlString HKey //高位key
                                        , SqlString LKey//低位key
                                        , SqlString KeyPath)//关键字 默认""
        {
            // Writes len bytes taken from the shared g_buf, which has to be filled through SetBuf
            // first.
            LastError = YtSoftKey.YWriteEx(g_buf, Address.Value, len.Value, HKey.Value, LKey.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 YWriteExByBin(byte[] bin//Sql中传入方式 select ditname,cast(dit as varbinary) from dit 用Cast变换类型
                                        , SqlInt16 Address //开始地址
                                        , SqlInt16 len//长度
                                       , SqlString HKey //高位key
                                        , SqlString LKey//低位key
                                        , SqlString KeyPath)//关键字 默认""
        {
            // Writes straight from the passed bytes and leaves g_buf untouched.
            LastError = YtSoftKey.YWriteEx(bin, Address.Value, len.Value, HKey.Value, LKey.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 YWrite(SqlByte inData//单个写入字节
                                        , SqlInt16 Address//开始地址
                                        , SqlString HKey//高位key
                                        , SqlString LKey//低位key
                                        , SqlString KeyPath)//关键字 默认""
        {
            LastError = YtSoftKey.YWrite(inData.Value, Address.Value, HKey.Value, LKey.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 SetBuf(SqlInt32 pos, SqlByte Data)
        {
            LastError = 0;

            if ((pos > 511) || (pos < 0))
            {
                LastError = -199;
                return LastError;
            }

            g_buf[pos.Value] = Data.Value;
            // LastError was already cleared to 0 above, so success is reported both ways.
            return 0;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString YReadString(SqlInt16 Address //开始地址
                                        , SqlInt16 len//长度
                                       , SqlString HKey //高位key
                                        , SqlString LKey//低位key
                                        , SqlString KeyPath)//关键字 默认""
        {
            string outString = "";
            LastError = YtSoftKey.YReadString(ref outString, Address.Value, len.Value, HKey.Value, LKey.Value, KeyPath.Value);
            return new SqlString(outString);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 YWriteString(SqlString InString//可以包含任何字符
                                        , SqlInt16 Address //开始地址
                                       , SqlString HKey //高位key
                                        , SqlString LKey//低位key
                                        , SqlString KeyPath)//关键字 默认""
        {
            LastError = YtSoftKey.YWriteString(InString.Value, Address.Value, HKey.Value, LKey.Value, KeyPath.Value);
            return LastError;
        }


        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 SetCal_2(SqlString Key, SqlString KeyPath)
        {
            LastError = YtSoftKey.SetCal_2(Key.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString EncString(SqlString InString, SqlString KeyPath)
        {
            string OutString = "";
            LastError = YtSoftKey.EncString(InString.Value, ref OutString, KeyPath.Value);
            return new SqlString(OutString);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 Cal(SqlString KeyPath)
        {
            // Takes its input from g_Encbuf and overwrites g_Decbuf. Fill the input with SetEncBuf
            // before this call and read the result with GetEncBuf after it.
            LastError = YtSoftKey.Cal(g_Encbuf, g_Decbuf, KeyPath.Value);
            return LastError;
        }


        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlBinary CalByBin(byte[] bin//这个bin就是g_Encbuf ,返回的bin就是g_Decbuf方便区分所以通过bin参数传入
                                        , SqlString KeyPath)//关键字 默认""
        {
            // The result is always 8 bytes, matching g_Decbuf. The input is used as passed and its
            // length is not checked here.
            byte[] buffer = new byte[8];
            LastError = YtSoftKey.Cal(bin, buffer, KeyPath.Value);
            return new SqlBinary(buffer);
        }


        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 SetCal_New(SqlString Key, SqlString KeyPath)
        {
            LastError = YtSoftKey.SetCal_New(Key.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString EncString_New(SqlString InString, SqlString KeyPath)
        {
            string OutString = "";
            LastError = YtSoftKey.EncString_New(InString.Value, ref OutString, KeyPath.Value);
            return new SqlString(OutString);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 Cal_New(SqlString KeyPath)
        {
            LastError = YtSoftKey.Cal_New(g_Encbuf, g_Decbuf, KeyPath.Value);
            return LastError;
        }


        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlBinary Cal_NewByBin(byte[] bin//这个bin就是g_Encbuf ,返回的bin就是g_Decbuf方便区分所以通过bin参数传入
                                        , SqlString KeyPath)//关键字 默认""
        {
            byte[] buffer = new byte[8];
            LastError = YtSoftKey.Cal_New(bin, buffer, KeyPath.Value);
            return new SqlBinary(buffer);
        }


        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString StrEnc(SqlString InString, SqlString Key)
        {
            // StrEnc returns the string, not a status, so LastError is cleared beforehand. A
            // failure here can only surface as an exception.
            LastError = 0;
            return new SqlString(YtSoftKey.StrEnc(InString.Value, Key.Value));
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString StrDec(SqlString InString, SqlString Key)
        {
            LastError = 0;
            return new SqlString(YtSoftKey.StrDec(InString.Value, Key.Value));
        }

        //设置加密缓冲区数据
        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 SetEncBuf(SqlInt32 pos, SqlByte Data)
        {
            LastError = 0;
            if ((pos > 7) || (pos < 0))
            {
                LastError = -199;
                return LastError;
            }

            g_Encbuf[pos.Value] = Data.Value;
            return 0;
        }
        /// <summary>
        /// 获取输出数据缓冲区数据
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlByte GetEncBuf(SqlInt32 pos)
        {
            LastError = 0;
            if ((pos > 7) || (pos < 0))
            {
                LastError = -198;
                return new SqlByte(0);
            }

            // Reads g_Decbuf, the output of Cal or Cal_New, not g_Encbuf, which SetEncBuf fills.
            return g_Decbuf[pos.Value];
        }


        /// <summary>
        /// Filled only by StarGenKeyPair and read back by get_GenPriKey, get_GenPubKeyX and
        /// get_GenPubKeyY. They are null until StarGenKeyPair has run.
        /// </summary>
        static string sPubKeyX;
        static string sPubKeyY;
        static string sPriKey;
        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString GetPubKeyX(SqlString KeyPath)
        {
            // These locals shadow the static fields of the same name, so reading the key's stored
            // public key never overwrites a generated key pair.
            string sPubKeyX = "";
            string sPubKeyY = "";
            string sSm2_UserName = "";
            LastError = YtSoftKey.Get_SM2_PubKey(ref sPubKeyX, ref sPubKeyY, ref sSm2_UserName, KeyPath.Value);
            return new SqlString(sPubKeyX);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString GetPubKeyY(SqlString KeyPath)
        {
            string sPubKeyX = "";
            string sPubKeyY = "";
            string sSm2_UserName = "";
            // GetPubKeyX, GetPubKeyY and GetSm2UserName each fetch all three values from the key
            // and keep one, so reading all three means three round trips.
            LastError = YtSoftKey.Get_SM2_PubKey(ref sPubKeyX, ref sPubKeyY, ref sSm2_UserName, KeyPath.Value);
            return new SqlString(sPubKeyY);
        }
        /// <summary>
        /// 获取返回的私钥
        /// </summary>
        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString get_GenPriKey()
        {
            return new SqlString(sPriKey);
        }
        /// <summary>
        /// 获取返回的公钥 X
        /// </summary>
        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString get_GenPubKeyX()
        {
            return new SqlString(sPubKeyX);
        }

        /// <summary>
        /// 获取返回的公钥 y
        /// </summary>
        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString get_GenPubKeyY()
        {
            return new SqlString(sPubKeyY);
        }


        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 StarGenKeyPair(SqlString KeyPath)
        {
            // Stores the new pair in the shared statics instead of returning it. The three
            // get_Gen* functions then hand it to any caller until the next generation.
            LastError = YtSoftKey.YT_GenKeyPair(ref sPriKey, ref sPubKeyX, ref sPubKeyY, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString SM2_EncString(SqlString InString, SqlString KeyPath)
        {

            string OutString = "";
            LastError = YtSoftKey.SM2_EncString(InString.Value, ref OutString, KeyPath.Value);
            return new SqlString(OutString);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString SM2_DecString(SqlString InString, SqlString Pin, SqlString KeyPath)
        {
            string OutString = "";
            LastError = YtSoftKey.SM2_DecString(InString.Value, ref OutString, Pin.Value, KeyPath.Value);
            return new SqlString(OutString);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 YtSetPin(SqlString OldPin, SqlString NewPin, SqlString KeyPath)
        {
            LastError = YtSoftKey.YtSetPin(OldPin.Value, NewPin.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 Set_SM2_KeyPair(SqlString PriKey, SqlString PubKeyX, SqlString PubKeyY, SqlString sm2UserName, SqlString KeyPath)
        {
            LastError = YtSoftKey.Set_SM2_KeyPair(PriKey.Value, PubKeyX.Value, PubKeyY.Value, sm2UserName.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString GetSm2UserName(SqlString KeyPath)
        {
            string sPubKeyX = "";
            string sPubKeyY = "";
            string sSm2_UserName = "";
            LastError = YtSoftKey.Get_SM2_PubKey(ref sPubKeyX, ref sPubKeyY, ref sSm2_UserName, KeyPath.Value);
            return new SqlString(sSm2_UserName);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString GetChipID(SqlString KeyPath)
        {
            string pChipIDString = "";
            LastError = YtSoftKey.GetChipID(ref pChipIDString, KeyPath.Value);
            return new SqlString(pChipIDString);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 SetUReadOnly(SqlString KeyPath)
        {
            LastError = YtSoftKey.SetUReadOnly(KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 SetHidOnly(SqlBoolean IsHidOnly, SqlString KeyPath)
        {
            LastError = YtSoftKey.SetHidOnly(IsHidOnly.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 SetID(SqlString Seed, SqlString KeyPath)
        {
            LastError = YtSoftKey.SetID(Seed.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 SetCal(SqlString Old_hkey, SqlString Old_lkey, SqlString new_hkey, SqlString new_lkey, SqlString KeyPath)
        {
            LastError = YtSoftKey.SetCal(Old_hkey.Value, Old_lkey.Value, new_hkey.Value, new_lkey.Value, KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString GetProduceDate(SqlString KeyPath)
        {
            string sProduceDate = "";
            LastError = YtSoftKey.GetProduceDate(ref sProduceDate, KeyPath.Value);
            return new SqlString(sProduceDate);
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 ReSet(SqlString KeyPath)
        {
            LastError = YtSoftKey.ReSet(KeyPath.Value);
            return LastError;
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlString IntToHex(SqlInt32 InData)
        {
            // Hex without prefix or padding, negatives in two's complement: 255 gives "FF", -1
            // gives "FFFFFFFF".
            return new SqlString(InData.Value.ToString("X"));
        }

        [Microsoft.SqlServer.Server.SqlFunction]
        public static SqlInt32 lstrlenA(SqlString InString)
        {
            return new SqlInt32(SoftKey.lstrlenA(InString.Value));
        }
    }

    #region 库函数中需要的结构体
    /// <summary>
    /// 4+2+2+8 = 16 bytes, held as raw byte arrays so the struct marshals with no padding between
    /// the parts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GUID
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Data1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Data2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Data3;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Data4;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HIDD_ATTRIBUTES
    {
        /// <summary>
        /// Windows HID structure. Size has to hold the struct's byte size before it is passed to
        /// the HID API.
        /// </summary>
        public Int32 Size;
        public ushort VendorID;
        public ushort ProductID;
        public ushort VersionNumber;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HIDP_CAPS
    {
        public Int16 Usage;
        public Int16 UsagePage;
        public Int16 InputReportByteLength;
        public Int16 OutputReportByteLength;
        public Int16 FeatureReportByteLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Int16[] Reserved;
        public Int16 NumberLinkCollectionNodes;
        public Int16 NumberInputButtonCaps;
        public Int16 NumberInputValueCaps;
        public Int16 NumberInputDataIndices;
        public Int16 NumberOutputButtonCaps;
        public Int16 NumberOutputValueCaps;
        public Int16 NumberOutputDataIndices;
        public Int16 NumberFeatureButtonCaps;
        public Int16 NumberFeatureValueCaps;
        public Int16 NumberFeatureDataIndices;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVICE_INTERFACE_DETAIL_DATA
    {
        /// <summary>
        /// cbSize must be set to the size SetupAPI expects before the call. DevicePath holds at
        /// most 255 bytes.
        /// </summary>
        public Int32 cbSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public Byte[] DevicePath;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVINFO_DATA
    {
        /// <summary>
        /// cbSize must be set to the struct size before SetupAPI fills it.
        /// </summary>
        public Int32 cbSize;
        public GUID ClassGuid;
        public Int32 DevInst;
        public Int32 Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_INTERFACE_DEVICE_DATA
    {
        public Int32 cbSize;
        public GUID InterfaceClassGuid;
        public Int32 Flags;
        public Int32 Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_INTERFACE_DEVICE_DATA_64
    {
        /// <summary>
        /// Int64 here makes this variant 8+16+4+4 = 32 bytes, against 4+16+4+4 = 28 for
        /// SP_INTERFACE_DEVICE_DATA.
        /// </summary>
        public Int64 cbSize;
        public GUID InterfaceClassGuid;
        public Int32 Flags;
        public Int32 Reserved;
    }

    #endregion 库函数中需要的结构体
}
