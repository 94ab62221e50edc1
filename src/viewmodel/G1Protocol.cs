/*
 * Builds and parses the fixed-layout byte frames exchanged with the dock: two marker bytes, a
 * command byte whose 0x80 bit marks a set command, a DKSYS item byte, a two-byte little-endian
 * payload length and then the payload. Read requests are prebuilt six-byte arrays with zero
 * length, while set requests are built per call with their values appended. An incoming frame can
 * be classified with AnalsysIsFrame, AnalsysIsSetBuffer and AnalsysBuffer, then handed to the
 * matching AnalsysBufferToGet method, which checks header, item and declared length before filling
 * its ref argument. No state is kept between calls.
 */
namespace G1Protocol
{
    internal class G1Protocol
    {
        /// <summary>
        /// Header size: bytes 0 to 5 hold the marker, command, item and length, the payload starts
        /// at this offset, and every parser that checks size rejects anything shorter.
        /// </summary>
        public const int DEF_PROTOCOL_HEAD_LEN = 6;

        /// <summary>
        /// Item codes carried in byte 3 of every frame; the numeric values are what goes on the
        /// wire, so renumbering them changes the protocol.
        /// </summary>
        public enum DKSYS
        {
            /// <summary>
            /// 重启
            /// </summary>
            DKSYS_REBOOT = 0,

            /// <summary>
            /// 型号
            /// </summary>
            DKSYS_MODEL = 1,

            /// <summary>
            /// 硬件版本
            /// </summary>
            DKSYS_HW = 2,

            /// <summary>
            /// 软件版本
            /// </summary>
            DKSYS_SW = 3,

            /// <summary>
            /// 厂商
            /// </summary>
            DKSYS_VP = 4,

            /// <summary>
            /// 定时参数
            /// </summary>
            DKSYS_TIMER_PARAM = 5,

            /// <summary>
            /// Typec工作模式
            /// </summary>
            DKSYS_TYPEC_MODE = 6,

            /// <summary>
            /// 负载模式
            /// </summary>
            DKSYS_INLOAD_MODE = 7,
        }

        /// <summary>
        /// PowerDock负载模式
        /// </summary>
        public enum INLOAD_MODE
        {
            /// <summary>
            /// 负载关闭
            /// </summary>
            INLOAD_MODE_OFF = 0,

            /// <summary>
            /// 负载型支持SNK模式检测
            /// </summary>
            INLOAD_MODE_SNK_EN = 1,

            /// <summary>
            /// 负载型支持DRP模式检测
            /// </summary>
            INLOAD_MODE_DRP_EN = 2,

            /// <summary>
            /// 负载型支持ALL模式检测
            /// </summary>
            INLOAD_MODE_ALL_EN = 3,
        }

        /// <summary>
        /// Values 0 to 3 fit the single payload byte of the role frames, but
        /// ProtoBufferSetPowerRole takes a raw byte rather than this enum.
        /// </summary>
        public enum TC_MODE
        {
            TC_MODE_OFF = 0,
            TC_MODE_SNK = 1,
            TC_MODE_SRC = 2,
            TC_MODE_DRP = 3
        }


        /// <summary>
        /// Command byte 0x81 has the 0x80 bit set, so AnalsysIsSetBuffer classes this request as a
        /// set frame; length 0 makes it exactly six bytes. AnalsysBufferToGetRebootAck expects 0x01
        /// in byte 2 of the reply.
        /// </summary>
        public static readonly byte[] ProtoBufferReboot = new byte[]
        {
            0x75, 0x68, 0x81, (byte)DKSYS.DKSYS_REBOOT, 0, 0
        };

        /// <summary>
        /// Read requests share one layout: command 0x01 with the 0x80 bit clear, the item in byte 3
        /// and zero length. readonly fixes only the field, not the array contents, so writing into
        /// one of these arrays changes every later request sent from it.
        /// </summary>
        public static readonly byte[] ProtoBufferGetModel = new byte[]
        {
            0x75, 0x68, 0x01, (byte)DKSYS.DKSYS_MODEL, 0, 0
        };

        public static readonly byte[] ProtoBufferGetHwVer = new byte[]
        {
            0x75, 0x68, 0x01, (byte)DKSYS.DKSYS_HW, 0, 0
        };

        public static readonly byte[] ProtoBufferGetSwVer = new byte[]
        {
            0x75, 0x68, 0x01, (byte)DKSYS.DKSYS_SW, 0, 0
        };

        public static readonly byte[] ProtoBufferGetVpVer = new byte[]
        {
            0x75, 0x68, 0x01, (byte)DKSYS.DKSYS_VP, 0, 0
        };

        public static readonly byte[] ProtoBufferGetDuration = new byte[]
        {
            0x75, 0x68, 0x01, (byte)DKSYS.DKSYS_TIMER_PARAM,0, 0
        };

        public static readonly byte[] ProtoBufferGetPowerRole = new byte[]
        {
            0x75, 0x68, 0x01, (byte)DKSYS.DKSYS_TYPEC_MODE, 0, 0
        };

        public static readonly byte[] ProtoBufferGetInload = new byte[]
        {
            0x75, 0x68, 0x01, (byte)DKSYS.DKSYS_INLOAD_MODE, 0, 0
        };

        /// <summary>
        /// 设置时间定时缓冲区
        /// </summary>
        public static byte[] ProtoBufferSetDuration(byte on, byte off)
        {
            // Length bytes 0x02, 0x00 declare a two-byte payload, giving an 8-byte frame with on
            // then off, the order AnalsysBufferToGetDuration reads them back.
            return new byte[] { 0x75, 0x68, 0x81, (byte)DKSYS.DKSYS_TIMER_PARAM, 0x02, 0, on, off };
        }

        /// <summary>
        /// 设置typec角色
        /// </summary>
        public static byte[] ProtoBufferSetPowerRole(byte role)
        {
            // Length 0x01, 0x00 declares one payload byte, giving a 7-byte frame; role goes out as
            // passed, any value 0 to 255.
            return new byte[] { 0x75, 0x68, 0x81, (byte)DKSYS.DKSYS_TYPEC_MODE, 0x01, 0, role };
        }

        /// <summary>
        /// 设置负载模式
        /// </summary>
        public static byte[] ProtoBufferSetInload(byte inload)
        {
            // Same 7-byte layout as the role setter, with the inload byte as the only payload.
            return new byte[] { 0x75, 0x68, 0x81, (byte)DKSYS.DKSYS_INLOAD_MODE, 0x01, 0, inload };
        }



        /// <summary>
        /// 解析非当前协议头的包头
        /// </summary>
        public static bool AnalsysIsFrame(byte[] buffer, int size)
        {
            // Only the size and the two marker bytes are checked here; command, item and declared
            // length are left to the specific parsers.
            if (size < DEF_PROTOCOL_HEAD_LEN)
            {
                return false;
            }

            if ((buffer[0] != 0x75) || (buffer[1] != 0x68))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 解析是否是设置命令
        /// </summary>
        public static bool AnalsysIsSetBuffer(byte[] buffer, int size)
        {
            // Reads byte 2 without a size check, so it expects a buffer already accepted by
            // AnalsysIsFrame. Any command byte with the 0x80 bit counts: 0x81 is a set frame, 0x01
            // is not.
            if ((buffer[2] & 0x80) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 解包：类型
        /// </summary>
        public static bool AnalsysBuffer(ref DKSYS type, byte[] buffer, int size)
        {
            // Only size is checked, not the marker, so AnalsysIsFrame should run first. A byte
            // with no DKSYS member still casts and returns true, e.g. 9 becomes (DKSYS)9.
            if (size < DEF_PROTOCOL_HEAD_LEN)
            {
                return false;
            }

            type = (DKSYS)buffer[3];
            return true;
        }

        /// <summary>
        /// 解析重启请求回应包
        /// </summary>
        public static bool AnalsysBufferToGetRebootAck(byte[] buffer, int size)
        {
            // Accepts the reply only when byte 2 is exactly 0x01, byte 3 is the reboot item and
            // the declared length equals the bytes after the header; any payload is not read.
            if (size < DEF_PROTOCOL_HEAD_LEN)
            {
                return false;
            }

            if ((buffer[0] != 0x75) || (buffer[1] != 0x68))
            {
                return false;
            }
            else if ((buffer[2] != 0x01) || (buffer[3] != (byte)DKSYS.DKSYS_REBOOT))
            {
                return false;
            }

            // 长度不符合
            if ((buffer[4] + (buffer[5] << 8)) != (size - DEF_PROTOCOL_HEAD_LEN))
            {
                return false;
            }
            return true;
        }

        #region 解析格式化的数据包

        /// <summary>
        /// 解析读取型号包
        /// </summary>
        public static bool AnalsysBufferToGetModel(ref string model, byte[] buffer, int size)
        {
            // size, not buffer.Length, marks the frame end, so a larger receive buffer can be
            // passed as long as size does not exceed it. On any failed check model keeps its old
            // value and false is returned.
            if (size < DEF_PROTOCOL_HEAD_LEN)
            {
                return false;
            }

            if ((buffer[0] != 0x75) || (buffer[1] != 0x68))
            {
                return false;
            }
            else if ((buffer[2] != 0x01) || (buffer[3] != (byte)DKSYS.DKSYS_MODEL))
            {
                return false;
            }

            // 长度不符合
            int length = (buffer[4] + (buffer[5] << 8));
            // Length is little-endian: bytes 4 and 5 of 0x04, 0x00 give 4, which matches only when
            // size is 10, so trailing or missing bytes fail.
            if (length != (size - DEF_PROTOCOL_HEAD_LEN))
            {
                return false;
            }

            // The payload is copied out and decoded as ASCII; zero length yields an empty string,
            // and bytes above 0x7F decode as '?'.
            byte[] modelName = new byte[length];
            for (int i = 0; i < length; i++)
            {
                modelName[i] = buffer[i + DEF_PROTOCOL_HEAD_LEN];
            }
            model = System.Text.Encoding.ASCII.GetString(modelName, 0, length);
            return true;
        }

        /// <summary>
        /// 解析获取硬件基版号
        /// </summary>
        public static bool AnalsysBufferToGetHwVer(ref string hwver, byte[] buffer, int size)
        {

            // Same checks and ASCII decoding as AnalsysBufferToGetModel, with the hardware item
            // required in byte 3; hwver keeps its old value on failure.
            if (size < DEF_PROTOCOL_HEAD_LEN)
            {
                return false;
            }

            if ((buffer[0] != 0x75) || (buffer[1] != 0x68))
            {
                return false;
            }
            else if ((buffer[2] != 0x01) || (buffer[3] != (byte)DKSYS.DKSYS_HW))
            {
                return false;
            }

            // 长度不符合
            int length = (buffer[4] + (buffer[5] << 8));
            if (length != (size - DEF_PROTOCOL_HEAD_LEN))
            {
                return false;
            }

            byte[] tmpHwVer = new byte[length];
            for (int i = 0; i < length; i++)
            {
                tmpHwVer[i] = buffer[i + DEF_PROTOCOL_HEAD_LEN];
            }
            hwver = System.Text.Encoding.ASCII.GetString(tmpHwVer, 0, length);
            return true;
        }

        /// <summary>
        /// 解析获取软件版本号
        /// </summary>
        public static bool AnalsysBufferToGetSwVer(ref string swver, byte[] buffer, int size)
        {
            // Same checks and ASCII decoding as AnalsysBufferToGetModel, with the software item
            // required in byte 3; swver is untouched on failure.
            if (size < DEF_PROTOCOL_HEAD_LEN)
            {
                return false;
            }

            if ((buffer[0] != 0x75) || (buffer[1] != 0x68))
            {
                return false;
            }
            else if ((buffer[2] != 0x01) || (buffer[3] != (byte)DKSYS.DKSYS_SW))
            {
                return false;
            }

            // 长度不符合
            int length = (buffer[4] + (buffer[5] << 8));
            if (length != (size - DEF_PROTOCOL_HEAD_LEN))
            {
                return false;
            }
            byte[] tmpSwVer = new byte[length];
            for (int i = 0; i < length; i++)
            {
                tmpSwVer[i] = buffer[i + DEF_PROTOCOL_HEAD_LEN];
            }
            swver = System.Text.Encoding.ASCII.GetString(tmpSwVer, 0, length);
            return true;
        }

        /// <summary>
        /// 解析获取设备厂商信息
        /// </summary>
        public static bool AnalsysBufferToGetVpVer(ref string vpver, byte[] buffer, int size)
        {
            // Same checks and ASCII decoding as AnalsysBufferToGetModel, with the DKSYS_VP item
            // required in byte 3; vpver is untouched on failure.
            if (size < DEF_PROTOCOL_HEAD_LEN)
            {
                return false;
            }

            if ((buffer[0] != 0x75) || (buffer[1] != 0x68))
            {
                return false;
            }
            else if ((buffer[2] != 0x01) || (buffer[3] != (byte)DKSYS.DKSYS_VP))
            {
                return false;
            }

            // 长度不符合
            int length = (buffer[4] + (buffer[5] << 8));
            if (length != (size - DEF_PROTOCOL_HEAD_LEN))
            {
                return false;
            }
            byte[] temVpver = new byte[length];
            for (int i = 0; i < length; i++)
            {
                temVpver[i] = buffer[i + DEF_PROTOCOL_HEAD_LEN];
            }
            vpver = System.Text.Encoding.ASCII.GetString(temVpver, 0, length);
            return true;
        }

        /// <summary>
        /// 解析获取设置的工作时间
        /// </summary>
        public static bool AnalsysBufferToGetDuration(ref int on, ref int off, byte[] buffer, int size)
        {
            if (size < DEF_PROTOCOL_HEAD_LEN)
            {
                return false;
            }

            if ((buffer[0] != 0x75) || (buffer[1] != 0x68))
            {
                return false;
            }
            else if ((buffer[2] != 0x01) || (buffer[3] != (byte)DKSYS.DKSYS_TIMER_PARAM))
            {
                return false;
            }

            // 长度不符合
            int length = (buffer[4] + (buffer[5] << 8));
            if (length != (size - DEF_PROTOCOL_HEAD_LEN))
            {
                return false;
            }

            // Header and length may agree yet still be rejected here, e.g. size 9 with a declared
            // length of 3; only a two-byte payload is accepted.
            if (length != 2)
            {
                return false;
            }
            // Each byte widens to an int in 0 to 255; on is the first payload byte and off the
            // second, matching ProtoBufferSetDuration.
            on = buffer[DEF_PROTOCOL_HEAD_LEN];
            off = buffer[DEF_PROTOCOL_HEAD_LEN + 1];
            return true;
        }

        /// <summary>
        /// 解析获取设置的Typec角色
        /// </summary>
        public static bool AnalsysBufferToGetPowerRole(ref int role, byte[] buffer, int size)
        {
            if (size < DEF_PROTOCOL_HEAD_LEN)
            {
                return false;
            }

            if ((buffer[0] != 0x75) || (buffer[1] != 0x68))
            {
                return false;
            }
            else if ((buffer[2] != 0x01) || (buffer[3] != (byte)DKSYS.DKSYS_TYPEC_MODE))
            {
                return false;
            }

            // 长度不符合
            int length = (buffer[4] + (buffer[5] << 8));
            if (length != (size - DEF_PROTOCOL_HEAD_LEN))
            {
                return false;
            }

            // Exactly one payload byte is required, so size must be 7.
            if (length != 1)
            {
                return false;
            }

            // The raw byte is returned without checking it against TC_MODE, so a value such as 7
            // comes back as 7.
            role = buffer[DEF_PROTOCOL_HEAD_LEN];
            return true;
        }

        /// <summary>
        /// 解析获取负载模式
        /// </summary>
        public static bool AnalsysBufferToGetInloadValue(ref int value, byte[] buffer, int size)
        {
            if (size < DEF_PROTOCOL_HEAD_LEN)
            {
                return false;
            }

            if ((buffer[0] != 0x75) || (buffer[1] != 0x68))
            {
                return false;
            }
            else if ((buffer[2] != 0x01) || (buffer[3] != (byte)DKSYS.DKSYS_INLOAD_MODE))
            {
                return false;
            }

            // 长度不符合
            int length = (buffer[4] + (buffer[5] << 8));
            if (length != (size - DEF_PROTOCOL_HEAD_LEN))
            {
                return false;
            }

            // Exactly one payload byte is required, so size must be 7.
            if (length != 1)
            {
                return false;
            }

            // Returned as is, not checked against INLOAD_MODE; value is untouched if any earlier
            // check fails.
            value = buffer[DEF_PROTOCOL_HEAD_LEN];
            return true;
        }


        #endregion
    }
}
