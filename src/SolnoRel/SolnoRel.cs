using System;
using System.Text;

namespace SolnoRel
{
    /// <summary>
    /// Общее исключение
    /// The general exception
    /// </summary>
    public class error:ApplicationException
	{
        /// <summary>
        /// Common exception
        /// </summary>
        /// <param name="message"></param>
		public error(string message):base(message)
        { }
    }
    /// <summary>
    /// Порт не инициализирован
    /// Port not initialized.
    /// </summary>
    public class errorNOPORT:error
    {
        /// <summary>
        /// Raised when an exchange is attempted before a reader port is set.
        /// </summary>
        public errorNOPORT():base("Comm port not initialized")
        {}
    }
    /// <summary>
    /// Время ожидания сообщения истекло
    /// Message waiting time has expired.
    /// </summary>
    public class errorTIMEOUT:error
    {
        /// <summary>
        /// Raised when no reply arrives within the allowed time.
        /// </summary>
        public errorTIMEOUT():base("Timeout during communication")
        {}
    }
    /// <summary>
    /// Данные сообщения в неправильном формате
    /// Message data in the wrong format...
    /// </summary>
    public class errorFORMAT:error
    {
        /// <summary>
        /// Raised when a received message cannot be parsed.
        /// </summary>
        public errorFORMAT():base("Bad message format")
        {}
    }
    /// <summary>
    /// Запрошен неподдерживаемый тип сообщения
    /// Requested unsupported message type.
    /// </summary>
    public class errorBADTYPE:error
    {
        /// <summary>
        /// Raised when a message type is not supported.
        /// </summary>
        public errorBADTYPE():base("Bad message type")
        {}
    }
    /// <summary>
    /// Класс, описывающий сообщение
    /// Class describing the message.
    /// </summary>
    public class packet
    {
        /// <summary>
        /// Максимальная длина вектора данных
        /// Maximum length of data vector.
        /// </summary>
        public const uint MAX_CONTENT_SIZE=514;
        /// <summary>
        /// Идентификатор ведущего устройства
        /// Identifier of master device
        /// </summary>
        public const byte MASTER_ID=0xFF;
        /// <summary>
        /// Идентификатор всех устройств (конечный получатель - все устройства шины)
        /// Identifier of all devices (the final receiver - all devices of the bus)
        /// </summary>
        public const byte ALL_ID=0;
        /// <summary>
        /// Идентификатор конечного получателя сообщения
        /// Identifier of final receiver of the message
        /// </summary>
        public byte dest;  //Идентификатор устройства назначения сообщения
        /// <summary>
        /// Идентификатор исходного отправителя сообщения
        /// Identifier of source of the message
        /// </summary>
        public byte source;   //Идентификатор устройства - отправителя сообщения
        /// <summary>
        /// Тип сообщения
        /// Message type
        /// </summary>
        public byte type;     //Тип сообщения
        /// <summary>
        /// Длина вектора данных сообщения
        /// Data vector length
        /// </summary>
        public ushort size;   //Длина содержимого сообщения
        /// <summary>
        /// Идентификатор пакета сообщения
        /// Message packet identifier
        /// </summary>
        public ushort sequence;  //Номер пакета
        /// <summary>
        /// Вектор данных сообщения
        /// Content of data vector.
        /// </summary>
        public byte[] content=new byte[MAX_CONTENT_SIZE]; //Содержимое пакета
        
        /// <summary>
        /// Инициализировать сообщение
        /// Create packet
        /// </summary>
        public packet()
        {
            // New packets default to all bus devices as destination and to the master as source.
            dest=ALL_ID;
            source=MASTER_ID;
        }
        /// <summary>
        /// Копировать сообщение в другое
        /// Copy packets.
        /// </summary>
        /// <param name="pkt">Буфер для сообщения, в который происходит копирование
        /// Buffer for copying data.</param>
        public void copyTo(packet pkt)
        {
            pkt.dest=dest;
            pkt.source=source;
            pkt.type=type;
            pkt.size=size;
            pkt.sequence=sequence;
            // The whole content buffer is copied, not just size bytes, so the target must have a
            // buffer of at least MAX_CONTENT_SIZE bytes.
            for (uint i=0; i<MAX_CONTENT_SIZE; i++)
                pkt.content[i]=content[i];
        }
        /// <summary>
        /// Записать байт в содержимое сообщения
        /// Write a byte to the message data vector.
        /// </summary>
        /// <param name="b">Байт для записи
        /// Byte to write.</param>
        /// <param name="offset">Смещение в содержимом сообщения
        /// Data offset for writing</param>
        public void contentWriteByte(byte b, int offset)
        {
            // The offset is not checked; an offset outside the buffer throws
            // IndexOutOfRangeException.
            content[offset]=b;
        }
        /// <summary>
        /// Записать массив байт в содержимое сообщения
        /// Write an array of bytes to the message data vector.
        /// </summary>
        /// <param name="bytes">Массив байт для записи
        /// Array of bytes to write.</param>
        /// <param name="num">Количество байт для записи
        /// The number of bytes.</param>
        /// <param name="offset">Смещение в содержимом сообщения
        /// Data offset for writing</param>
        public void contentWriteBytes(byte[] bytes, uint num, int offset)
        {
            // Exactly num bytes are written: a shorter source is padded with zeros and a longer
            // one is cut. For example, num 4 with {1,2} writes 1,2,0,0.
            for (uint i=0; i<num; i++)
                content[offset+i]=(i<bytes.Length ? bytes[i] : (byte)0);
        }
        public void contentWriteBytes(byte[] bytes, int offset)
        {
            // Writes the whole array with no padding or bounds check against MAX_CONTENT_SIZE.
            for (uint i = 0; i < bytes.Length; i++)
                content[offset + i] = bytes[i];
        }
        /// <summary>
        /// Записать значение uint16 в содержимое сообщения
        /// Write a value of uint16 to the message data vector.
        /// </summary>
        /// <param name="u16">Значение для записи
        /// Value to write.</param>
        /// <param name="offset">Смещение в содержимом сообщения
        /// Data offset for writing</param>
        public void contentWriteUInt16(ushort u16, int offset)
        {
            // BitConverter uses the machine's byte order, which is little-endian on Windows/x86,
            // so 0x1234 is stored as 34 12.
            byte[] bytes=BitConverter.GetBytes(u16);
            contentWriteBytes(bytes,offset);
        }
        /// <summary>
        /// Записать значение uint32 в содержимое сообщения
        /// Write a value of uint32 to the message data vector.
        /// </summary>
        /// <param name="u32">Значение для записи
        /// Value to write.</param>
        /// <param name="offset">Смещение в содержимом сообщения
        /// offset for writing</param>
        public void contentWriteUInt32(uint u32, int offset)
        {
            byte[] bytes=BitConverter.GetBytes(u32);
            contentWriteBytes(bytes,offset);
        }
        /// <summary>
        /// Записать значение float в содержимое сообщения
        /// Write a value of float to the message data vector.
        /// </summary>
        /// <param name="f">Значение для записи
        /// Value to write.</param>
        /// <param name="offset">Смещение в содержимом сообщения
        /// offset for writing</param>
        public void contentWriteFloat(float f, int offset)
        {
            byte[] bytes=BitConverter.GetBytes(f);
            contentWriteBytes(bytes,offset);
        }
        /// <summary>
        /// Записать строку в содержимое сообщения
        /// Write a string to the message data vector.
        /// </summary>
        /// <param name="s">Строка для записи
        /// String for writing.</param>
        /// <param name="maxLen">Максимум данных для записи. При несовпадении длины строки s и maxLen
        /// строка усекается или увеличивается до maxLen, при
        /// увеличении производится буферизация байт #0
        /// The maximum data to write. With a mismatch between the string s and maxLen
        /// string is truncated or increased to maxLen, a
        /// increasing buffering bytes is #0</param>
        /// <param name="offset">Смещение в содержимом сообщения
        /// The offset in the message content</param>
        public void contentWriteString(string s, uint maxLen, int offset)
        {
            for (int i=0; i < maxLen; i++)
            {
                // Each character is truncated to its low byte, so only single-byte characters
                // survive; the string is padded with zeros up to maxLen.
                content[offset+i]=(i<s.Length)?(byte)s[i]:(byte)0;
            }
        }
        /// <summary>
        /// Записать метку времени в содержимое сообщения
        /// Write timestamp to the message data vector.
        /// </summary>
        /// <param name="time">Метка времени для записи
        /// Write timestamp to the message data vector.</param>
        /// <param name="offset">Смещение в содержимом сообщения
        /// Data offset for writing</param>
        public void contentWriteDateTime(DateTime time, int offset)
        {
            // Timestamps count seconds from 2000-01-01 with no time-zone conversion; for example
            // 2000-01-02 00:00 gives 86400.
            DateTime baseTime=new DateTime(2000, 1, 1);
            // Times before the base date give a negative count that wraps when cast to uint;
            // fractions of a second are dropped.
            uint timeStamp=(uint)((time.Ticks-baseTime.Ticks)/TimeSpan.TicksPerSecond);
            contentWriteUInt32(timeStamp, offset);
        }
        /// <summary>
        /// Считать значение byte из содержимого сообщения
        /// Read the value of byte from the message content
        /// </summary>
        /// <param name="offset">Смещение в содержимом сообщения
        /// Data offset for reading</param>
        /// <returns></returns>
        public byte contentReadByte(int offset)
        {
            return content[offset];
        }
        /// <summary>
        /// Считать массив bytes из содержимого сообщения
        /// Read an array of bytes from the message data vector.
        /// </summary>
        /// <param name="num">Количество считываемых байтов
        /// Number of bytes to read</param>
        /// <param name="offset">Смещение в содержимом сообщения
        /// Data offset for reading</param>
        /// <returns></returns>
        public byte[] contentReadBytes(uint num, int offset)
        {
            // A num of zero returns an empty array; reading past the buffer end throws.
            byte[] bytes=new byte[num];
            for (uint i=0; i<num; i++)
                bytes[i]=content[offset+i];
            return bytes;
        }
        /// <summary>
        /// Считать значение uint16 из содержимого сообщения
        /// Read value of uint16 from the message content
        /// </summary>
        /// <param name="offset">Смещение в содержимом сообщения
        /// Data offset for reading</param>
        /// <returns></returns>
        public ushort contentReadUInt16(int offset)
        {
            return BitConverter.ToUInt16(content, offset);
        }
        /// <summary>
        /// Считать значение uint32 из содержимого сообщения
        /// Read value of uint32 from the message content
        /// </summary>
        /// <param name="offset">Смещение в содержимом сообщения
        /// Data offset for reading</param>
        /// <returns></returns>
        public uint contentReadUInt32(int offset)
        {
            return BitConverter.ToUInt32(content, offset);
        }
        /// <summary>
        /// Считать значение float из содержимого сообщения
        /// Read value of float from the message content
        /// </summary>
        /// <param name="offset">Смещение в содержимом сообщения
        /// offset for reading</param>
        /// <returns></returns>
        public float contentReadFloat(int offset)
        {
            return BitConverter.ToSingle(content, offset);
        }
        /// <summary>
        /// Считать строку из содержимого сообщения
        /// Read a string from the message content
        /// </summary>
        /// <param name="maxLen">Максимальное количество считываемых байт
        /// Maximum number of bytes read</param>
        /// <param name="offset">Смещение в содержимом сообщения
        /// The offset in the contents of the message.</param>
        /// <returns></returns>
        public string contentReadString(uint maxLen, int offset)
        {
            StringBuilder s=new StringBuilder(16);
            // Reading stops at the first zero byte or after maxLen bytes, so a field that fills
            // its whole width has no terminator.
            for (int i=0; i < maxLen; i++)
            {
                byte b=content[offset+i];
                if (b == 0)
                    break;
                // Each byte becomes the char with the same code, which is the inverse of
                // contentWriteString for characters up to 0xFF.
                s.Append((char)b);
            }
            return s.ToString();
        }
        /// <summary>
        /// Считать метку времени из содержимого сообщения
        /// Read timestamp from message content.
        /// </summary>
        /// <param name="offset">Смещение в содержимом сообщения
        /// The offset in the contents of the message.</param>
        /// <returns></returns>
        public DateTime contentReadDateTime(int offset)
        {
            DateTime baseTime=new DateTime(2000, 1, 1);
            uint timeStamp=contentReadUInt32(offset);
            // Inverse of contentWriteDateTime: the stored seconds are added to 2000-01-01, so
            // 86400 reads back as 2000-01-02.
            return baseTime.AddSeconds(timeStamp);
        }
    }
}
