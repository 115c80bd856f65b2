using System;

namespace SolnoRel
{
    /// <summary>
    /// Запрос и ответ: данные преобразователя
    /// Request and reply: the transducer's unit data.
    /// </summary>
    public class packetNET_UNIT:packet
    {
        public packetNET_UNIT()
        {
            type=1;
            size=20;
        }
        public byte[] identity
        {
            get { return contentReadBytes(8, 0); }
            set { contentWriteBytes(value, 8, 0); }
        }
        public ushort model
        {
            get { return contentReadUInt16(8); }
            set { contentWriteUInt16(value, 8); }
        }
        /// <summary>
        /// Количество каналов
        /// The number of channels.
        /// </summary>
        public ushort channels
        {
            get { return contentReadUInt16(10); }
            set { contentWriteUInt16(value, 10); }
        }
        public DateTime calibration
        {
            get { return contentReadDateTime(12); }
            set { contentWriteDateTime(value, 12); }
        }
        public DateTime expiry
        {
            get { return contentReadDateTime(16); }
            set { contentWriteDateTime(value, 16); }
        }
    }
    /// <summary>
    /// Запрос и ответ: описание канала
    /// Request and reply: a channel's description.
    /// </summary>
    public class packetNET_CHANNEL:packet
    {
        public packetNET_CHANNEL()
        {
            type=2;
            size=24;
        }
        public ushort channel
        {
            get { return contentReadUInt16(0); }
            set { contentWriteUInt16(value, 0); }
        }
        /// <summary>
        /// Тип канала (type занят типом сообщения)
        /// Channel type (type is the message type).
        /// </summary>
        public byte channelType
        {
            get { return contentReadByte(2); }
            set { contentWriteByte(value, 2); }
        }
        public byte measure
        {
            get { return contentReadByte(3); }
            set { contentWriteByte(value, 3); }
        }
        /// <summary>
        /// Ток питания, мА
        /// Supply current, mA.
        /// </summary>
        public float supply
        {
            get { return contentReadFloat(4); }
            set { contentWriteFloat(value, 4); }
        }
        public string unit
        {
            get { return contentReadString(16, 8); }
            set { contentWriteString(value, 16, 8); }
        }
    }
    /// <summary>
    /// Запрос и ответ: измерение
    /// Request and reply: a measurement.
    /// </summary>
    public class packetNET_READ:packet
    {
        public packetNET_READ()
        {
            type=3;
            size=10;
        }
        /// <summary>
        /// 1 - начать измерение, 0 - опросить результат
        /// 1 starts a measurement, 0 polls for its result.
        /// </summary>
        public byte command
        {
            get { return contentReadByte(0); }
            set { contentWriteByte(value, 0); }
        }
        public ushort channel
        {
            get { return contentReadUInt16(2); }
            set { contentWriteUInt16(value, 2); }
        }
        /// <summary>
        /// 0 - успешно, старший байт 0xFE - идёт измерение, иначе код ошибки преобразователя
        /// 0 ok; high byte 0xFE: measurement in progress; else the transducer's error code.
        /// </summary>
        public ushort error
        {
            get { return contentReadUInt16(4); }
            set { contentWriteUInt16(value, 4); }
        }
        public float value
        {
            get { return contentReadFloat(6); }
            set { contentWriteFloat(value, 6); }
        }
    }
}
